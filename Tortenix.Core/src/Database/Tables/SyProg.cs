/*
 * Maps SyProg rows with a group, a ProgrammName and a Bezeichnung; IDSyProg is a plain int column
 * with no relationship attribute.
 */
namespace Tortenix.Core.Database.Tables
{
    using SQLite;

    public class SyProg
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public int ProgGrp { get; set; }

        public short ProgrammName { get; set; }

        public int IDSyProg { get; set; }

        public bool NurSprache { get; set; }

        public string Bezeichnung { get; set; }
    }
}
