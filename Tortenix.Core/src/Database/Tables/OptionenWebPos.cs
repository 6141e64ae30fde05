/*
 * Maps one value row of an OptionenWeb entry, with separate int, decimal, text and date columns.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class OptionenWebPos
    {
		[PrimaryKey, AutoIncrement]
        public int id { get; set; }
        /// <summary>
        /// The extension matches this key both when filling OptionenWeb.WebPos and when filling
        /// this row's OptionenWeb property.
        /// </summary>
        [ForeignKey(typeof(OptionenWeb))]
        public int IDOptionenWeb { get; set; }
        [ManyToOne]
        public OptionenWeb OptionenWeb { get; set; }
        public int WertInt { get; set; }
        public decimal WertDecimal { get; set; }
        [MaxLength(255)]
        public string WertText { get; set; }
        public DateTime WertDatum { get; set; }
        [MaxLength(255)]
        public string Bezeichnung { get; set; }
    }
}
