/*
 * Maps rows that belong to one Pk through IDPK. Pk has no list of them, so they are read by key.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class PKAnhang
    {
		#region Syncbar Felder
		
		
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }
		[ForeignKey(typeof(Pk))]
		
		public int IDPK { get; set; }
		#endregion

		[ManyToOne()]

		public Pk Pk { get; set; }
    }
}
