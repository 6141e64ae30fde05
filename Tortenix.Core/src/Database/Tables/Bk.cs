/*
 * Row class for sqlite-net whose IDMD column backs the MD many-to-one property and whose BK_Bez,
 * Bl, Ck and Pk lists are one-to-many children; BK_Bez, Bl and Ck point back through their IDBK or
 * IDBk foreign keys.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class Bk
    {
        // Attribute definition from the SQLite library that define constraints on DB columns.

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [MaxLength(255)]
        public string AeNam { get; set; }

        public System.DateTime AeDat { get; set; }

        public bool StatusPassiv { get; set; }

        [ForeignKey(typeof(MD))]
        public int IDMD { get; set; }

        public int Nummer { get; set; }

        /// <summary>
        /// Cascade All lets recursive WithChildren operations reach these lists.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<BK_Bez> BK_Bez { get; set; }

        [ManyToOne]
        public MD MD { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Bl> Bl { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Ck> Ck { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Pk> Pk { get; set; }
    }
}
