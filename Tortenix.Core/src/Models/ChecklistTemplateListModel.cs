/*
 * Searchable list of checklist template view models, with no extra members of its own.
 */
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Models
{
    public class ChecklistTemplateListModel : SearchableModel<ChecklistTemplateViewModel>
    {
    }
}
