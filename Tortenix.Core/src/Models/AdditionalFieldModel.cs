/*
 * Groups the records behind one additional field: a Zusatzfelder entry, two risk-value records and
 * a PKZusatzfelder entry.
 */
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Models
{
    public class AdditionalFieldModel
    {
        public Zusatzfelder Zusatzfeld { get; set; }
        public Risikowerte Risikowert { get; set; }
        public RMRisikowert RMRisikowert { get; set; }
        public PKZusatzfelder PkZusatzfeld { get; set; }
    }
}
