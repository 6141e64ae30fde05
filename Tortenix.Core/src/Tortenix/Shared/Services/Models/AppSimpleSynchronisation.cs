/*
 * Carries one app synchronisation payload: rows as ordered dictionaries, a per-name integer map, a
 * position range, an error code, version values and a zipped file with its name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Tortenix.Shared.Services.Models {
    public class AppSimpleSynchronisation {    // App-Synchro

        public List<OrderedDictionary> Daten { get; set; }
        /// <summary>
        /// Maps each string key to its own integer-to-integer dictionary.
        /// </summary>
        public Dictionary<string, Dictionary<int, int>> DatenApp { get; set; }
        public int StartPosition { get; set; }
        public int EndPosition { get; set; }
        public int Fehlercode { get; set; }
        public decimal Datenbankversion { get; set; } // Version der Datenbank
        public string Programmversion { get; set; }  //Version der Programmversion
        public string DateiNameZipDatei { get; set; }  //Name der gez./gepackt. Datei-Abstract-Datei
        public byte[] ZipDateiBinaer { get; set; }  //gez./gepackt. Datei-Abstract-Datei
    }
}
