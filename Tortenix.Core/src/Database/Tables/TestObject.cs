/*
 * Plain data class with no SQLite mapping attributes, so IDSk and IDZusatzfelder are ordinary ints
 * with no declared links.
 */
using System;
namespace Tortenix.Core.Database.Tables
{
    public class TestObject
    {
        public int id { get; set; }
        public int IDZusatzfelder { get; set; }
        public string Bezeichnung { get; set; }
        public int IDSk { get; set; }
        public bool StatusPassiv { get; set; }
        public int IDRisiko { get; set; }
        public string AeNam { get; set; }
        public DateTime AeDat { get; set; }
    }
}
