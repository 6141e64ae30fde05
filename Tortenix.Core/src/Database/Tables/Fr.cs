/*
 * Maps the Fr table. Cl, Fr_Bez and Pl rows point to an Fr through their IDFr key. The four
 * cascading lists let a recursive load, insert or delete of an Fr also act on its children.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace Tortenix.Core.Database.Tables
{
    public class Fr
    {
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }
		public int Nummer { get; set; }
		public int Risikofaktor { get; set; }
		public int Dauer { get; set; }
		public int Typ { get; set; }
		/// <summary>
		/// IDUm and IDBesitzer are plain integers with no ForeignKey, so no navigation property is
		/// filled from them.
		/// </summary>
		public int IDUm { get; set; }
		public DateTime AeDat { get; set; }
		[MaxLengthAttribute(255)]
		public string AeNam { get; set; }
		public bool StatusPassiv { get; set; }
		[MaxLengthAttribute(255)]
		public string AnhangName { get; set; }
		/// <summary>
		/// Anhang holds raw bytes stored as a blob, with its name kept separately in AnhangName.
		/// </summary>
		public byte[] Anhang { get; set; }
		[MaxLengthAttribute(255)]
		public string AnhangFeld { get; set; }
		public bool TerminExportKalender { get; set; }
		public bool ExcelBenDefDrucken { get; set; }
		public int IDBesitzer { get; set; }
		
		public int Sollvorgabe { get; set; }
		public int RisikofaktorKO { get; set; }
		public bool Wichtig { get; set; }

		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<Cl> Cl { get; set; }
		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<Fr_Bez> Fr_Bez { get; set; }
		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<Pl> Pl { get; set; }
		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<Tb> Tb { get; set; }
    }
}
