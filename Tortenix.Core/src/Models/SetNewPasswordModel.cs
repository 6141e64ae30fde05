/*
 * Wraps the SyAnm record for which a new password is being set.
 */
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Models
{
    public class SetNewPasswordModel
    {
        public SyAnm syAnm { get; set; }
    }
}
