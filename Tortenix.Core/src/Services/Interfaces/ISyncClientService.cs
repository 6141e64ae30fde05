/*
 * Declares the client side of the calls to the server: user validation, two-factor check, password
 * reset and change, version checks, report retrieval, e-mail sending and the offline data
 * exchange. Every member is asynchronous, takes a CancellationToken and returns its value wrapped
 * in a TaskResult. The offline data members share clientName and an int idSyncServer, and
 * GetOfflineDatenService also takes a start position and a byte count.
 */
using System;
using System.Threading.Tasks;
using Tortenix.Core.Network.Synchronization.ServerModels;
using Tortenix.Core.ApplicationObjects;

namespace Tortenix.Core.Services.Interfaces
{
    public interface ISyncClientService
    {
        Task<TaskResult<string>> GetReportAsync(string username, string password, string checklistsIdServer, System.Threading.CancellationToken cancelToken);
        Task<TaskResult<string>> WriteOfflineDatenServiceSendData(string username, string password, string clientName, string data, int idSyncServer, System.Threading.CancellationToken cancelToken);
        /// <summary>
        /// WriteOfflineDatenServiceEnd and WriteOfflineDatenServiceEndNew have identical parameters
        /// and return types, so only the name decides which one is called.
        /// </summary>
        Task<TaskResult<string>> WriteOfflineDatenServiceEnd(string username, string password, string clientName, int idSyncServer, System.Threading.CancellationToken cancelToken);
        Task<TaskResult<string>> WriteOfflineDatenServiceEndNew(string username, string password, string clientName, int idSyncServer, System.Threading.CancellationToken cancelToken);
        Task<TaskResult<string>> GetProgrammVersionAsync(string username, string password, System.Threading.CancellationToken cancelToken);
        /// <summary>
        /// Takes five bools in a row after the strings, so swapping two of them compiles without
        /// error. It returns an int, while OfflineDatenServiceInitNeu needs only the credentials,
        /// client name and syncArt and returns a SyncInitDatenResponse.
        /// </summary>
        Task<TaskResult<int>> OfflineDatenServiceInit(string username, string passwort, string clientPcName, int syncArt,  DateTime letzteSynchronisation, string prueflistennummerBereitsVorhandenMitDatum, string idFilialStringBeiPrueflistenSyncZuClient, bool vergangenheitDerFilialenImportieren, bool letzteTortenixChecklistenSynchronisieren, bool riskManChecklistenSynchronisieren, bool unbearbeiteteChecklistenSynchronisieren, System.Threading.CancellationToken cancelToken);
        Task<TaskResult<SyncInitDatenResponse>> OfflineDatenServiceInitNeu(string username, string passwort, string clientPcName, int syncArt, System.Threading.CancellationToken cancelToken);
        Task<TaskResult<GetOfflineDatenRestServiceResult>> GetOfflineDatenService(string username, string password, int startposition, string clientPcName, int idSyncServer, int anzahlByte, System.Threading.CancellationToken cancelToken);
        Task<TaskResult<GetCheckBenutzerResponse>> ValidateUserData(string website,string username, string password, System.Threading.CancellationToken cancelToken);
        Task<TaskResult<DateTime>> GetDatumSyncEmpfehlung(string username, string password, System.Threading.CancellationToken cancelToken);
        Task<TaskResult<GetPasswortResetResponse>> ResetPassword(string website, string username, System.Threading.CancellationToken cancelToken);
        Task<TaskResult<int>> SetNewPassword(string website, string username, string passwortOld, string passwortdNew, System.Threading.CancellationToken cancelToken);
        Task<TaskResult<string>> SendEMail(SendEMailRequest request, System.Threading.CancellationToken cancelToken);

        /// <summary>
        /// C# requires optional parameters to come last, so serverURL, which is optional, forces
        /// the token to come first here, unlike in the other members.
        /// </summary>
        Task<TaskResult<Version>> CheckServerVersion(System.Threading.CancellationToken cancelToken, string serverURL = "");

        /// <summary>
        /// Takes the same website, username and password as ValidateUserData, plus the code in
        /// fACode, and returns the same GetCheckBenutzerResponse type.
        /// </summary>
        Task<TaskResult<GetCheckBenutzerResponse>> Check2FACode(string website, string username, string password, string fACode, System.Threading.CancellationToken token);
    }
}
