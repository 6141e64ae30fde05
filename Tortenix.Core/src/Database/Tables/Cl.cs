/*
 * Maps the Cl table, which links one Ck row and one Fr row through IDCk and IDFr.
 * SQLiteNetExtensions fills the Ck and Fr properties from those keys when a Cl is loaded with
 * children.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class Cl
    {
		[SQLite.PrimaryKeyAttribute, SQLite.AutoIncrement]
		public int ID { get; set; }
		[ForeignKey(typeof(Ck))]
		public int IDCk { get; set; }
		[ForeignKey(typeof(Fr))]
		public int IDFr { get; set; }
		[MaxLengthAttribute(2)]
		public string Art { get; set; }
		public int Vorgabe { get; set; }
		[MaxLengthAttribute(255)]
		public string FragenGruppe { get; set; }
		public int Risikofaktor { get; set; }
		public int StandardATTage { get; set; }
		public int StandardIDATBearbeiter { get; set; }
		
		[ManyToOne]
		public Ck Ck { get; set; }
		[ManyToOne]
		public Fr Fr { get; set; }
		
		
    }
}
