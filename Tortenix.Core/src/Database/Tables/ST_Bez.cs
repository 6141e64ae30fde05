/*
 * Holds the texts of an St row for one IDSK; IDST and IDSK let SQLiteNetExtensions add it to
 * St.ST_Bez and SK.ST_Bez and fill the St and SK references, and a recursive delete of either
 * parent removes it.
 */
namespace Tortenix.Core.Database.Tables
{
    using System;
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    public class ST_Bez
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        [ForeignKey(typeof(St))]
        public int IDST { get; set; }

        [MaxLength(255)]
        public string Bezeichnung { get; set; }

        public DateTime AeDat { get; set; }

        [MaxLength(255)]
        public string AeNam { get; set; }

        [MaxLength(255)]
        public string Kommentar { get; set; }

        [ForeignKey(typeof(SK))]
        public int IDSK { get; set; }

        // Relationships
        [ManyToOne]
        public SK SK { get; set; }

        [ManyToOne]
        public St St { get; set; }
    }
}
