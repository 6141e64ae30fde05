/*
 * Maps the SyLiz table: a set of text and version fields plus a numbered series of module name and
 * flag pairs; with no relationship attributes, every column is read and written as a plain value.
 */
namespace Tortenix.Core.Database.Tables
{
    using System;
    using SQLite;

    public class SyLiz
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [MaxLength(20)]
        public string Programm { get; set; }

        [MaxLength(10)]
        public string Aname { get; set; }

        [MaxLength(30)]
        public string Firma1 { get; set; }

        [MaxLength(30)]
        public string Firma2 { get; set; }

        [MaxLength(30)]
        public string Firma3 { get; set; }

        /// <summary>
        /// Version is a double, while VersionWeb and VersionAudittrack are decimal; sqlite-net
        /// stores both kinds in REAL columns, so a decimal read back is converted from a
        /// floating-point value.
        /// </summary>
        public double Version { get; set; }

        public bool Test { get; set; }

        /// <summary>
        /// TestDatum and LetztesDatum are not nullable, so an unset date is written as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime TestDatum { get; set; }

        public int TestZaehler { get; set; }

        [MaxLength(20)]
        public string Copyright { get; set; }

        public DateTime LetztesDatum { get; set; }

        /// <summary>
        /// Each ModulNBez string pairs with the ModulNJN bool that follows it, for N from 1 to 9;
        /// ZModul10Bez to ZModul20Bez continue the series with their ZModulNJN flags.
        /// </summary>
        [MaxLength(20)]
        public string Modul1Bez { get; set; }

        public bool Modul1JN { get; set; }

        [MaxLength(20)]
        public string Modul2Bez { get; set; }

        public bool Modul2JN { get; set; }

        [MaxLength(20)]
        public string Modul3Bez { get; set; }

        public bool Modul3JN { get; set; }

        [MaxLength(20)]
        public string Modul4Bez { get; set; }

        public bool Modul4JN { get; set; }

        [MaxLength(20)]
        public string Modul5Bez { get; set; }

        public bool Modul5JN { get; set; }

        /// <summary>
        /// NotebookDatenbank is a flag stored as 0 or 1, like the JN columns.
        /// </summary>
        public bool NotebookDatenbank { get; set; }

        /// <summary>
        /// ProgrammName is an int here but a short in SyProg; both map to INTEGER.
        /// </summary>
        public int ProgrammName { get; set; }

        [MaxLength(20)]
        public string Modul6Bez { get; set; }

        public bool Modul6JN { get; set; }

        [MaxLength(20)]
        public string Modul7Bez { get; set; }

        public bool Modul7JN { get; set; }

        [MaxLength(20)]
        public string Modul8Bez { get; set; }

        public bool Modul8JN { get; set; }

        [MaxLength(20)]
        public string Modul9Bez { get; set; }

        public bool Modul9JN { get; set; }

        /// <summary>
        /// FirmaIntern is 255 wide, unlike the 30-wide Firma1 to Firma3.
        /// </summary>
        [MaxLength(255)]
        public string FirmaIntern { get; set; }

        [MaxLength(20)]
        public string ZModul10Bez { get; set; }

        public bool ZModul10JN { get; set; }

        [MaxLength(20)]
        public string ZModul11Bez { get; set; }

        public bool ZModul11JN { get; set; }

        [MaxLength(20)]
        public string ZModul12Bez { get; set; }

        public bool ZModul12JN { get; set; }

        [MaxLength(20)]
        public string ZModul13Bez { get; set; }

        public bool ZModul13JN { get; set; }

        [MaxLength(20)]
        public string ZModul14Bez { get; set; }

        public bool ZModul14JN { get; set; }

        [MaxLength(20)]
        public string ZModul15Bez { get; set; }

        public bool ZModul15JN { get; set; }

        [MaxLength(20)]
        public string ZModul16Bez { get; set; }

        public bool ZModul16JN { get; set; }

        [MaxLength(20)]
        public string ZModul17Bez { get; set; }

        public bool ZModul17JN { get; set; }

        public decimal VersionWeb { get; set; }

        [MaxLength(20)]
        public string ZModul18Bez { get; set; }

        public bool ZModul18JN { get; set; }

        public decimal VersionAudittrack { get; set; }

        /// <summary>
        /// ZModul19Bez and ZModul20Bez are declared 25 wide; every other module name column here is
        /// 20.
        /// </summary>
        [MaxLength(25)]
        public string ZModul19Bez { get; set; }

        public bool ZModul19JN { get; set; }

        [MaxLength(25)]
        public string ZModul20Bez { get; set; }

        public bool ZModul20JN { get; set; }
    }
}
