/*
 * Request body for writing offline data to the server: credentials, client name, the serialized
 * data string, the sync server ID, a serializer flag and the device number.
 */
namespace Tortenix.Core.Network.Synchronization.ServerModels
{
    public class WriteOfflineDatenServiceRequest
    {
        public string username { get; set; }
        public string passwort { get; set; }
        public string clientPcName { get; set; }
        public string dataSerialized { get; set; }
        public int idSyncServer { get; set; }
        public bool winSerializer { get; set; }
        public int syncGeraet { get; set; }
    }
}
