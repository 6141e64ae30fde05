/*
 * Maps the SK table, whose rows hold a Sprache code and several flags, and forms the parent side
 * of nine child lists that SQLiteNetExtensions fills; PT_Bez and ST_Bez reach an SK row through
 * their IDSK key.
 */
namespace Tortenix.Core.Database.Tables
{
    using System;
    using System.Collections.Generic;
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    public class SK
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// MaxLength(5) only sets the declared column size; SQLite still accepts longer strings.
        /// </summary>
        [MaxLength(5)]
        public string Sprache { get; set; }

        public bool Statuspassiv { get; set; }

        public DateTime AeDat { get; set; }

        [MaxLength(255)]
        public string Kommentar { get; set; }

        [MaxLength(255)]
        public string AeNam { get; set; }

        public bool TortenixSpracheVerw { get; set; }

        public bool SherlockSpracheVerw { get; set; }

        /// <summary>
        /// IstSystem, TortenixSpracheVerw and SherlockSpracheVerw are stored as 0 or 1 integers.
        /// </summary>
        public bool IstSystem { get; set; }

        // Relationships
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Ab_Bez> Ab_Bez { get; set; }

        /// <summary>
        /// Every list here uses CascadeOperation.All, so a recursive WithChildren delete of an SK
        /// row extends to its child rows in all nine lists.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<BK_Bez> BK_Bez { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<BL_Bez> BL_Bez { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Fr_Bez> Fr_Bez { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<PT_Bez> PT_Bez { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ST_Bez> ST_Bez { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<UICaption> UICaption { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<VL_Bez> VL_Bez { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Zusatzfelder_Bez> Zusatzfelder_Bez { get; set; }
    }
}
