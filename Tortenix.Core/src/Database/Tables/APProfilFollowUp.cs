/*
 * Row class mapped by sqlite-net to its own table, with an auto-incremented key, a text column
 * capped at 255 characters, mostly boolean and integer columns, and two foreign keys declared for
 * SQLiteNetExtensions.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class APProfilFollowUp
    {
        // Attribute definition from the SQLite library that define constraints on DB columns.

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// IDMD and IDPt only declare the links; the class has no navigation properties, so related
        /// rows must be loaded separately.
        /// </summary>
        [ForeignKey(typeof(MD))]
        public int IDMD { get; set; }

        [MaxLength(255)]
        public string Bezeichnung { get; set; }

        public bool Feststellung { get; set; }

        public bool Massnahme { get; set; }

        public bool Termin { get; set; }

        public bool Nichtdurchgefuehrt { get; set; }

        public bool Erfuellungsgrad { get; set; }

        public int WertErfuellungsgrad { get; set; }

        public bool AlleFragen { get; set; }

        public bool Statistikuebernehmen { get; set; }

        public bool Anhaengeloeschen { get; set; }

        [ForeignKey(typeof(Pt))]
        public int IDPt { get; set; }

        public int Zaehlfragenbehandlung { get; set; }

        public bool Umrechnungstabelle { get; set; }

        public int Zaehlfragen0 { get; set; }
    }
}
