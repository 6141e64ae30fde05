/*
 * Maps the Fr_Bez table: text columns tied to one Fr row through IDFr and to one SK row through
 * IDSk.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class Fr_Bez
    {
		[PrimaryKey, AutoIncrement]
		public int id { get; set; }
		[ForeignKey(typeof(Fr))]
		public int IDFr { get; set; }
		
		public string Langtext { get; set; }
		public string Hinweis { get; set; }
		public string Vorschrifttext { get; set; }
		public string Argumentation { get; set; }
		public DateTime AeDat { get; set; }
		[MaxLengthAttribute(255)]
		public string AeNam { get; set; }
		[MaxLengthAttribute(255)]
		public string Kommentar { get; set; }
		[MaxLengthAttribute(255)]
		public string Kurztext { get; set; }
		[MaxLengthAttribute(255)]
		public string Vorschrift { get; set; }
		[MaxLengthAttribute(255)]
		public string PositionFR { get; set; }
		[ForeignKey(typeof(SK))]
		public int IDSk { get; set; }
		public int IDBesitzer { get; set; }
		
		/// <summary>
		/// Fr lists Fr_Bez with cascade, so a recursive delete of an Fr also removes these rows.
		/// Loading an Fr_Bez with children fills Fr and SK from the two keys.
		/// </summary>
		[ManyToOne]
		public Fr Fr { get; set; }
		[ManyToOne]
		public SK SK { get; set; }
    }
}
