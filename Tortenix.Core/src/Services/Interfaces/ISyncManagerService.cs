/*
 * Declares an asynchronous contract for operations that take user credentials on each call rather
 * than holding them. Every member returns a Task, and all but SendLog wrap their value in
 * TaskResult<T>, so callers check that wrapper instead of receiving the raw value. Several
 * operations accept a CancellationToken so callers can stop them.
 */
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Network.Synchronization.ServerModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace Tortenix.Core.Services.Interfaces
{
    public interface ISyncManagerService
    {
        Task<TaskResult<ReportUrlData>> GetReportAsync(string username, string password, List<int> idServerPk, CancellationToken cancelToken);
        /// <summary>
        /// The result maps int keys to int values; which ids serve as keys is left to the
        /// implementation.
        /// </summary>
        Task<TaskResult<Dictionary<int, int>>> SyncChecklistsToServer(List<int> idPks, string name, string password, string deviceName, CancellationToken cancelToken);
        Task<TaskResult<Dictionary<int, int>>> SyncChecklistsToServerAsync(List<int> idPks, string name, string password, string deviceName, CancellationToken cancelToken);
        Task<TaskResult<GetCheckBenutzerResponse>> ValidateUserDataAsync(string website, string username, string password);
        /// <summary>
        /// Both trailing parameters are optional: fullsync defaults to false and cancelToken to
        /// default, a token that is never cancelled.
        /// </summary>
        Task<TaskResult<bool>> GetMasterDataFromServerAsync(string username, string password, bool unbearbeiteteChecklistenSynchronisieren, bool fullsync = false, CancellationToken cancelToken = default);
        Task<TaskResult<bool>> GetHistoryFromServerAsync(string username, string password, List<int> storeIds, string storeIdsString, CancellationToken cancelToken);
        Task<TaskResult<string>> GetProgrammVersionAsync(string username, string password);
        Task<TaskResult<bool>> CheckAvailableServerDataAsync(string username, string password);
        Task<TaskResult<GetPasswortResetResponse>> ResetPassword(string username);
        Task<TaskResult<int>> SetNewPassword(string username, string passwortOld, string passwortdNew);
        Task<TaskResult<string>> SendEMail(SendEMailRequest request);
        Task<TaskResult<Version>> CheckServerVersion(string serverURL = "");
        Task<TaskResult<GetCheckBenutzerResponse>> Check2FACode(string website, string username, string password, string fACode);
        /// <summary>
        /// Returns a bare Task, so callers receive no result value, only completion or a fault.
        /// </summary>
        Task SendLog(string name, string password, DateTime lastSync, bool unbearbeiteteChecklistenSynchronisieren, CancellationToken cancelToken);
    }
}
