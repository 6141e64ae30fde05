/*
 * SQLite-net table row that refers to one Fr row through IDFr and owns lists of PL_TB and TB_Bez
 * rows.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class Tb
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof(Fr))]
        public int IDFr { get; set; }

        public decimal Bewertung { get; set; }
        public int PositionTB { get; set; }

        [MaxLength(255)]
        public string AeNam { get; set; }

        public DateTime AeDat { get; set; }
        public bool StatusPassiv { get; set; }


        [ManyToOne]
        public Fr Fr { get; set; }


        /// <summary>
        /// With CascadeOperation.All, the extension methods' WithChildren reads, inserts and
        /// deletes also handle these child rows. TB_Bez rows point back here through IDTB.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<PL_TB> PL_TB { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<TB_Bez> TB_Bez { get; set; }
    }
}
