/*
 * Searchable list of store view models, with no extra members of its own.
 */
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Models
{
    public class StoreListModel : SearchableModel<StoreViewModel>
    {
    }
}
