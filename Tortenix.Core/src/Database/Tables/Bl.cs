using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    /// <summary>
    /// Note1 and Bewertung are single-precision floats, so decimal fractions are approximated.
    /// </summary>
    public class Bl
    {
        // Attribute definition from the SQLite library that define constraints on DB columns.

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public float Note1 { get; set; }

        /// <summary>
        /// IDBk is the key behind Bk.Bl and fills Bk.
        /// </summary>
        [ForeignKey(typeof(Bk))]
        public int IDBk { get; set; }

        public float Bewertung { get; set; }

        // SQLiteNetExtensions allow duality association.
        [SQLiteNetExtensions.Attributes.ManyToOne]
        public Bk Bk { get; set; }

        // SQLiteNetExtensions allow inverse associated to many.
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<BL_Bez> BL_Bez { get; set; }

        /// <summary>
        /// Plain int column, not part of any relation.
        /// </summary>
        public int DynamischerRisikofaktor { get; set; }
    }
}
