/*
 * Messenger payload pairing one AuditTrackViewModel with a UserReturnType from Enums. The
 * constructor passes the sender to MvxMessage and stores both values without checking them.
 */
using MvvmCross.Plugin.Messenger;
using static Tortenix.Core.Utils.Enums;
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Services.Messages
{
    public class AddMailToMessage : MvxMessage
    {
        public AuditTrackViewModel ItemAudittrack { get; set; }

        public UserReturnType UsrReturnType { get; set; }

        public AddMailToMessage(object sender, AuditTrackViewModel itemAudittrack, UserReturnType usrReturnType) : base(sender)
        {
            ItemAudittrack = itemAudittrack;
            UsrReturnType = usrReturnType;
        }
    }
}
