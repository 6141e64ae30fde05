/*
 * Heads a batch of RisikoErgebnis rows whose IDRisikoErgebnisKopf matches this id; a recursive
 * WithChildren read or delete of the head covers the whole batch.
 */
namespace Tortenix.Core.Database.Tables
{
    using System;
    using System.Collections.Generic;
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    public class RisikoErgebnisKopf
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        /// <summary>
        /// IDPlanungsart and IDFilialgruppe are plain ints without relationship attributes.
        /// </summary>
        public int IDPlanungsart { get; set; }

        public DateTime AuswertungsDatum { get; set; }

        public DateTime ErstellungsDatum { get; set; }

        [MaxLength(255)]
        public string Bezeichnung { get; set; }

        public int IDFilialgruppe { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<RisikoErgebnis> RisikoErgebnis { get; set; }
    }
}
