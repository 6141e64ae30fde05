/*
 * Stores one dated double Wert for each IDFI and IDRMKonfiguration; only those two columns carry
 * foreign keys, so SQLiteNetExtensions resolves Fi and RMKonfiguration but not IDRMPartie or
 * IDRMErgebnisKopf.
 */
namespace Tortenix.Core.Database.Tables
{
    using System;
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    public class RMRisikowert
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof(Fi))]
        public int IDFI { get; set; }

        [ForeignKey(typeof(RMKonfiguration))]
        public int IDRMKonfiguration { get; set; }

        public DateTime Datum { get; set; }

        public double Wert { get; set; }

        /// <summary>
        /// A plain int that is matched by value only.
        /// </summary>
        public int IDRMPartie { get; set; }

        public int IDRMErgebnisKopf { get; set; }

        // Relationships (many-to-one)
        [ManyToOne]
        public Fi Fi { get; set; }

        [ManyToOne]
        public RMKonfiguration RMKonfiguration { get; set; }
    }
}
