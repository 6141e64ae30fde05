/*
 * SQLite-net table row giving a Bezeichnung tied to one Zusatzfelder row and one SK row, joined
 * through IDZusatzfelder and IDSk.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class Zusatzfelder_Bez
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        [ForeignKey(typeof(Zusatzfelder))]
        public int IDZusatzfelder { get; set; }

        [MaxLength(255)]
        public string Bezeichnung { get; set; }

        [ForeignKey(typeof(SK))]
        public int IDSk { get; set; }
        
        [ManyToOne]
        public SK SK { get; set; }

         [ManyToOne]
        public Zusatzfelder Zusatzfelder { get; set; }
    }
}
