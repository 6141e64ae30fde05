/*
 * Camera screen data: the selected Pl record and its list of PLAnhang attachments.
 */
using System.Collections.Generic;
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Models
{
    public class CameraModel
    {
        public Pl SelectedPl { get; set; }
        public List<PLAnhang> Pictures { get; set; }
    }
}
