/*
 * One entry of SyncData.Daten. Each member carries the contents of one table as a single string.
 * The names match table types such as MD, SK, Fr, Tb, Fi, Ck, SyAnm, Zusatzfelder and OptionenWeb.
 * Several names also have a twin with the _Bez suffix. Every member is optional, so a missing one
 * stays null.
 */
namespace Tortenix.Core.Network.Models
{
    public class Daten
    {
        public string MD { get; set; }
        public string SK { get; set; }
        public string Fr { get; set; }
        public string Fr_Bez { get; set; }
        public string Tb { get; set; }
        public string Tb_Bez { get; set; }
        public string Fi { get; set; }
        public string Bk { get; set; }
        public string Bk_Bez { get; set; }
        public string Vl { get; set; }
        public string Vl_Bez { get; set; }
        public string Bl { get; set; }
        public string Bl_Bez { get; set; }
        public string Ab { get; set; }
        public string Ab_Bez { get; set; }
        public string Lt { get; set; }
        public string Pt { get; set; }
        public string Pt_Bez { get; set; }
        public string Rv { get; set; }
        public string Ck { get; set; }
        public string Cl { get; set; }
        public string St { get; set; }
        public string St_Bez { get; set; }
        public string SyAnm { get; set; }
        public string SyLiz { get; set; }
        public string Zusatzfelder { get; set; }
        public string Zusatzfelder_Bez { get; set; }
        public string Risiko { get; set; }
        public string UIElement { get; set; }
        public string UICaption { get; set; }
        public string OptionenWeb { get; set; }
        public string OptionenWebPos { get; set; }

    }
}
