/*
 * Maps the Pk table, which holds foreign keys to eleven tables and fills eight ManyToOne
 * properties from them. It owns PKZusatzfelder and Pl rows through cascading lists. A recursive
 * delete of a Pk removes those rows and, through Pl's own cascades, their PL_TB and PLAnhang rows.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace Tortenix.Core.Database.Tables
{
	public class Pk
	{
		[SQLite.PrimaryKeyAttribute, SQLite.AutoIncrement]
		public int ID { get; set; }
		public short Ebene { get; set; }
		[ForeignKey(typeof(Rv))]
		public int IDRv { get; set; }
		public DateTime Datum { get; set; }
		[ForeignKey(typeof(Pt))]
		public int IDPt { get; set; }
		[ForeignKey(typeof(Lt))]
		public int IDLt { get; set; }
		[ForeignKey(typeof(Ab))]
		public int IDAb { get; set; }
		[ForeignKey(typeof(Fi))]
		public int IDFi { get; set; }
		public DateTime Pruefdatum { get; set; }

		/// <summary>
		/// Status uses a backing field. Assigning the value it already holds returns early, and
		/// since the setter does nothing else, the stored result matches a plain assignment.
		/// sqlite-net maps the property, not the field.
		/// </summary>
		short _status;
		public short Status
		{
			get { return _status; }
			set
			{
				if (_status == value)
					return;

				_status = value;
			}
		}
		
		[SQLite.MaxLengthAttribute(64)]
		public string Fusszeile { get; set; }
		[ForeignKey(typeof(Bk))]
		public int IDBk { get; set; }
		[ForeignKey(typeof(Vl))]
		public int IDVl { get; set; }
		public DateTime Pruefuhrzeit { get; set; }
		
		public DateTime AeDat { get; set; }
		[SQLite.MaxLengthAttribute(255)]
		public string AeNam { get; set; }
		
		/// <summary>
		/// IDPK and IDPKMaster are plain ints without ForeignKey, separate from the ID primary key,
		/// so the extension resolves nothing from them.
		/// </summary>
		public int IDPK { get; set; }
		
		public int IDPKMaster { get; set; }
		
		public string Kommentar { get; set; }
		[SQLite.MaxLengthAttribute(50)]
		public string CKBezeichnung { get; set; }
		[SQLite.MaxLengthAttribute(50)]
		public string Zuordnungsfeld1 { get; set; }
		[SQLite.MaxLengthAttribute(50)]
		public string Zuordnungsfeld2 { get; set; }
		
		public int Zusatzinfos { get; set; }
		
		[ForeignKey(typeof(MD))]
		public int IDMD { get; set; }
		public DateTime DatumImport { get; set; }
		public DateTime DatumExport { get; set; }
		public DateTime DatumLetzterBericht { get; set; }
		[SQLite.MaxLengthAttribute(255)]
		public string NameLetzterBericht { get; set; }
		/// <summary>
		/// RisikoErgebnisKopf, PKWoErstellt and APProfilFollowUp (through IDFUVorlage) have a
		/// ForeignKey but no navigation property here, so the key is stored but no object is loaded
		/// for it.
		/// </summary>
		[ForeignKey(typeof(RisikoErgebnisKopf))]
		public int IDRisikoErgebnisKopf { get; set; }
		
		[SQLite.MaxLength(255)]
		public string PfadAnhaenge { get; set; }
		
		public int IdServer { get; set; }
		
		public int IDOptionenWebBericht { get; set; }
		
		public int IdOptionenWebErfassung { get; set; }

		public string HtmlKommentar { get; set; }
		public int IDEvent { get; set; }

		public int IDEventVorlage { get; set; }

		/// <summary>
		/// IDATVorlage is the only nullable key, so a missing value stays null instead of reading
		/// back as 0.
		/// </summary>
		public Nullable<int> IDATVorlage { get; set; }

		public bool isHtml_HtmlKommentar { get; set; }
		[SQLite.MaxLengthAttribute(255)]
		public string RiskManZusatzinfo { get; set; }
		[ForeignKey(typeof(PKWoErstellt))]
		public int IDPKWoErstellt { get; set; }
		public int AufServerAktuell { get; set; }
		[SQLite.MaxLengthAttribute(255)]
		public string Zusatzinfo { get; set; }
		public Guid ClGuid { get; set; }
		[ManyToOne]
		public Ab Ab { get; set; }
		[ManyToOne]
		public Bk Bk { get; set; }
		[ManyToOne()]
		public Fi Fi { get; set; }
		[ManyToOne()]
		public Lt Lt { get; set; }
		[ManyToOne()]
		public MD MD { get; set; }
		[ManyToOne]
		public Pt Pt { get; set; }
		[ManyToOne()]
		public Rv Rv { get; set; }
		[ManyToOne]
		public Vl Vl { get; set; }

		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<PKZusatzfelder> PKZusatzfelder { get; set; }
		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<Pl> Pl { get; set; }

		[ForeignKey(typeof(APProfilFollowUp))]
		public int IDFUVorlage { get; set; }

	}
}
