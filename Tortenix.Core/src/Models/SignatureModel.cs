/*
 * Describes one signature: its PKZusatzfelder record, its label and content text, and the raw
 * signature bytes.
 */
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Models
{
    public class SignatureModel
    {
        public PKZusatzfelder pkZusatzfeld { get; set; }
        public string Label { get; set; }
        public string Content { get; set; }
        public byte[] Blob { get; set; }
    }
}
