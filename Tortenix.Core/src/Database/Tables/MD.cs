/*
 * Maps the MD table as parent of nine child lists, each declared with CascadeOperation.All. A
 * recursive read, insert or delete of an MD therefore reaches every child row whose foreign key
 * names MD, such as Pk through Pk.IDMD.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class MD
    {
		[SQLite.PrimaryKeyAttribute, SQLite.AutoIncrement ]
		public int id { get; set; }
		public DateTime AeDat { get; set; }
		[SQLite.MaxLengthAttribute(255)]
		public string AeNam { get; set; }
		public string Kommentar { get; set; }
		[SQLite.MaxLengthAttribute(255)]
		public string Bezeichnung { get; set; }
		public int Nummer { get; set; }
		/// <summary>
		/// Status is a plain int, and the mapping enforces no range on it.
		/// </summary>
		public int Status { get; set; }

		/// <summary>
		/// The four Von/Bis pairs are plain integer columns, and nothing here checks that a Von
		/// value is at most its Bis value.
		/// </summary>
		public int NummerFrVon { get; set; }
		public int NummerFrBis { get; set; }
		public int NummerFiVon { get; set; }
		public int NummerFiBis { get; set; }

		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<Ab> Ab { get; set; }
		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<Bk> Bk { get; set; }
		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<Ck> Ck { get; set; }
		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<Pk> Pk { get; set; }
		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<Pt> Pt { get; set; }
		
		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<Rv> Rv { get; set; }
		
		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<St> St { get; set; }
		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<Vl> Vl { get; set; }

		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<RMKonfiguration> RMKonfiguration { get; set; }
	}
}
