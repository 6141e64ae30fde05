/*
 * Declares the asynchronous calls made to the sync server: setting up a sync, reading and sending
 * offline data, ending a run, and version, report, password and e-mail requests. Every method
 * returns a Task of TaskResult, so callers check Success and ErrorCode on the wrapper before using
 * Result. All methods except SendEMail, ResetPassword and CheckServerVersion start with the
 * username followed by a password.
 */
using System;
using System.Threading.Tasks;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Network.Synchronization.ServerModels;
using Version = System.Version;

namespace Tortenix.Core.Network.Synchronization
{
    /// <summary>
    /// Definiert wie der TortenixSyncHttpClient angesprochen wird.
    /// </summary>
    public interface ITortenixSyncHttpClient
    {
        #region Client

        /// <summary>
        /// Takes the same arguments as GetOfflineDatenRestService. This one returns the data as a
        /// raw string, the other as a typed result.
        /// </summary>
        Task<TaskResult<string>> GetOfflineDatenService(string username, string passwort, int startposition,
            string clientPcName, int idSyncServer, int anzahlByte);

        Task<TaskResult<GetOfflineDatenRestServiceResult>> GetOfflineDatenRestService(string username,
            string passwort, int startposition, string clientPcName, int idSyncServer, int anzahlByte);

        /// <summary>
        /// Init and InitRest take the same twelve arguments and return an int. InitRestNew takes
        /// only the credentials, clientPcName, syncArt and syncGeraet, and returns a
        /// SyncInitDatenResponse.
        /// </summary>
        Task<TaskResult<int>> OfflineDatenServiceInit(string username, string passwort, string clientPcName, int syncArt, DateTime letzteSynchronisation, string prueflistennummerBereitsVorhandenMitDatum, string idFilialStringBeiPrueflistenSyncZuClient, bool vergangenheitDerFilialenImportieren, bool letzteTortenixChecklistenSynchronisieren, bool riskManChecklistenSynchronisieren, bool unbearbeiteteChecklistenSynchronisieren, int syncGeraet);

        Task<TaskResult<int>> OfflineDatenServiceInitRest(string username, string passwort, string clientPcName, int syncArt, DateTime letzteSynchronisation, string prueflistennummerBereitsVorhandenMitDatum, string idFilialStringBeiPrueflistenSyncZuClient, bool vergangenheitDerFilialenImportieren, bool letzteTortenixChecklistenSynchronisieren, bool riskManChecklistenSynchronisieren, bool unbearbeiteteChecklistenSynchronisieren, int syncGeraet);
        
        Task<TaskResult<SyncInitDatenResponse>> OfflineDatenServiceInitRestNew(string username, string passwort, string clientPcName, int syncArt, int syncGeraet);

        Task<TaskResult<string>> WriteOfflineDatenServiceSendData(string username, string passwort,
            string clientPcName, string dataSerialized, int idSyncServer);

        /// <summary>
        /// Same as WriteOfflineDatenServiceSendData, plus a winSerializer flag that defaults to
        /// false.
        /// </summary>
        Task<TaskResult<string>> WriteOfflineDatenServiceSendRestData(string username, string passwort,
            string clientPcName, string dataSerialized, int idSyncServer, bool winSerializer = false);

        Task<TaskResult<string>> WriteOfflineDatenServiceEnd(string username, string passwort, string clientPcName,
            int idSyncServer);

        /// <summary>
        /// Same signature as WriteOfflineDatenServiceEnd.
        /// </summary>
        Task<TaskResult<string>> WriteOfflineDatenServiceEndNew(string username, string passwort, string clientPcName,
            int idSyncServer);

        Task<TaskResult<string>> GetProgrammVersion(string username, string passwort);
        Task<TaskResult<string>> GetProgrammVersionMitArt(string username, string passwort, int art);
        Task<TaskResult<DateTime>> GetDatumSyncEmpfehlung(string username, string passwort);
        Task<TaskResult<string>> GetPruefbericht(string username, string passwort, string prueflistenNummern);
        Task<TaskResult<GetCheckBenutzerResponse>> CheckBenutzer(string username, string passwort);
        Task<TaskResult<int>> ChangePasswort(string username, string passwortOld, string passwortdNew);
        Task<TaskResult<string>> SendEMail(SendEMailRequest request);
        Task<TaskResult<GetPasswortResetResponse>> ResetPassword(string username);
        /// <summary>
        /// Version here is System.Version, through the alias at the top.
        /// </summary>
        Task<TaskResult<Version>> CheckServerVersion(string url);
        #endregion
    }
}
