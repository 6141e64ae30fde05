/*
 * SQLite-net table row that refers to one MD row through IDMD and owns cascading lists of Ck, Pk
 * and VL_Bez rows.
 */
using System;
using System.Collections.Generic;
using static Tortenix.Core.Utils.Enums;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
	public class Vl
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }


		[MaxLength(255)]
		public string AeNam { get; set; }

		public DateTime AeDat { get; set; }

		public bool StatusPassiv { get; set; }

		[ForeignKey(typeof(MD))]
		public int IDMD { get; set; }
		public int Nummer { get; set; }

		[OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Ck> Ck { get; set; }

        [ManyToOne]
        public MD MD { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Pk> Pk { get; set; }

        /// <summary>
        /// VL_Bez rows point back here through IDVL, so WithChildren inserts and deletes of a Vl
        /// reach them too.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<VL_Bez> VL_Bez { get; set; }
	}
}
