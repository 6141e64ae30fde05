/*
 * Maps a standalone log table with no relationships, where each entry carries text fields and a
 * date.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class Log
    {
		[SQLite.PrimaryKeyAttribute, SQLite.AutoIncrement]
		public int ID { get; set; }
		[SQLite.MaxLengthAttribute(255)]
		public string Quelle { get; set; }
		[SQLite.MaxLengthAttribute(255)]
		public string Computername { get; set; }
		public string Meldung { get; set; }
		public string Details { get; set; }
		[SQLite.MaxLengthAttribute(255)]
		public string Programmversion { get; set; }
		[SQLite.MaxLengthAttribute(255)]
		public string Anmeldename { get; set; }
		public DateTime Datum { get; set; }

		/// <summary>
		/// IdServer is a plain int and stays 0 unless it is set before insert.
		/// </summary>
		public int IdServer { get; set; }
    }
}
