/*
 * MvvmCross messenger payload carrying one ArticleViewModel. The constructor passes the sender to
 * MvxMessage and stores the article unchecked.
 */
using MvvmCross.Plugin.Messenger;
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Services.Messages
{
    public class AddArticleMessage : MvxMessage
    {
        public ArticleViewModel Article { get; set; }

        public AddArticleMessage(object sender, ArticleViewModel article) : base(sender)
        {
            Article = article;
        }
    }
}
