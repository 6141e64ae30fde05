/*
 * Wraps the Pl record whose history is being shown.
 */
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Models
{
    public class HistoryModel
    {
        public Pl Pl { get; set; }
    }
}
