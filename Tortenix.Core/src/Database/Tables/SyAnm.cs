/*
 * Maps the SyAnm table: rows with a Passwort, contact and address strings, several ids and flags
 * and a FirstLoginStatus; no relationship attributes are declared, so each id column is a plain
 * int matched by value.
 */
namespace Tortenix.Core.Database.Tables
{
    using System;
    using SQLite;

    public class SyAnm
    {
        /// <summary>
        /// FirstLoginStatus values: 1 makes the next login ask for a new password.
        /// </summary>
        public enum FirstLoginStates
        {
            PasswordChanged = 0,
            PasswordReset = 1
        }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// MaxLength(255) only sets the declared column size; sqlite-net writes whatever string the
        /// property holds.
        /// </summary>
        [MaxLength(255)]
        public string Passwort { get; set; }

        /// <summary>
        /// Lzeit, DatePWChanged and the other DateTime columns are not nullable, so an unset value
        /// is written as DateTime.MinValue.
        /// </summary>
        public DateTime Lzeit { get; set; }

        [MaxLength(30)]
        public string Info { get; set; }

        [MaxLength(30)]
        public string Tel { get; set; }

        [MaxLength(30)]
        public string Fax { get; set; }

        public int Weg { get; set; }

        [MaxLength(5)]
        public string Sprache { get; set; }

        public bool Status { get; set; }

        public DateTime AeDat { get; set; }

        [MaxLength(255)]
        public string Kommentar { get; set; }

        public bool Admin { get; set; }

        public int ProgrammName { get; set; }

        public int DefaultMD { get; set; }

        public int RestrictSHDetektiv { get; set; }

        [MaxLength(50)]
        public string Anrede { get; set; }

        public int IDSprache { get; set; }

        public bool Filialleiter { get; set; }

        public int RestrictSHDetektei { get; set; }

        [MaxLength(255)]
        public string Aname { get; set; }

        [MaxLength(255)]
        public string AeNam { get; set; }

        public int IDProgrammrecht { get; set; }

        public int IDHauptmandant { get; set; }

        /// <summary>
        /// IDProgrammrecht, IDHauptmandant and IDDatenrecht are plain ints; IDProgrammrecht matches
        /// the ProgrammrechtPos column of the same name by value only.
        /// </summary>
        public int IDDatenrecht { get; set; }

        public bool EinschraenkungRV { get; set; }

        public DateTime DatePWChanged { get; set; }

        [MaxLength(255)]
        public string Land { get; set; }

        [MaxLength(255)]
        public string Ort { get; set; }

        [MaxLength(255)]
        public string PLZ { get; set; }

        [MaxLength(255)]
        public string Strasse { get; set; }

        public int Art { get; set; }

        public int Nummer { get; set; }

        public int IDSpracheDaten { get; set; }

        [MaxLength(255)]
        public string Email { get; set; }

        /// <summary>
        /// This is stored as an int rather than as FirstLoginStates, so PasswordChanged is kept as
        /// 0, PasswordReset as 1, and any other int reads back unchanged.
        /// </summary>
        public int FirstLoginStatus { get; set; }

        public int IdGrpKopf { get; set; }

        /// <summary>
        /// Signatur has no MaxLength, unlike the other strings here.
        /// </summary>
        public string Signatur { get; set; }

        public bool istGruppe { get; set; }

        public bool Standorterkennung { get; set; }
    }
}
