/*
 * Maps a configuration row keyed by IDMD, with Kennung, title and text columns and a Data string,
 * plus RMRisikowert and Zusatzfelder child lists that SQLiteNetExtensions cascades on recursive
 * WithChildren calls.
 */
namespace Tortenix.Core.Database.Tables
{
    using SQLite;
    using System;
    using System.Collections.Generic;
    using SQLiteNetExtensions.Attributes;

    public class RMKonfiguration
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof(MD))]
        public int IDMD { get; set; }

        /// <summary>
        /// MaxLength(36) only sets the declared column size; SQLite does not enforce it, so a
        /// longer string is still stored.
        /// </summary>
        [MaxLength(36)]
        public string Kennung { get; set; }

        [MaxLength(255)]
        public string Titel { get; set; }

        [MaxLength(255)]
        public string Bezeichnung { get; set; }

        // Text string for potentially large content
        public string Kommentar { get; set; }

        public string Data { get; set; }

        public DateTime AeDat { get; set; }

        [MaxLength(50)]
        public string AeNam { get; set; }

        // Relationships (one-to-many and many-to-one)
        [ManyToOne]
        public MD MD { get; set; }
        /// <summary>
        /// RMRisikowert rows link here through their IDRMKonfiguration key.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<RMRisikowert> RMRisikowerte { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Zusatzfelder> Zusatzfelder { get; set; }
    }

}
