using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class Ab_Bez
    {
        // Attribute definition from the SQLite library that define constraints on DB columns.

        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        /// <summary>
        /// IDAb is the key behind Ab.Ab_Bez; a row without a matching Ab.ID is not loaded as its
        /// child.
        /// </summary>
        [ForeignKey(typeof(Ab))]
        public int IDAb { get; set; }

        /// <summary>
        /// MaxLength only sets the declared column size; SQLite does not enforce the length.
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
        public Ab Ab { get; set; }

        // SQLiteNetExtensions allow duality association.
        [SQLiteNetExtensions.Attributes.ManyToOne]
        public SK SK { get; set; }
    }
}
