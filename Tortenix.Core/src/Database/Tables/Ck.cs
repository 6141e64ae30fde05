/*
 * Row class for sqlite-net sitting below both Ab and Bk: it carries foreign keys to Rv, Pt, Lt,
 * Ab, Bk, Vl, MD and APProfilFollowUp, many-to-one properties for the first seven, and one-to-many
 * lists of CKZusatzfelder and Cl children. Ab and Bk each list it among their own one-to-many
 * children, so cascading operations can reach it from either parent.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{    
    public class Ck
    {
        // Attribute definition from the SQLite library that define constraints on DB columns.

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public int Ebene { get; set; }

        [ForeignKey(typeof(Rv))]
        public int IDRv { get; set; }

        public System.DateTime Datum { get; set; }

        [ForeignKey(typeof(Pt))]
        public int IDPt { get; set; }

        [ForeignKey(typeof(Lt))]
        public int IDLt { get; set; }

        [ForeignKey(typeof(Ab))]
        public int IDAb { get; set; }

        /// <summary>
        /// Bezeichnung is capped at 50 and Fusszeile at 64 characters, shorter than the 255 used by
        /// the other text columns here.
        /// </summary>
        [MaxLength(50)]
        public string Bezeichnung { get; set; }

        [MaxLength(64)]
        public string Fusszeile { get; set; }

        [ForeignKey(typeof(Bk))]
        public int IDBk { get; set; }

        [ForeignKey(typeof(Vl))]
        public int IDVl { get; set; }

        public int Status { get; set; }

        [MaxLength(255)]
        public string AeNam { get; set; }

        public System.DateTime AeDat { get; set; }

        [MaxLength(255)]
        public string Kommentar { get; set; }

        public int Zusatzinfos { get; set; }

        [ForeignKey(typeof(MD))]
        public int IDMD { get; set; }

        /// <summary>
        /// These two ids are plain integers with no ForeignKey attribute, so SQLiteNetExtensions
        /// does not resolve them.
        /// </summary>
        public int IDOptionenWebBericht { get; set; }

        public int IdOptionenWebErfassung { get; set; }

        public bool SofortAufErledigt { get; set; }

        /// <summary>
        /// The nullable types map to nullable columns, so a missing value reads back as null rather
        /// than 0.
        /// </summary>
        public int? IDATVorlage { get; set; }

        public decimal? AutomATUnterErfuellung { get; set; }

        // SQLiteNetExtensions allow duality association.
        [SQLiteNetExtensions.Attributes.ManyToOne]
        public Ab Ab { get; set; }

        // SQLiteNetExtensions allow duality association.
        [SQLiteNetExtensions.Attributes.ManyToOne]
        public Bk Bk { get; set; }

        // SQLiteNetExtensions allow duality association.
        [SQLiteNetExtensions.Attributes.ManyToOne]
        public Lt Lt { get; set; }

        // SQLiteNetExtensions allow duality association.
        [SQLiteNetExtensions.Attributes.ManyToOne]
        public MD MD { get; set; }

        // SQLiteNetExtensions allow duality association.
        [SQLiteNetExtensions.Attributes.ManyToOne]
        public Pt Pt { get; set; }

        // SQLiteNetExtensions allow duality association.
        [SQLiteNetExtensions.Attributes.ManyToOne]
        public Rv Rv { get; set; }

        // SQLiteNetExtensions allow duality association.
        [SQLiteNetExtensions.Attributes.ManyToOne]
        public Vl Vl { get; set; }

        // SQLiteNetExtensions allow inverse associated to many.
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<CKZusatzfelder> CKZusatzfelder { get; set; }

        // SQLiteNetExtensions allow inverse associated to many.
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Cl> Cl { get; set; }

        /// <summary>
        /// This foreign key has no matching navigation property, so the APProfilFollowUp row is not
        /// loaded with children.
        /// </summary>
        [ForeignKey(typeof(APProfilFollowUp))]
        public int IDFUVorlage { get; set; }
    }
}
