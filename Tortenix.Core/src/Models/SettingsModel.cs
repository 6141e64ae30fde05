/*
 * Settings screen data: the list of SK records and the current SyAnm record.
 */
using System.Collections.Generic;
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Models
{
    public class SettingsModel
    {
        public List<SK> SKList { get; set; }

        public SyAnm syAnm{ get; set; }
    }
}
