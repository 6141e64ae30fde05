/*
 * Offline data result: a data string plus a flag marking completion.
 */
namespace Tortenix.Core.Network.Synchronization.ServerModels
{
    public class GetOfflineDatenRestServiceResult
    {
        public string Data { get; set; }
        public bool Fertig { get; set; }
    }
}
