using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Tortenix.Shared.Services.Models {
    /// <summary>
    /// Plain data holder with no logic. Each OrderedDictionary row keeps its entries in insertion
    /// order and can be read by key or by index.
    /// </summary>
    public class SimpleSynchronisation {    // Synchronisation mit einfachen Datentypen

        /// <summary>
        /// OrderedDictionary is non-generic, so keys and values come back as object and need
        /// casting.
        /// </summary>
        public List<OrderedDictionary> Daten { get; set; }          // Synchronisationsdaten
        public int StartPosition { get; set; }
        public int EndPosition { get; set; }
        public int Fehlercode { get; set; }
        public decimal Datenbankversion { get; set; } // Version der Datenbank
        public string Programmversion { get; set; }  //Version der Programmversion
        public string DateiNameZipDatei { get; set; }  //Name der gez./gepackt. Datei-Abstract-Datei
        public byte[] ZipDateiBinaer { get; set; }  //gez./gepackt. Datei-Abstract-Datei
    }
}
