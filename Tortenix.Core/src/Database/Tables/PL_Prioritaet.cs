/*
 * Maps one sqlite-net table of numbered rows with an IDMD key, each owning a list of
 * PL_Prioritaet_Bez rows whose IDPL_Prioritaet points back here; SQLiteNetExtensions loads and
 * saves that list only through its WithChildren calls.
 */
namespace Tortenix.Core.Database.Tables
{
    using System;
    using System.Collections.Generic;
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    public class PL_Prioritaet
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof(MD))]
        public int IDMD { get; set; }

        public int Nummer { get; set; }

        [MaxLength(25)]
        public string Farbe { get; set; }

        [MaxLength(50)]
        public string AeName { get; set; }

        public DateTime AeDat { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<PL_Prioritaet_Bez> pl_prioritaet_bez { get; set; }
    }

}
