/*
 * Maps a lookup table of ID and Bezeichnung that Pk.IDPKWoErstellt points to.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class PKWoErstellt
    {
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }
		[MaxLengthAttribute(255)]
		public string Bezeichnung { get; set; }

    }
}
