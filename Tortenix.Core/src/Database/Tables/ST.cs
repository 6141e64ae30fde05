/*
 * Maps the St table: numbered rows with an IDMD key, a short Status and several flags, owning
 * ST_Bez rows that point back through IDST.
 */
namespace Tortenix.Core.Database.Tables
{
    using System;
    using System.Collections.Generic;
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    public class St
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// A short maps to an INTEGER column, the same as the int columns.
        /// </summary>
        public short Status { get; set; }

        public bool StatusPassiv { get; set; }

        public DateTime AeDat { get; set; }

        [MaxLength(255)]
        public string AeNam { get; set; }

        public int Nummer { get; set; }

        [ForeignKey(typeof(MD))]
        public int IDMD { get; set; }

        public bool Schreibschutz { get; set; }

        public bool AuditTrackFreigabe { get; set; }

        public bool EMail { get; set; }

        /// <summary>
        /// Only SQLiteNetExtensions relationship calls fill the MD reference from IDMD.
        /// </summary>
        [ManyToOne]
        public MD MD { get; set; }
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ST_Bez> ST_Bez { get; set; }

        public bool KomplettErfasst { get; set; }

        public bool NichtAendern { get; set; }

        public bool Erfasst { get; set; }
    }
}
