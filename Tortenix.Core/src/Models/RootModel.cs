/*
 * Root screen model that holds the checklist list view model.
 */
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Models
{
    public class RootModel
    {
        public ChecklistDescriptionListViewModel ChecklistsViewModel { get; set; }
    }
}
