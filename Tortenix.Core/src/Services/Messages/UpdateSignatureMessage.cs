/*
 * MvvmCross messenger payload carrying one SignatureViewModel. The constructor passes the sender
 * to MvxMessage and stores the signature.
 */
using MvvmCross.Plugin.Messenger;
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Services.Messages
{
    public class UpdateSignatureMessage : MvxMessage
    {
        public SignatureViewModel Signature { get; set; }

        public UpdateSignatureMessage(object sender, SignatureViewModel signature) : base(sender)
        {
            Signature = signature;
        }
    }
}
