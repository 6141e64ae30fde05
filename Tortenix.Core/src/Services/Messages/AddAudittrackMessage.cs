/*
 * MvvmCross messenger payload carrying one AuditTrackViewModel. The constructor hands the sender
 * to MvxMessage and stores the item unchecked.
 */
using MvvmCross.Plugin.Messenger;
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Services.Messages
{
    public class AddAudittrackMessage : MvxMessage
    {
        public AuditTrackViewModel ItemAudittrack { get; set; }

        public AddAudittrackMessage(object sender, AuditTrackViewModel itemAudittrack) : base(sender)
        {
            ItemAudittrack = itemAudittrack;
        }
    }
}
