/*
 * Maps a settings row of ints, flags and strings such as import column names and Pfad, which owns
 * Risikowerte and RisikoErgebnis rows keyed back through IDRisiko; CascadeOperation.All lets a
 * recursive WithChildren delete remove those rows along with it.
 */
namespace Tortenix.Core.Database.Tables
{
    using System;
    using System.Collections.Generic;
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    public class Risiko
    {
        /// <summary>
        /// sqlite-net creates the key column as lowercase id, and the IDRisiko column in each child
        /// row holds this value.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        [MaxLength(50)]
        public string Bezeichnung { get; set; }

        public int Berechnungsart { get; set; }

        public int Erfassung { get; set; }

        public int BesuchInnerhalb { get; set; }

        public bool ZeitraumRuecksetzten { get; set; }

        public int AlleMonatePruefen { get; set; }

        public bool HoherWertIstGut { get; set; }

        public int MaxZeitraum { get; set; }

        [MaxLength(255)]
        public string Pfad { get; set; }

        public int Gewichtung { get; set; }

        public bool WertErfoderlich { get; set; }

        /// <summary>
        /// Voreinstellung is a double like Zielwert, so both are stored in REAL columns.
        /// </summary>
        public double Voreinstellung { get; set; }

        [MaxLength(255)]
        public string ImportSpalteFiliale { get; set; }

        [MaxLength(255)]
        public string ImportSpalteDatum { get; set; }

        [MaxLength(255)]
        public string ImportSpalteWert { get; set; }

        public int ImportZeileAb { get; set; }

        public double Zielwert { get; set; }

        public bool ZielwertVerwenden { get; set; }

        public int FarbeAuswertung { get; set; }

        public bool SchwellwertAnwenden { get; set; }

        [MaxLength(255)]
        public string Kommentar { get; set; }

        public DateTime AeDat { get; set; }

        [MaxLength(255)]
        public string AeNam { get; set; }

        /// <summary>
        /// IDFR has no ForeignKey attribute, so no relationship reads it.
        /// </summary>
        public int IDFR { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Risikowerte> Risikowerte { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<RisikoErgebnis> RisikoErgebnis { get; set; }
    }
}
