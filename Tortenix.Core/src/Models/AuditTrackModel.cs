/*
 * Wraps the single SyAnm record that an audit track screen works with.
 */
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Models
{
    public class AuditTrackModel
    {
        public SyAnm Syanm { get; set; }
    }
}
