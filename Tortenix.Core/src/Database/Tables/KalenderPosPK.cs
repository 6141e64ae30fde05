/*
 * Maps rows that hang off one Pk through IDPK. Pk keeps no list of them, so they must be queried
 * by key.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class KalenderPosPK
    {
		#region Syncbar Felder
		
		
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }
		[ForeignKey(typeof(Pk))]
		
		public int IDPK { get; set; }
		#endregion

		[ManyToOne ()]
		public Pk Pk { get; set; }
    }
}
