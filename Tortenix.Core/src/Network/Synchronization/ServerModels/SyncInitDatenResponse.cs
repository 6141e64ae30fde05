/*
 * Sync init answer: the server's sync ID and the option list as string-key and int-value pairs.
 */
using System.Collections.Generic;

namespace Tortenix.Core.Network.Synchronization.ServerModels
{
    public class SyncInitDatenResponse
    {
        public int SyncServerID { get; set; }
        public List<SimpleKeyValueWithStringKey> OptionenSyncInit { get; set; }
    }
}
