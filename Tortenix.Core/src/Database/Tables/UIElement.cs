/*
 * SQLite-net table row that owns a cascading list of UICaption rows, which point back through
 * IDUIElement, and stores plain program, form, object name and behavior values.
 */
using System;
using System.Collections.Generic;
using static Tortenix.Core.Utils.Enums;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
	public class UIElement
	{
		[PrimaryKey, AutoIncrement]
		public int id { get; set; }

		[OneToMany(CascadeOperations = CascadeOperation.All)]
		public List<UICaption> UICaption { get; set; }

		public int ProgrammID { get; set; }
		public int FormNr { get; set; }

		[MaxLength (255)]
		public string ObjName { get; set; }

		public int Behavior { get; set; }

		[MaxLength (255)]
		public string AeNam { get; set; }

		public DateTime AeDat { get; set; }
	}
}
