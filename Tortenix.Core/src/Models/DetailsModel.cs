/*
 * Collects everything a checklist details screen needs. The Pk record is the one being shown. The
 * lists hold the selectable records from each lookup table (Fi, Ab, Rv, St, Pt, Bk, Vl, MD). Two
 * OptionenWeb lists separate report options from checklist options. It also carries follow-up
 * profiles, an attachment count and the allowed test levels.
 */
using System.Collections.Generic;
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Models
{
    public class DetailsModel
    {
        public Pk Pk {get;set;}
        public List<Fi> FiList { get; set; }
        public List<Ab> AbList { get; set; }
        public List<Rv> RvList { get; set; }
        public List<St> StList { get; set; }
        public List<Pt> PtList { get; set; }
        public List<Bk> BkList { get; set; }
        public List<Vl> VlList { get; set; }
        public List<MD> MDList { get; set; }
        public List<OptionenWeb> ReportOptions { get; set; }
        public List<OptionenWeb> ChecklistOptions { get; set; }
        public List<APProfilFollowUp> APProfilFollowUpList { get; set; }
        public int NumPkAnhnang { get; set; }
        public List<short> TestLevels { get; set; }
    }
}
