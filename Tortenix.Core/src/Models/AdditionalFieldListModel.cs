/*
 * Holds the list of additional-field view models that one screen shows together.
 */
using System.Collections.Generic;
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Models
{
    public class AdditionalFieldListModel
    {
        public List<AdditionalFieldViewModel> Fields { get; set; }
    }
}
