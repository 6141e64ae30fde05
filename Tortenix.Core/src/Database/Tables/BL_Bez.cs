using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    /// <summary>
    /// Child of Bl through IDBL, listed in Bl.BL_Bez.
    /// </summary>
    public class BL_Bez
    {
        // Attribute definition from the SQLite library that define constraints on DB columns.

        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        /// <summary>
        /// IDBL fills Bl when read with children.
        /// </summary>
        [ForeignKey(typeof(Bl))]
        public int IDBL { get; set; }

        [MaxLength(255)]
        public string Bezeichnung { get; set; }

        /// <summary>
        /// IDSK fills SK when read with children.
        /// </summary>
        [ForeignKey(typeof(SK))]
        public int IDSK { get; set; }

        // SQLiteNetExtensions allow duality association.
        [SQLiteNetExtensions.Attributes.ManyToOne]
        public Bl Bl { get; set; }

        // SQLiteNetExtensions allow duality association.
        [SQLiteNetExtensions.Attributes.ManyToOne]
        public SK SK { get; set; }
    }
}
