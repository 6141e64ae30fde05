/*
 * Maps a header table whose OptionenWebPos rows point back to it through IDOptionenWeb. The
 * cascading WebPos list lets a recursive load, insert or delete cover those rows.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class OptionenWeb
    {
		[PrimaryKey, AutoIncrement]
        public int id { get; set; }
        [MaxLength(255)]
        public string Bezeichnung { get; set; }
        public int Status { get; set; }

        [MaxLength(255)]
        public string AeNam { get; set; }
        public DateTime AeDat { get; set; }
        [OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<OptionenWebPos> WebPos { get; set; }
    }
}
