namespace Tortenix.Core.Database.Tables
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    /// <summary>
    /// Join table between Pl and Tb. Each row is one pairing, and nothing prevents duplicate pairs.
    /// </summary>
    public class PL_TB
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        [ForeignKey(typeof(Pl))] // To establish the relationship with PL
        public int IDPL { get; set; }

        [ForeignKey(typeof(Tb))] // To establish the relationship with TB
        public int IDTB { get; set; }

        /// <summary>
        /// The ManyToOne properties are filled only by the extension read methods. A plain Get
        /// leaves them null.
        /// </summary>
        [ManyToOne] // Many-to-one relationship with PL
        public Pl Pl { get; set; }

        [ManyToOne] // Many-to-one relationship with TB
        public Tb Tb { get; set; }
    }
}
