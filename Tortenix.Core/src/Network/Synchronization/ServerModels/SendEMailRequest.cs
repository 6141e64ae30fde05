/*
 * Request body for sending an email through the server. It holds the credentials, the To, CC and
 * BCC recipients, the subject, the body, and one attachment given as a name plus string content.
 */
using Newtonsoft.Json;

namespace Tortenix.Core.Network.Synchronization.ServerModels
{
    public class SendEMailRequest
    {
        public string username { get; set; }
        public string passwort { get; set; }
        public string emailTo { get; set; }
        public string emailCC { get; set; }
        public string emailBCC { get; set; }
        public string subject { get; set; }
        public string body { get; set; }
        public string attachmentName { get; set; }
        public string attachment { get; set; }
    }
}
