/*
 * Keeps a LetzteSync time and a ServerLink string on each row, with no relationships to other
 * tables.
 */
namespace Tortenix.Core.Database.Tables
{
    using System;
    using SQLite;

    public class Sync
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        public DateTime LetzteSync { get; set; }

        [MaxLength(255)]
        public string ServerLink { get; set; }
    }
}
