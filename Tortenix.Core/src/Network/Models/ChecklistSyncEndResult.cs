/*
 * Checklist sync result with the same member names as ChecklistSyncResult and SyncData. In this
 * class Datenbankversion is an int and Programmversion is typed object. A value is bound only when
 * its member name matches.
 */
namespace Tortenix.Core.Network.Models
{
    public class ChecklistSyncEndResult
    {
        public object Daten { get; set; }
        public int StartPosition { get; set; }
        public int EndPosition { get; set; }
        public int Fehlercode { get; set; }
        public int Datenbankversion { get; set; }
        public object Programmversion { get; set; }
        public object DateiNameZipDatei { get; set; }
        public object ZipDateiBinaer { get; set; }
    }
}
