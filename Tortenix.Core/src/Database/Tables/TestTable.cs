/*
 * Plain class carrying ids together with SK and Zusatzfelder objects, declared without any mapping
 * or relationship attributes.
 */
using Tortenix.Core.Database.Tables;
using SQLite;

namespace Tortenix.Core.Database.Tables
{
    public class TestTable
    {
        public int id { get; set; }
        public int IDZusatzfelder { get; set; }
        public string Bezeichnung { get; set; }
        public int IDSk { get; set; }
        public SK SK { get; set; }
        public Zusatzfelder Zusatzfelder { get; set; }
    }
}
