/*
 * Messenger payload carrying an ArticleViewModel and an int list index. Neither is range-checked,
 * so receivers must validate ListIndex before indexing.
 */
using MvvmCross.Plugin.Messenger;
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Services.Messages
{
    public class UpdateArticleMessage : MvxMessage
    {
        public ArticleViewModel Article { get; set; }
        public int ListIndex { get; set; }

        public UpdateArticleMessage(object sender, ArticleViewModel article, int listIndex) : base(sender)
        {
            Article = article;
            ListIndex = listIndex;
        }
    }
}
