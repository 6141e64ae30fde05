/*
 * SQLite-net table row linking one Vl row through IDVL and one SK row through IDSK, with
 * Bezeichnung and Kommentar text. SQLite-Net Extensions fills the two ManyToOne properties from
 * those keys; they are not stored.
 */
using System;
using static Tortenix.Core.Utils.Enums;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class VL_Bez
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        [ForeignKey(typeof(Vl))]
        public int IDVL { get; set; }

        [MaxLength(255)]
        public string Bezeichnung { get; set; }

        public DateTime AeDat { get; set; }

        [MaxLength(255)]
        public string AeNam { get; set; }

        [MaxLength(255)]
        public string Kommentar { get; set; }

        [ForeignKey(typeof(SK))]
        public int IDSK { get; set; }
        
        [ManyToOne]
        public SK SK { get; set; }

         [ManyToOne]
        public Vl Vl { get; set; }
    }
}
