/*
 * Text module screen data: the text module view models and the Fr record they are offered for.
 */
using System.Collections.Generic;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Models
{
    public class TextModuleListModel
    {
        public List<TextModuleViewModel> TextModules { get; set; }
        public Fr Fr { get; set; }
    }
}
