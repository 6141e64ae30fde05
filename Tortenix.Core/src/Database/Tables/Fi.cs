/*
 * Maps the Fi table. Each Fi owns the Pk rows whose IDFi points to it, plus three further child
 * lists. All four lists use CascadeOperation.All, so recursive reads, inserts and deletes through
 * SQLiteNetExtensions carry through to the children.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace Tortenix.Core.Database.Tables
{
    public class Fi
    {
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }
		public long Nummer { get; set; }
		/// <summary>
		/// MaxLength only sets the declared column size. SQLite does not enforce it, so longer
		/// strings are stored unchanged.
		/// </summary>
		[MaxLengthAttribute(40)]
		public string Bezeichnung { get; set; }
		[MaxLengthAttribute(40)]
		public string Ort { get; set; }
		[MaxLengthAttribute(255)]
		public string Kommentar { get; set; } 
		public DateTime AeDat { get; set; }
		
		public bool Statuspassiv { get; set; }
		[MaxLengthAttribute(3)]
		public string Land { get; set; }
		[MaxLengthAttribute(255)]
		public string Strasse { get; set; }
		[MaxLengthAttribute(10)]
		public string PLZ { get; set; }
		[MaxLengthAttribute(255)]
		public string AeNam { get; set; }
		public string Zusatzinfo { get; set; }
		public bool ExportKanzlei { get; set; }
		public bool ExportLKA { get; set; }
		
		public int VertragsstrOrFangpr { get; set; }
		[MaxLengthAttribute(255)]
		public string Zusatzinfo2 { get; set; }
		[MaxLengthAttribute(255)]
		public string Zusatzinfo3 { get; set; }
		public string Zusatzinfo4 { get; set; }
		public decimal Result { get; set; }
		/// <summary>
		/// Latitude and Longitude are decimal, which sqlite-net writes to a floating-point column,
		/// so their values pass through double.
		/// </summary>
		public decimal Latitude { get; set; }
		public decimal Longitude { get; set; }
		[MaxLengthAttribute(20)]
		public string NummerAlpha { get; set; }


		/// <summary>
		/// Relationship properties are not columns. The extension fills each list by matching the
		/// child's ForeignKey to Fi, for example Pk.IDFi.
		/// </summary>
		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<Pk> Pk { get; set; }
		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<RisikoErgebnis> RisikoErgebnis { get; set; }
		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<Risikowerte> Risikowerte { get; set; }
		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<RMRisikowert> RMRisikowert { get; set; }
    }
}
