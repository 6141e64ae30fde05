/*
 * Request body that starts an offline data sync. It carries the credentials, the client name, the
 * sync kind and device, and flags that choose which checklists and store history to include. The
 * lowercase member names become the JSON keys as they stand.
 */
using Newtonsoft.Json;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Settings;
using System;

namespace Tortenix.Core.Network.Synchronization.ServerModels
{
    public class OfflineDatenServiceInitRequest
    {
        public string username { get; set; }
        public string passwort { get; set; }
        public string clientPcName { get; set; }
        public int syncArt { get; set; }
        public string letzteSynchronisation { get; set; }
        public string prueflistennummerBereitsVorhandenMitDatum { get; set; }
        public string idFilialStringBeiPrueflistenSyncZuClient { get; set; }
        public bool vergangenheitDerFilialenImportieren { get; set; }
        public bool letzteTortenixChecklistenSynchronisieren { get; set; }
        public bool riskManChecklistenSynchronisieren { get; set; }
        public bool unbearbeiteteChecklistenSynchronisieren { get; set; }
        public int syncGeraet { get; set; }

        public string appName { get; set; }

        public bool ShouldSerializeappName() {
            return !Constants.IsContainerApp || AppSettings.ServerVersion >= new Version("5.0.1.5");
        }
    }
}
