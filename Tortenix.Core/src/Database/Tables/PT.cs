/*
 * Maps the Pt table: rows with a Nummer, a passive flag and an IDMD key to MD, plus three child
 * lists that only SQLiteNetExtensions relationship calls fill.
 */
namespace Tortenix.Core.Database.Tables
{
    using System;
    using System.Collections.Generic;
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    public class Pt
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public bool StatusPassiv { get; set; }

        [MaxLength(255)]
        public string AeNam { get; set; }

        public DateTime AeDat { get; set; }

        [ForeignKey(typeof(MD))]
        public int IDMD { get; set; }

        public int Nummer { get; set; }

        /// <summary>
        /// CascadeOperation.All makes recursive WithChildren reads, inserts and deletes on a Pt
        /// reach these rows too.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Ck> Ck { get; set; }

        [ManyToOne]
        public MD MD { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Pk> Pk { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<PT_Bez> PT_Bez { get; set; }
    }
}
