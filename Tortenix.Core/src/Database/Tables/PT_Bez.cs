/*
 * Holds the Bezeichnung and Kommentar texts of a Pt row for one IDSK; its two foreign keys let
 * SQLiteNetExtensions fill the Pt.PT_Bez and SK.PT_Bez lists and the Pt and SK references here.
 */
namespace Tortenix.Core.Database.Tables
{
    using System;
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    public class PT_Bez
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        [ForeignKey(typeof(Pt))]
        public int IDPT { get; set; }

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
        public Pt Pt { get; set; }

        [ManyToOne]
        public SK SK { get; set; }
    }
}
