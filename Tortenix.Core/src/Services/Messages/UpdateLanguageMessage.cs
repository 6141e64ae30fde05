/*
 * Messenger message with no payload. Only its type and sender carry meaning.
 */
using MvvmCross.Plugin.Messenger;

namespace Tortenix.Core.Services.Messages
{
    public class UpdateLanguageMessage : MvxMessage
    {
        public UpdateLanguageMessage(object sender) : base(sender)
        {
        }
    }
}
