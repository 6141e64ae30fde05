/*
 * Maps locally stored account and sync settings with no relationships. IDSyAnm, IDSK and IdSync
 * are plain integers, so nothing is loaded from them.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class LocalUser
    {
		
		#region Syncbar Felder
		
		
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }
		public int IDSyAnm { get; set; }
		public int IDSK { get; set; }
		public string Name { get; set; }
		public string Password { get; set; }
		public string ServerUrl { get; set; }

		public bool InitialSyncComplete { get; set; }
		public int IdSync { get; set; }
		#endregion
    }
}
