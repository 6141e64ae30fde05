/*
 * Maps attachments of one Pl row: a name declared at 100 characters, the bytes as a blob, and a
 * Status int.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class PLAnhang
    {
		#region Syncbar Felder
				
		[PrimaryKey, AutoIncrement]
		public int id { get; set; }
		
		/// <summary>
		/// Pl.PLAnhang is filled by matching this IDPL against Pl.ID.
		/// </summary>
		[ForeignKey(typeof(Pl))]
		
		public int IDPL { get; set; }
		[MaxLengthAttribute(100)]
		
		public string DateiName { get; set; }

		public byte[] Anhang { get; set; }
		
		public int Status { get; set; }

		#endregion
		[ManyToOne]
		public Pl Pl { get; set; }
    }
}
