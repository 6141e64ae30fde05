using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class BK_Bez
    {
        // Attribute definition from the SQLite library that define constraints on DB columns.

        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        /// <summary>
        /// IDBK is the key behind Bk.BK_Bez and fills Bk.
        /// </summary>
        [ForeignKey(typeof(Bk))]
        public int IDBK { get; set; }

        /// <summary>
        /// MaxLength sets the declared size only; longer text is still stored.
        /// </summary>
        [MaxLength(255)]
        public string Bezeichnung { get; set; }

        public System.DateTime AeDat { get; set; }

        [MaxLength(255)]
        public string AeNam { get; set; }

        [MaxLength(255)]
        public string Kommentar { get; set; }

        /// <summary>
        /// IDSK fills SK when read with children.
        /// </summary>
        [ForeignKey(typeof(SK))]
        public int IDSK { get; set; }

        // SQLiteNetExtensions allow duality association.
        [SQLiteNetExtensions.Attributes.ManyToOne]
        public Bk Bk { get; set; }

        // SQLiteNetExtensions allow duality association.
        [SQLiteNetExtensions.Attributes.ManyToOne]
        public SK SK { get; set; }
    }
}
