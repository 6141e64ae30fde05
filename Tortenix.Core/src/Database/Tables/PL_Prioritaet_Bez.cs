/*
 * Child rows of PL_Prioritaet, each holding a Bezeichnung text for one IDSK; SQLiteNetExtensions
 * matches IDPL_Prioritaet to fill both the parent's list and the pl_prioritaet back reference.
 */
namespace Tortenix.Core.Database.Tables
{
    using System;
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    public class PL_Prioritaet_Bez
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof(PL_Prioritaet))]
        public int IDPL_Prioritaet { get; set; }

        [ForeignKey(typeof(SK))]
        public int IDSK { get; set; }

        [MaxLength(255)]
        public string Bezeichnung { get; set; }

        [MaxLength(50)]
        public string AeNam { get; set; }

        public DateTime AeDat { get; set; }

        [ManyToOne]
        public PL_Prioritaet pl_prioritaet { get; set; }
    }
}
