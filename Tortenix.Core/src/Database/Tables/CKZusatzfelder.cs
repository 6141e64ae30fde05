using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    /// <summary>
    /// Join row linking a checklist header to an extra field. The [ManyToOne] properties below are
    /// filled only by SQLiteNetExtensions' WithChildren calls, not by plain queries.
    /// </summary>
    public class CKZusatzfelder
    {
		#region Syncbar Felder
		
		
		[PrimaryKey, AutoIncrement]
		public int id { get; set; }
		/// <summary>
		/// The attribute names Ck as the target, matching the navigation property below,
		/// so the extension resolves this key against Ck.
		/// </summary>
		[ForeignKey(typeof(Ck))]
		
		public int IDCK { get; set; }
		[ForeignKey(typeof(Zusatzfelder))]
		
		public int IDZusatzfelder { get; set; }
		#endregion


		[ManyToOne]
		public Ck Ck { get; set; }

		[ManyToOne]
		public Zusatzfelder Zusatzfelder { get; set; }


	}
}
