/*
 * SQLite-net table row holding a Bezeichnung and a tooltip text for one UIElement row and one SK
 * row, joined through IDUIElement and IDSK. Both texts are declared with MaxLength 255.
 */
using System;
using static Tortenix.Core.Utils.Enums;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
	public class UICaption
	{
		[PrimaryKey, AutoIncrement]
		public int id { get; set; }

		[ForeignKey(typeof(UIElement))]
		public int IDUIElement { get; set; }

		[ForeignKey(typeof(SK))]
		public int IDSK { get; set; }

		[MaxLength (255)]
		public string Bezeichnung { get; set; }

		[MaxLength (255)]
		public string ToolTipText { get; set; }

		[ManyToOne]
		public SK SK { get; set; }

		[ManyToOne]
		public UIElement UIElement { get; set; }

		[MaxLength (255)]
		public string AeNam { get; set; }

		public DateTime AeDat { get; set; }
	}
}
