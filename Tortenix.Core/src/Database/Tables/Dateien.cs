/*
 * Maps the Dateien table, whose rows hold byte arrays stored as blobs and an IDMD key.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
namespace Tortenix.Core.Database.Tables
{
    public class Dateien
    {
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }
		/// <summary>
		/// MD declares no Dateien list, so these rows are found by querying on IDMD rather than by
		/// loading an MD with children.
		/// </summary>
		[ForeignKey(typeof(MD))]
		public int IDMD { get; set; }
		public string Bezeichnung { get; set; }
		public byte[] Datei { get; set; }
		public int Art { get; set; }
		public string AeNam { get; set; }
		public DateTime AeDat { get; set; }
		public byte[] Vorschau { get; set; }
		public string Tag { get; set; }
		public string Details { get; set; }


    }
}
