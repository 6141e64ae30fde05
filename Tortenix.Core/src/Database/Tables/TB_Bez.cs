/*
 * SQLite-net table row linking one Tb row through IDTB and one SK row through IDSK, with comment
 * and text fields. The ManyToOne properties are not stored as columns; SQLite-Net Extensions fills
 * them from those keys.
 */
using System;
using static Tortenix.Core.Utils.Enums;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class TB_Bez
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        [ForeignKey(typeof(Tb))]
        public int IDTB { get; set; }

        public DateTime AeDat { get; set; }

        [MaxLength(255)]
        public string AeNam { get; set; }

        [ForeignKey(typeof(SK))]
        public int IDSK { get; set; }

        [MaxLength(255)]
        public string Kommentar { get; set; }

        public string StFeststellung { get; set; }
        public string StMassnahme { get; set; }

        [ManyToOne]
        public SK SK { get; set; }

        [ManyToOne]
        public Tb Tb { get; set; }
    }
}
