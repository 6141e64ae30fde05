/*
 * Maps the Rv table: numbered rows with contact fields, a passive flag and an IDMD key to MD, plus
 * Ck and Pk child lists that only SQLiteNetExtensions relationship calls load.
 */
namespace Tortenix.Core.Database.Tables
{
    using System;
    using System.Collections.Generic;
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    public class Rv
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public int Nummer { get; set; }

        public int Anrede { get; set; }

        [MaxLength(50)]
        public string Bezeichnung { get; set; }

        [MaxLength(30)]
        public string Telefon { get; set; }

        public DateTime AeDat { get; set; }

        [MaxLength(255)]
        public string AeNam { get; set; }

        [MaxLength(255)]
        public string Kommentar { get; set; }

        public bool StatusPassiv { get; set; }

        [MaxLength(100)]
        public string PalmBenutzer { get; set; }

        [MaxLength(50)]
        public string EMail { get; set; }

        [ForeignKey(typeof(MD))]
        public int IDMD { get; set; }

        /// <summary>
        /// Farbe is an int here, unlike the string Farbe column of PL_Prioritaet.
        /// </summary>
        public int Farbe { get; set; }

        // Relationships
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Ck> Ck { get; set; }

        /// <summary>
        /// GetWithChildren fills this reference from IDMD, and WithChildren writes copy the MD
        /// object's key back into IDMD.
        /// </summary>
        [ManyToOne]
        public MD MD { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Pk> Pk { get; set; }
    }
}
