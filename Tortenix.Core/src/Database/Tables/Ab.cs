/*
 * Row class for sqlite-net whose IDMD column is the foreign key behind the MD many-to-one
 * property, while its Ab_Bez, Ck and Pk lists are one-to-many children.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class Ab
    {
        // Attribute definition from the SQLite library that define constraints on DB columns.

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public bool StatusPassiv { get; set; }

        public System.DateTime AeDat { get; set; }

        [MaxLength(255)]
        public string AeNam { get; set; }

        [ForeignKey(typeof(MD))]
        public int IDMD { get; set; }

        public int Nummer { get; set; }

        // SQLiteNetExtensions allow inverse associated to many.
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Ab_Bez> Ab_Bez { get; set; }

        [ManyToOne]
        public MD MD { get; set; }

        /// <summary>
        /// CascadeOperation.All lets the library's recursive WithChildren reads, writes and deletes
        /// reach these child rows.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Ck> Ck { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Pk> Pk { get; set; }
    }
}
