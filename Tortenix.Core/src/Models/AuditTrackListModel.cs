/*
 * Searchable list of audit track view models, with no extra members of its own.
 */
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Models
{
    public class AuditTrackListModel : SearchableModel<AuditTrackViewModel>
    {
    }
}
