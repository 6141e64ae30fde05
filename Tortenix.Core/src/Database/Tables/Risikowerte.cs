/*
 * Stores one dated double Wert for each IDFI and IDRisiko, reached from Risiko.Risikowerte through
 * IDRisiko; IDPartie and IDRisikoErgebnisKopf are plain ints, so the child list of
 * RisikoErgebnisKopf never includes these rows.
 */
namespace Tortenix.Core.Database.Tables
{
    using System;
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    public class Risikowerte
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        // IDs for Fi and Risiko
        [ForeignKey(typeof(Fi))]
        public int IDFI { get; set; }

        [ForeignKey(typeof(Risiko))]
        public int IDRisiko { get; set; }

        public DateTime Datum { get; set; }

        public double Wert { get; set; }

        public int IDPartie { get; set; }

        public int IDRisikoErgebnisKopf { get; set; }

        // Adding relationships (many-to-one)
        [ManyToOne]
        public Fi Fi { get; set; }

        [ManyToOne]
        public Risiko Risiko { get; set; }
    }

}
