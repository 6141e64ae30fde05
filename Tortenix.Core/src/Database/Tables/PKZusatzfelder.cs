/*
 * Maps the link between one Pk row and one Zusatzfelder row, carrying text in Inhalt and bytes in
 * Anhang.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
	public class PKZusatzfelder
    {
        #region Syncbar Felder

		[PrimaryKey, AutoIncrement]
		public int id { get; set; }
		/// <summary>
		/// Pk lists these rows with cascade, so recursive operations on a Pk reach them through
		/// IDPK.
		/// </summary>
		[ForeignKey(typeof(Pk))]
		
		public int IDPK { get; set; }
		[ForeignKey(typeof(Zusatzfelder))]
		
		public int IDZusatzfelder { get; set; }
        public string Inhalt { get; set; }
		#endregion

		[ManyToOne]
        public Pk Pk { get; set; }
		[ManyToOne]
		public Zusatzfelder Zusatzfelder { get; set; }

		public byte[] Anhang { get; set; }
	}
}
