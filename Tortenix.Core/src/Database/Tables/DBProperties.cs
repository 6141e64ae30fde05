/*
 * Single-row-style table holding a decimal version number, which sqlite-net stores in a
 * floating-point column.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class DBProperties
    {
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }
		public decimal localDBVersion { get; set; }
    }
}
