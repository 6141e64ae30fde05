/*
 * Holds the history view models that one history screen lists.
 */
using System.Collections.Generic;
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Models
{
    public class HistoryListModel
    {
        public List<HistoryViewModel> Histories { get; set; }
    }
}
