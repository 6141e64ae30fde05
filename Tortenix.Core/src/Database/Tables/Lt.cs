/*
 * Maps the Lt table, a bare ID and Bezeichnung with cascading Ck and Pk lists. Pk rows match it
 * through Pk.IDLt.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class Lt
    {
		[SQLite.PrimaryKeyAttribute, SQLite.AutoIncrement]
		public int ID { get; set; }
		[MaxLengthAttribute(60)]
		public string Bezeichnung { get; set; }

		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<Ck> Ck { get; set; }
	    [OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<Pk> Pk { get; set; }
    }
}
