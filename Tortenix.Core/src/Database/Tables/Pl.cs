/*
 * Maps the Pl table. Each row belongs to one Pk through IDPk and one Fr through IDFr, carries many
 * plain columns including several blobs, and owns PL_TB and PLAnhang rows through cascading lists.
 * Because Pk and Fr both list Pl with CascadeOperation.All, a recursive delete of either parent
 * removes the Pl row and, in turn, its PL_TB and PLAnhang rows.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Tortenix.Core.Database.Tables
{
    public class Pl
    {
		[SQLite.PrimaryKeyAttribute, SQLite.AutoIncrement]
		public int ID { get; set; }
		[ForeignKey(typeof(Pk))]
		public int IDPk { get; set; }
		[ForeignKey(typeof(Fr))]
		public int IDFr { get; set; }
		public int Risikofaktor { get; set; }
		public int Sollkontrollen { get; set; }
		public string Beanstandungen { get; set; }
		public string Massnahme { get; set; }
		public DateTime Termin { get; set; }
		public bool Erledigt { get; set; }
		public int InOrdnung { get; set; }
		public int Beanstandet { get; set; }
		/// <summary>
		/// Bewertung and Pruefdauer are float. Pruefungen, Marktfehler and Sonstige are decimal,
		/// but sqlite-net stores them as floating point, so none of these keep exact decimal
		/// digits.
		/// </summary>
		public float Bewertung { get; set; }
		public int Istkontrolle { get; set; }
		[SQLite.MaxLengthAttribute(2)]
		public string Art { get; set; }
		public float Pruefdauer { get; set; }
		public bool Durchgefuehrt { get; set; }
		[SQLite.MaxLengthAttribute(25)]
		public string Verantwortlich { get; set; }
		public bool Entfaellt { get; set; }
		[SQLite.MaxLengthAttribute(255)]
		public string AnhangName { get; set; }
		/// <summary>
		/// Anhang, Bild and AnhangWord are byte arrays stored inline as blobs, each with its own
		/// name column. Reading a Pl row loads all of them.
		/// </summary>
		public byte[] Anhang { get; set; }
		public bool NichtPruefen { get; set; }
		public string Argumentation { get; set; }
		public byte[] Bild { get; set; }
		[SQLite.MaxLengthAttribute(255)]
		public string BildName { get; set; }
		[SQLite.MaxLengthAttribute(255)]
		public string AnhangFeld { get; set; }
		public bool TerminExportKalender { get; set; }
		public bool ExcelBenDefDrucken { get; set; }
		/// <summary>
		/// IDTermin is text declared at 255 characters, not an int key like the other ID columns.
		/// </summary>
		[SQLite.MaxLengthAttribute(255)]
		public string IDTermin { get; set; }
		public bool BildBenDefDrucken { get; set; }
		public bool MassnahmeVereinbart { get; set; }
		public bool LetzteMassnahmeUmgesetzt { get; set; }
		public int TmpSpalte { get; set; }
		public int TmpSpalteFrage { get; set; }
		public string BeanstandungenSprache2 { get; set; }
		public string MassnahmeSprache2 { get; set; }
		public int Sollvorgabe { get; set; }
		/// <summary>
		/// IDPLTemp, IDRisikoErgebnis, IDEvent, IDAuditTrackBearbeiter and StandardIDATBearbeiter
		/// carry no ForeignKey, so no navigation is filled from them.
		/// </summary>
		public int IDPLTemp { get; set; }
		public DateTime Erinnerungstermin { get; set; }
		[SQLite.MaxLengthAttribute(255)]
		public string FragenGruppe { get; set; }
		public int SchwellwertBereich { get; set; }
		public int SchwellwertGewicht { get; set; }
		public int IDRisikoErgebnis { get; set; }
		public int SchwellwertRang { get; set; }
		public double SchwellwertWert { get; set; }
		[SQLite.MaxLengthAttribute(255)]
		public string Erledigungskommentar { get; set; }
		public byte[] AnhangWord { get; set; }
		[SQLite.MaxLengthAttribute(255)]
		public string AnhangWordName { get; set; }
		public decimal Pruefungen { get; set; }
		public decimal Marktfehler { get; set; }
		public decimal Sonstige { get; set; }
		public int RisikofaktorTemp { get; set; }
		public bool KoKriterium { get; set; }
		public int IDEvent { get; set; }
		public bool Wichtig { get; set; }
		public bool KZ1 { get; set; }
		public bool KZ2 { get; set; }
		public bool BildVorhanden { get; set; }
		public string HtmlKommentar { get; set; }
		public int IdServer { get; set; }
		public int IDAuditTrackBearbeiter { get; set; }
		public int Prioritaet { get; set; }
		public int ExcelAnhangArt { get; set; }
		public int DynamischerRisikofaktor { get; set; }

		public bool FremdFehler { get; set; }

		public int StandardIDATBearbeiter { get; set; }

		public int StandardATTage { get; set; }

		[ManyToOne]
		public Fr Fr { get; set; }
		[ManyToOne]
		public Pk Pk { get; set; }
		/// <summary>
		/// PLAnhang rows match on PLAnhang.IDPL. A recursive insert of a Pl also inserts its listed
		/// attachments, with IDPL set to this ID.
		/// </summary>
		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<PL_TB> PL_TB { get; set; }
		[OneToMany (CascadeOperations = CascadeOperation.All)]
		public List<PLAnhang> PLAnhang { get; set; }
		
    }
}
