/*
 * Stores one row for each IDFI, IDRisiko and IDRisikoErgebnisKopf, with Wert, Ranking, Punkte and
 * threshold columns; its three foreign keys let SQLiteNetExtensions attach it to
 * Risiko.RisikoErgebnis and RisikoErgebnisKopf.RisikoErgebnis and fill the three references.
 */
namespace Tortenix.Core.Database.Tables
{
    using System;
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    public class RisikoErgebnis
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        public bool Gesamt { get; set; }

        public double Wert { get; set; }

        public int Gewichtung { get; set; }

        public int AnzahlWerte { get; set; }

        [ForeignKey(typeof(Fi))]
        public int IDFI { get; set; }

        [ForeignKey(typeof(Risiko))]
        public int IDRisiko { get; set; }

        public int Ranking { get; set; }

        public int Punkte { get; set; }

        public bool InsGesamtRankingAufnehmen { get; set; }

        [ForeignKey(typeof(RisikoErgebnisKopf))]
        public int IDRisikoErgebnisKopf { get; set; }

        [MaxLength(255)]
        public string FilialGruppe { get; set; }

        public double AbweichungZielwert { get; set; }

        public bool SchwellwertUeberschritten { get; set; }

        /// <summary>
        /// DateTime is not nullable, so an unset BesuchErforderlichBis is written as
        /// DateTime.MinValue rather than NULL.
        /// </summary>
        public DateTime BesuchErforderlichBis { get; set; }

        public bool ZeitraumNachBesuchZuruecksetze { get; set; }

        public int SchwellwertBereich { get; set; }

        /// <summary>
        /// SchwellwertIDTB, SchwellwertIDFR, SchwellwertIdCk and SchwellwertIdPk are plain ints
        /// without ForeignKey attributes, so no navigation property loads the rows they name.
        /// </summary>
        public int SchwellwertIDTB { get; set; }

        public int SchwellwertGewicht { get; set; }

        public int SchwellwertIDFR { get; set; }

        public bool RisikoIgnorieren { get; set; }

        public int SchwellwertIdCk { get; set; }

        public int SchwellwertIdPk { get; set; }

        [ManyToOne]
        public Fi Fi { get; set; }

        [ManyToOne]
        public RisikoErgebnisKopf RisikoErgebnisKopf { get; set; }

        [ManyToOne]
        public Risiko Risiko { get; set; }
    }
}
