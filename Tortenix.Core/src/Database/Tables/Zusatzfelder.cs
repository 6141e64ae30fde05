/*
 * SQLite-net table row that refers to one MD row and one RMKonfiguration row through foreign keys.
 * It owns cascading lists of PKZusatzfelder, CKZusatzfelder and Zusatzfelder_Bez rows.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class Zusatzfelder
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public bool StatusPassiv { get; set; }
        /// <summary>
        /// IDRisiko has no ForeignKey attribute, so SQLite-Net Extensions builds no relationship
        /// from it.
        /// </summary>
        public int IDRisiko { get; set; }

        [MaxLength(255)]
        public string AeNam { get; set; }
        public DateTime AeDat { get; set; }

        [ForeignKey(typeof(MD))]
        public int IDMD { get; set; }
        
        [ForeignKey(typeof(RMKonfiguration))]
        public int IDRMKonfiguration { get; set; }

        [ManyToOne]
        public MD MD { get; set; }

        [ManyToOne]
        public RMKonfiguration RMKonfiguration { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<PKZusatzfelder> PKZusatzfelder { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<CKZusatzfelder> CKZusatzfelder { get; set; }

        /// <summary>
        /// Zusatzfelder_Bez rows point back here through IDZusatzfelder.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Zusatzfelder_Bez> Zusatzfelder_Bez { get; set; }

        public int Art { get; set; }
    }
}
