/*
 * Messenger payload carrying one int, IdPk, set by the constructor. Receivers get no other data.
 */
using MvvmCross.Plugin.Messenger;

namespace Tortenix.Core.Services.Messages
{
    public class ChecklistChangedMessage : MvxMessage
    {
        public int IdPk  { get; set; }

        public ChecklistChangedMessage(object sender, int idPK) : base(sender)
        {
            IdPk = idPK;
        }
    }
}
