/*
 * Model for the sync screen; it has no members yet.
 */
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Models
{
    public class SyncModel
    {
    }
}
