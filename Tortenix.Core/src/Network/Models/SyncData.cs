/*
 * Typed sync response. Unlike the checklist result classes, Daten is a list of Daten entries and
 * DateiNameZipDatei is a string. StartPosition and EndPosition are ints, and Fehlercode holds an
 * int code.
 */
using System.Collections.Generic;

namespace Tortenix.Core.Network.Models
{
    public class SyncData
    {
        public List<Daten> Daten { get; set; }
        public int StartPosition { get; set; }
        public int EndPosition { get; set; }
        public int Fehlercode { get; set; }
        public double Datenbankversion { get; set; }
        public string Programmversion { get; set; }
        public string DateiNameZipDatei { get; set; }
        public object ZipDateiBinaer { get; set; }
    }
}
