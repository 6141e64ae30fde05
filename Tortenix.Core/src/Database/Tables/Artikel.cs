/*
 * Plain sqlite-net row class with an auto-incremented key and no foreign keys or relationship
 * attributes, so SQLiteNetExtensions loads no related rows for it; its number and price columns
 * are decimal.
 */
using SQLite;

namespace Tortenix.Core.Database.Tables
{
    public class Artikel
    {
        // Attribute definition from the SQLite library that define constraints on DB columns.

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public decimal Nummer { get; set; }

        public string Bezeichnung { get; set; }

        public string Warengruppe { get; set; }

        public decimal Preis { get; set; }

        public string Land { get; set; }

        public System.DateTime AeDat { get; set; }

        public string AeNam { get; set; }

        public decimal Yean { get; set; }

        public decimal InterneNummer { get; set; }
    }
}
