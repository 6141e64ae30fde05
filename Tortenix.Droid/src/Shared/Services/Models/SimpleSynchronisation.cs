/*
 * Two plain data holders for a synchronisation exchange, with no behaviour of their own. They
 * carry row data, a start and end position, an error code, database and program versions, and a
 * zip file as a name plus its raw bytes. AppSimpleSynchronisation has the same members plus
 * DatenApp.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
namespace Tortenix.Shared.Services.Models
{
    public class SimpleSynchronisation
    {
        /// <summary>
        /// OrderedDictionary keeps entries in insertion order and allows access by position as well
        /// as by key.
        /// </summary>
        public List<OrderedDictionary> Daten { get; set; }
        public int StartPosition { get; set; }
        public int EndPosition { get; set; }
        public int Fehlercode { get; set; }
        public decimal Datenbankversion { get; set; }
        public string Programmversion { get; set; }
        public string DateiNameZipDatei { get; set; }
        public byte[] ZipDateiBinaer { get; set; }
    }


    public class AppSimpleSynchronisation
    {
        public List<OrderedDictionary> Daten { get; set; }
        /// <summary>
        /// A nested map from a string key to an int-to-int dictionary.
        /// </summary>
        public Dictionary<string, Dictionary<int, int>> DatenApp { get; set; }
        public int StartPosition { get; set; }
        public int EndPosition { get; set; }
        public int Fehlercode { get; set; }
        public decimal Datenbankversion { get; set; }
        public string Programmversion { get; set; }
        public string DateiNameZipDatei { get; set; }
        public byte[] ZipDateiBinaer { get; set; }
    }
}
