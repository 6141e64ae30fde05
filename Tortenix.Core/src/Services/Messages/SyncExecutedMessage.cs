/*
 * Messenger message with no payload. Only its type and sender tell receivers anything.
 */
using MvvmCross.Plugin.Messenger;

namespace Tortenix.Core.Services.Messages
{
    public class SyncExecutedMessage : MvxMessage
    {
        public SyncExecutedMessage(object sender) : base(sender)
        {
        }
    }
}
