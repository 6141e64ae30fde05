/*
 * Searchable list of checklist descriptions, plus the sort options offered for that list.
 */
using System.Collections.Generic;
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Models
{
    public class ChecklistDescriptionListModel : SearchableModel<ChecklistDescriptionViewModel>
    {
        public List<SortItem> SortItems { get; set; }
    }
}
