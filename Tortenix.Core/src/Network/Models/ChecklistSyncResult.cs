/*
 * Checklist sync result. Daten and both zip members are typed object. Datenbankversion is a double
 * and Programmversion is a string, as in SyncData.
 */
namespace Tortenix.Core.Network.Models
{
    public class ChecklistSyncResult
    {
        public object Daten { get; set; }
        public int StartPosition { get; set; }
        public int EndPosition { get; set; }
        public int Fehlercode { get; set; }
        public double Datenbankversion { get; set; }
        public string Programmversion { get; set; }
        public object DateiNameZipDatei { get; set; }
        public object ZipDateiBinaer { get; set; }
    }
}
