/*
 * Pairs an IDProgrammrecht with an IDSyProg as plain int columns; no relationship attributes link
 * them.
 */
namespace Tortenix.Core.Database.Tables
{
    using SQLite;

    public class ProgrammrechtPos
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        public int IDProgrammrecht { get; set; }

        public int IDSyProg { get; set; }
    }
}
