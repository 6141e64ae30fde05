/*
 * Runs the app's data exchange with its server: pulling master and history data, pushing
 * checklists and logs back, and a set of account calls (report download, password reset and
 * change, e-mail, version and login checks) handed to ISyncClientService. A pull opens one server
 * session per step with OfflineDatenServiceInit and pages the JSON answer in with
 * GetOfflineDatenService. It then downloads and unpacks the zip that answer names, turns each XML
 * file into typed rows by reflection, and writes them through IDatabaseService. Uploads go the
 * other way: tables or logs are exported to XML, zipped into a SimpleSynchronisation, sent as JSON
 * slices, and the client-to-server id pairs the server returns are written back into the local
 * rows. GetMasterDataFromServerAsync or GetHistoryFromServerAsync must create
 * progressChangedMessage before any progress update, and the shared taskResult field carries the
 * running pull's outcome.
 */
namespace Tortenix.Shared.Services
{
    using MvvmCross;
    using MvvmCross.Base;
    using MvvmCross.Plugin.Messenger;
    using Newtonsoft.Json;
    using Rebex.IO.Compression;
    using Tortenix.Core.ApplicationObjects;
    using Tortenix.Core.Captions;
    using Tortenix.Core.Database;
    using Tortenix.Core.Database.Tables;
    using Tortenix.Core.Network.Models;
    using Tortenix.Core.Network.Synchronization;
    using Tortenix.Core.Network.Synchronization.ServerModels;
    using Tortenix.Core.Services;
    using Tortenix.Core.Services.Interfaces;
    using Tortenix.Core.Services.Messages;
    using Tortenix.Core.UI;
    using Tortenix.Core.Utils;
    using static Tortenix.Core.Utils.Enums;
    using Tortenix.Core.Utils.Settings;
    using Tortenix.Core.ViewModels;
    using Tortenix.Shared.Services.Models;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Linq;

    /// <summary>
    /// Each pull overwrites the instance fields taskResult and progressChangedMessage, and the step
    /// counts and master-data progress maximum are static, so every instance sees the values set by
    /// the latest call. The pull methods return the object held in the taskResult field.
    /// </summary>
    public sealed class SyncManagerService : ISyncManagerService
    {
        #region Fields

        private readonly IDatabaseService dbManager;

        private readonly IMvxMessenger messenger;

        /// <summary>
        /// Outcome of the current server-to-client pull. SyncServerToClient replaces it at its
        /// start and its steps record errors in it. LoadIDsFromXml hands it to the exception
        /// handler and replaces it again through TaskResultHandling, and the public pull methods
        /// return it.
        /// </summary>
        private TaskResult<bool> taskResult = new TaskResult<bool>();

        /// <summary>
        /// Every use passes this to TimeSpan.FromSeconds, so each timed call gets a token that
        /// cancels after 3000 seconds, that is 50 minutes.
        /// </summary>
        private static readonly int timeoutDuration = 3000;

        /// <summary>
        /// Path segment placed between AppSettings.ServerUrl and the zip file name the server
        /// reports, forming the download address in DownloadZipFileAsyncAndroid.
        /// </summary>
        private static readonly string serverXmlDownloadFolderPath = "/Daten/Sync/";

        // increase this value on every new sync step
        private static int numMasterDataSyncSteps = Constants.IsContainerApp && AppSettings.ServerVersion <= new Version(5, 0, 1, 55) ? 10 : 11;

        // increase this value on every new sync step
        private static int numHistoryDataSyncSteps = Constants.IsContainerApp && AppSettings.ServerVersion <= new Version(5, 0, 1, 55) ? 15 : 16;

        /// <summary>
        /// Upper bound handed to SyncProgressChanged for a history pull; unlike the master-data
        /// maximum it is never reassigned.
        /// </summary>
        private static readonly int historyDataSyncProgressMax = 95;

        /// <summary>
        /// Upper bound handed to SyncProgressChanged for a master-data pull.
        /// GetMasterDataFromServerAsync sets it to 95 when unprocessed checklists are included and
        /// back to 79 otherwise, so its value is always the one from the last such call.
        /// </summary>
        private static int masterDataSyncProgressMax = 79; // represents 80%

        /// <summary>
        /// Progress message reused and republished by UpdateProgress. It is null until
        /// GetMasterDataFromServerAsync or GetHistoryFromServerAsync creates it, so UpdateProgress
        /// and every method that calls it depend on one of those two having run first.
        /// </summary>
        private SyncProgressChanged progressChangedMessage;

        #endregion

        #region Constructors

        /// <summary>
        /// Resolves the file, messenger and database services from the MvvmCross container, so they
        /// must be registered before this service is built, and makes sure the sync directory
        /// exists because DownloadZipFileAsyncAndroid saves its downloaded zip directly under that
        /// path.
        /// </summary>
        public SyncManagerService()
        {
            IFileService fileManager = Mvx.IoCProvider.Resolve<IFileService>();
            messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            dbManager = Mvx.IoCProvider.Resolve<IDatabaseService>();

            // create synchronization folder
            if (!Directory.Exists(fileManager.SyncDirectoryPath))
                Directory.CreateDirectory(fileManager.SyncDirectoryPath);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set after each pull returns without throwing, whether it succeeded or not:
        /// GetMasterDataFromServerAsync stores DateTime.Now and GetHistoryFromServerAsync stores
        /// DateTime.Now.ToUtc(). It is separate from the LetzteSync column, which
        /// SyncServerToClient only moves forward on success.
        /// </summary>
        public DateTime LastSync { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Asks the server to build a report for the given server checklist ids, downloads the
        /// resulting PDF into the report directory and returns its local path and web URL. Server
        /// errors, an unparsable URL, download failures and any exception end up as errors in the
        /// returned TaskResult instead of being thrown. A null server answer returns a result on
        /// which neither SetResult nor SetError was called.
        /// </summary>
        public async Task<TaskResult<Core.ReportUrlData>> GetReportAsync(string username, string password, List<int> idServerPks, CancellationToken cancelToken)
        {
            object downloadException = null;
            TaskResult<Core.ReportUrlData> taskResult = new TaskResult<Core.ReportUrlData>();
            Core.ReportUrlData reportData = new Core.ReportUrlData();
            var serverPlIds = "";
            try
            {
                // Joins the ids with commas; because the seed is empty the text starts with a
                // comma, which the next step strips. Example: [3, 8] gives ",3,8", then "3,8". An
                // empty list leaves the string empty.
                serverPlIds = idServerPks.Aggregate(seed: serverPlIds, (current, idServer) => $"{current},{idServer}");

                if (serverPlIds.StartsWith(","))
                    serverPlIds = serverPlIds.Remove(0, 1);

                // The client hands back the server answer as a JSON string in Result; it is
                // deserialized into ReportResultData, whose ErrorMessage and OutputFileName drive
                // the rest of the method.
                var result = JsonConvert.DeserializeObject<ReportResultData>((await Mvx.IoCProvider.Resolve<ISyncClientService>().GetReportAsync(username, password, serverPlIds, cancelToken)).Result);
                IFileService fileService = Mvx.IoCProvider.Resolve<IFileService>();

                if (result != null)
                {
                    List<string> sTemplateFileNames = new List<string>();
                    if (result.TemplateFileName != null && result.TemplateFileName.Count > 0)
                        sTemplateFileNames.Add(result.TemplateFileName?[0]);

                    string sPdfFileName;
                    if (Constants.IsContainerApp && AppSettings.ServerVersion < new Version("5.0.1.19"))
                        sPdfFileName = "Report.pdf";

                    // A non-empty ErrorMessage from the server takes precedence over any file name
                    // and is passed on as SERVER_ERROR without any download.
                    if (!string.IsNullOrEmpty(result.ErrorMessage))
                    {
                        taskResult.SetError(ErrorCode.SERVER_ERROR, result.ErrorMessage);
                    }
                    else
                    {
                        // The report address is the current user's server URL followed by the
                        // first output file name with backslashes turned into slashes, and its
                        // last path segment becomes the local file name. Example: OutputFileName
                        // "\Reports\R1.pdf" gives "<server>/Reports/R1.pdf" and the local name
                        // "R1.pdf".
                        var reportUrl = Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.ServerUrl + result.OutputFileName[0].Replace("\\", "/");
                        sPdfFileName = reportUrl.Split('/').Last();
                        var reportFile = Path.Combine(fileService.ReportDirectory, sPdfFileName);                    // delete all reports in report folders
                        // Every file in the report directory is deleted before the download, so
                        // earlier reports do not stay in the folder next to the new one.
                        var reportFiles = Directory.GetFiles(fileService.ReportDirectory);
                        if (reportFiles.Length > 0)
                            foreach (var file in reportFiles)
                                File.Delete(file);

                        // If the URL cannot be parsed, pdfUri stays null, the error is recorded
                        // and the whole download block is skipped.
                        Uri pdfUri = null;
                        try
                        {
                            pdfUri = new Uri(reportUrl);
                        }
                        catch (Exception ex)
                        {
                            taskResult.SetError(ErrorCode.INVALID_SERVER_URL, ex, $"Url nicht valide {pdfUri?.ToString()}");
                        }

                        if (pdfUri != null)
                        {
                            bool downloaded = false;
                            bool downloadFailed = false;
                            // The loop body runs once: success sets downloaded, any exception sets
                            // downloadFailed, and either ends the loop. The 200 ms delay uses the
                            // caller's token, so a cancellation there is also caught and counts as
                            // a failed download.
                            while (!downloaded && !downloadFailed)
                            {
                                try
                                {
                                    using (var fileReader = new WebClient())
                                    {
                                        await fileReader.DownloadFileTaskAsync(
                                            address: pdfUri,
                                            fileName: reportFile);
                                        await Task.Delay(TimeSpan.FromMilliseconds(200), cancelToken);
                                    }
                                    downloaded = true;
                                }
                                catch (Exception ex)
                                {
                                    downloadException = ex;
                                    downloaded = false;
                                    downloadFailed = true;
                                }
                            }
                            // After a failed first download, one more attempt is made under a new
                            // name built from the current time. This attempt has no handler of its
                            // own, so if it throws, the outer catch turns it into
                            // UNHANDLED_EXCEPTION.
                            if (downloadFailed)
                            {
                                // Falls die Datei bereits exisitert, einen anderen Namen vergeben!
                                var ext = (Exception)downloadException;
                                Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo(
                                    "SynManagerServide.GetReportAsync while(b)",
                                    "SynManagerServide.GetReportAsync DownloadFileTaskAsync" + ext.Message);

                                using (var fileReader = new WebClient())
                                {
                                    // The name is upper-cased, ".PDF" is replaced by a
                                    // yyyyMMddHHmmss time stamp and ".PDF" is appended again.
                                    // Example: "r1.pdf" becomes "R1" followed by 14 digits and
                                    // ".PDF".
                                    sPdfFileName = sPdfFileName.ToUpper().Replace(".PDF", DateTime.Now.ToString("yyyyMMddHHmmss"));
                                    sPdfFileName += ".PDF";
                                    reportFile = Path.Combine(fileService.ReportDirectory, sPdfFileName);

                                    await fileReader.DownloadFileTaskAsync(
                                        address: pdfUri,
                                        fileName: reportFile);
                                    await Task.Delay(TimeSpan.FromMilliseconds(200), cancelToken);
                                }
                            }

                            // Success is decided by the file being on disk, not by the download
                            // calls; a missing file gives SERVER_ERROR with the German message.
                            if (File.Exists(reportFile))
                            {
                                reportData.PDFLocalPath = reportFile;
                                reportData.PDFWebUrl = reportUrl;
                                taskResult.SetResult(reportData, true);
                            }
                            else
                            {
                                taskResult.SetError(ErrorCode.SERVER_ERROR, "Prüfbericht konnte nicht von Server geladen werden");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                taskResult.SetError(ErrorCode.UNHANDLED_EXCEPTION, ex);
            }
            return taskResult;
        }

        public async Task<TaskResult<GetPasswortResetResponse>> ResetPassword(string username)
        {
            // Passes through to the sync client with an empty website and a token source that is
            // never cancelled, so this request gets no timeout from this side.
            return await Mvx.IoCProvider.Resolve<ISyncClientService>().ResetPassword(
                    website: "", username: username, cancelToken: new CancellationTokenSource().Token);
        }

        public async Task<TaskResult<int>> SetNewPassword(string username, string passwortOld, string passwortdNew)
        {
            TaskResult<int> taskResult = new TaskResult<int>();
            // The token cancels after timeoutDuration seconds; the client's result is returned
            // unchanged, and an exception from the client is not caught here.
            using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
            {
                taskResult = await Mvx.IoCProvider.Resolve<ISyncClientService>().SetNewPassword(
                    website: "", username: username, passwortOld: passwortOld, passwortdNew: passwortdNew, cancelToken: cts.Token);
            }
            return taskResult;
        }

        public async Task<TaskResult<string>> SendEMail(SendEMailRequest request)
        {
            TaskResult<string> taskResult = new TaskResult<string>();
            using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
            {
                taskResult = await Mvx.IoCProvider.Resolve<ISyncClientService>().SendEMail(request, cts.Token);
            }
            return taskResult;
        }

        public async Task<TaskResult<Version>> CheckServerVersion(string serverURL = "")
        {
            TaskResult<Version> taskResult = new TaskResult<Version>();
            using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
            {
                // The optional serverURL is passed on unchanged, with an empty string as the
                // default.
                taskResult = await Mvx.IoCProvider.Resolve<ISyncClientService>().CheckServerVersion(cancelToken: cts.Token, serverURL: serverURL);
            }
            return taskResult;
        }

        /// <summary>
        /// Decides whether a sync is worth running. It returns true when the current user has no
        /// sync row id, when that row cannot be loaded, or when the server's recommended date is
        /// later than the row's LetzteSync. Any exception, including a failing server call, gives
        /// SYNC_ERROR with false.
        /// </summary>
        public async Task<TaskResult<bool>> CheckAvailableServerDataAsync(string username, string password)
        {
            TaskResult<bool> taskResult = new TaskResult<bool>();
            try
            {
                using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
                {
                    var result = await Mvx.IoCProvider.Resolve<ISyncClientService>().GetDatumSyncEmpfehlung(username, password, cts.Token);

                    LocalUser localUser = Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser;
                    Tortenix.Core.Database.Tables.Sync syncTable = null;

                    // If the current user has no sync row id (IdSync <= 0 or no user), a sync is
                    // recommended as if no sync row existed.
                    if (localUser?.IdSync > 0)
                    {
                        syncTable =  dbManager.GetSyncById(localUser.IdSync);
                        // DateTime.Compare above zero means the server date is strictly later.
                        // Example: server date 10:05 and LetzteSync 10:00 give true; equal times
                        // give false, so no sync is recommended.
                        if (syncTable == null || DateTime.Compare(result.Result, syncTable.LetzteSync) > 0)
                            taskResult.SetResult(true, true);
                        else
                            taskResult.SetResult(false, true);
                    }
                    else
                    {
                        taskResult.SetResult(true, true);
                    }

                    // This returns the local result of this call.
                    return taskResult;;
                }
                
            }
            catch (Exception e)
            {
                taskResult.SetError(ErrorCode.SYNC_ERROR, e);
                taskResult.SetResult(false, false);
            }
            return taskResult;
        }

        /// <summary>
        /// Checks the credentials against the given server. A successful call whose answer has
        /// LoginOk false becomes INVALID_USER. Any exception becomes INVALID_SERVER_URL with a null
        /// result.
        /// </summary>
        public async Task<TaskResult<GetCheckBenutzerResponse>> ValidateUserDataAsync(string serverUrl, string username, string password)
        {
            TaskResult<GetCheckBenutzerResponse> taskResult = new TaskResult<GetCheckBenutzerResponse>();
            try
            {
                using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
                {
                    taskResult = await Mvx.IoCProvider.Resolve<ISyncClientService>().ValidateUserData(serverUrl, username, password, cts.Token);
                    if (taskResult.Success && !taskResult.Result.LoginOk)
                        taskResult.SetError(ErrorCode.INVALID_USER);
                }
            }
            catch (Exception e)
            {
                taskResult.SetError(ErrorCode.INVALID_SERVER_URL, e);
                taskResult.SetResult(null, false);
            }
            return taskResult;
        }

        /// <summary>
        /// Runs a master-data pull. It sizes the progress bar and iteration count from
        /// unbearbeiteteChecklistenSynchronisieren, builds the progress message and marks the sync
        /// as started in AppSettings. It then runs SyncServerToClient on a worker thread and
        /// records its success. The returned object is the shared taskResult field.
        /// </summary>
        public async Task<TaskResult<bool>> GetMasterDataFromServerAsync(string username, string password, bool unbearbeiteteChecklistenSynchronisieren, bool fullsync = false, CancellationToken cancelToken = default)
        {
            int maxIterations;
            string existingPKsWidthDate = "";

            // With unprocessed checklists the pull gets four iterations, so the syncArt 4 request
            // in SyncServerToClient runs. It is also sent the device's checklists with their
            // change times, built by GetChecklistNumberWithDateByStoreIds.
            if (unbearbeiteteChecklistenSynchronisieren)
            {
                // increase max sync steps because of adding new step for getting checklists requiring selection
                numMasterDataSyncSteps = Constants.IsContainerApp && AppSettings.ServerVersion <= new Version(5, 0, 1, 55) ? 15 : 16;
                masterDataSyncProgressMax = 95;  // represents ~96%
                maxIterations = 4;

                // get all checklists
                List<int> storeIds = new List<int>();
                var storeIdsString = "";
                // The ids of all Fi rows are joined into a comma list with the trailing comma
                // removed, e.g. ids 2 and 5 give "2,5"; with no rows the string stays empty.
                var stores = dbManager.GetAllFi();
                foreach (Tortenix.Core.Database.Tables.Fi fi in stores)
                {
                    storeIds.Add(fi.ID);
                    storeIdsString += $"{fi.ID},";
                }
                if (storeIdsString.Length > 0)
                    storeIdsString = storeIdsString.Remove(storeIdsString.Length - 1, 1);

                // synchronize checklists that have changed
                existingPKsWidthDate = GetChecklistNumberWithDateByStoreIds(storeIdsString);
            }
            else
            {
                // decrease max sync steps because of removing one step for getting checklists requiring selection
                numMasterDataSyncSteps = Constants.IsContainerApp && AppSettings.ServerVersion <= new Version(5, 0, 1, 55) ? 10 : 11;
                // Three iterations mean SyncServerToClient stops after iteration 2, the local
                // deletion step, so the syncArt 4 request is not sent in this mode.
                masterDataSyncProgressMax = 79;  // represents 80%
                maxIterations = 3;
            }

            // total number of steps * step size * 2 steps for prepared checklists
            // no category check
            progressChangedMessage = new SyncProgressChanged(this, masterDataSyncProgressMax, numMasterDataSyncSteps);

            try
            {
                // save state that synchronization has been started
                AppSettings.LastSyncCompleted = false;

                // idFilialen is empty and vergangenheitDerFilialenImportieren is false here; both
                // only reach the server in the syncArt 4 request.
                taskResult = await SyncServerToClientAsync(username, password, maxIterations, "", existingPKsWidthDate, unbearbeiteteChecklistenSynchronisieren, false, fullsync, cancelToken);

                // LastSync is set whether or not the pull succeeded; LastSyncCompleted carries the
                // success flag.
                LastSync = DateTime.Now;

                // save state that synchronization has been completed
                AppSettings.LastSyncCompleted = taskResult.Success;

                // check if kunden got an order and change flag if necessary
                Mvx.IoCProvider.Resolve<IAppService>().SetKunde();
            }
            catch(Exception e)
            {
                taskResult.SetError(ErrorCode.SYNC_ERROR, e);
                // save state that synchronization has been completed
                AppSettings.LastSyncCompleted = false;
            }
            return taskResult;
        }

        /// <summary>
        /// Runs a history pull for the given stores. It lists the existing checklists of those
        /// stores with their change dates and always uses four iterations with the store id string
        /// and vergangenheitDerFilialenImportieren set. LastHistorySyncCompleted records the
        /// result.
        /// </summary>
        public async Task<TaskResult<bool>> GetHistoryFromServerAsync(string username, string password, List<int> storeIds, string storeIdsString, CancellationToken cancelToken)
        {
            // show progress dialog
            progressChangedMessage = new SyncProgressChanged(this, historyDataSyncProgressMax, numHistoryDataSyncSteps);
            try
            {
                string existingPKsWidthDate = GetChecklistNumberWithDateByStoreIds(storeIdsString);

                // save state that synchronization has been started
                AppSettings.LastHistorySyncCompleted = false;

                // Both step counts are reset to their defaults here, after the progress message
                // above was built; that message keeps the count it was created with, so the reset
                // only affects later messages.
                numMasterDataSyncSteps = Constants.IsContainerApp && AppSettings.ServerVersion <= new Version(5, 0, 1, 55) ? 10 : 11;
                numHistoryDataSyncSteps = Constants.IsContainerApp && AppSettings.ServerVersion <= new Version(5, 0, 1, 55) ? 15 : 16;

                const int maxIterations = 4;
                taskResult = await SyncServerToClientAsync(username, password, maxIterations, storeIdsString, existingPKsWidthDate, false, true, false, cancelToken);

                // Unlike the master-data pull, LastSync is stored through ToUtc() here.
                LastSync = DateTime.Now.ToUtc();

                // save state that synchronization has been completed
                AppSettings.LastHistorySyncCompleted = taskResult.Success;
            }
            catch (Exception e)
            {
                taskResult.SetError(ErrorCode.SYNC_ERROR, e);
                // save state that synchronization has been completed
                AppSettings.LastHistorySyncCompleted = false;
            }
            return taskResult;
        }

        public async Task<TaskResult<string>> GetProgrammVersionAsync(string username, string password)
        {
            // Like ResetPassword, this call uses a token that is never cancelled.
            return await Mvx.IoCProvider.Resolve<ISyncClientService>().GetProgrammVersionAsync(
                username, password, cancelToken: new CancellationTokenSource().Token);
        }

        public Task<TaskResult<Dictionary<int, int>>> SyncChecklistsToServerAsync(List<int> idPks, string name, string password, string deviceName, CancellationToken cancelToken)
        {
            // Runs SyncChecklistsToServer on the thread pool, so the XML export, zipping and
            // upload start off the caller's thread.
            return Task.Run(() => SyncChecklistsToServer(idPks, name, password, deviceName, cancelToken));
        }

        /// <summary>
        /// Uploads the given checklists in five steps. It opens a server session with
        /// OfflineDatenServiceInit in mode 3, builds a SimpleSynchronisation from the zipped XML
        /// export and sends its JSON in slices. It then closes the session and writes the server
        /// ids the server returns into the local rows. On success the result is the PK map from
        /// client id to server id, or null if the server sent no PK entry.
        /// </summary>
        public async Task<TaskResult<Dictionary<int, int>>> SyncChecklistsToServer(List<int> idPks, string name, string password, string deviceName, CancellationToken cancelToken)
        {
            Trace.Info("Synchronisiere: " + idPks.Count + " Checklisten");

            // initialize client for the data exchange between client and server
            var syncClient = Mvx.IoCProvider.Resolve<ISyncClientService>();
            TaskResult<SyncInitDatenResponse> syncClientResult = new TaskResult<SyncInitDatenResponse>();
            TaskResult<Dictionary<int, int>> result = new TaskResult<Dictionary<int, int>>();

            using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
            {
                // Only the init call runs under the timeout token; the later steps use the
                // caller's token alone.
                syncClientResult = await syncClient.OfflineDatenServiceInitNeu(name, password, deviceName, 3, cancelToken: cts.Token);
            }

            // A null Result, for example after a failed call, gives 0 and reaches the error
            // branch.
            int idServer = syncClientResult.Result?.SyncServerID ?? 0;

            // A positive SyncServerID is the server's session id; zero or negative values lead to
            // the error mapping at the end.
            if (syncClientResult.Success && idServer > 0)
            {
                TaskResult<SimpleSynchronisation> getSyncDataResult = await CreateSympleSynchroinastionData(idPks, true, true, cancelToken);

                if (!cancelToken.IsCancellationRequested)
                {
                    if (getSyncDataResult.Success)
                    {
                        // The version fields are fixed values, not read from the app or database.
                        getSyncDataResult.Result.Datenbankversion = 1.0m;
                        getSyncDataResult.Result.Programmversion = "1.0.0.0";

                        //get serialized data
                        string serializedData = JsonConvert.SerializeObject(getSyncDataResult.Result);

                        TaskResult<string> taskResultWriteSyncData;
                        // The JSON is sent in slices of 500,000 characters. Example: 1,200,000
                        // characters go out as 0 to 499,999, 500,000 to 999,999 and a last slice
                        // of 200,000. An empty string sends nothing and goes straight to the close
                        // call.
                        for (var i = 0; i < serializedData.Length; i = i + 500000)
                        {
                            var dataPart = "";
                            if (serializedData.Length > i + 500000)
                                dataPart = serializedData.Substring(i, 500000);
                            else
                                dataPart = serializedData.Substring(i, serializedData.Length - i);

                            // Each slice's answer is itself SimpleSynchronisation JSON; a non-zero
                            // Fehlercode stops the upload with SYNC_ERROR before the session is
                            // closed, while a null answer skips the check.
                            taskResultWriteSyncData = await syncClient.WriteOfflineDatenServiceSendData(name, password, deviceName, dataPart, syncClientResult.Result.SyncServerID, cancelToken);

                            // Prüfe Startfehlercode, falls Ok, beende sonst
                            if (taskResultWriteSyncData.Result != null && JsonConvert.DeserializeObject<SimpleSynchronisation>(taskResultWriteSyncData.Result).Fehlercode != 0)
                            {
                                result.SetError(ErrorCode.SYNC_ERROR, $"SimpleSynchronisation Fehlercode != Ok");
                                return result;
                            }
                        }

                        // Closing the session returns an AppSimpleSynchronisation whose DatenApp
                        // maps table names to dictionaries from client id to server id.
                        TaskResult<string> taskResultCloseSyncdata = await syncClient.WriteOfflineDatenServiceEndNew(name, password, deviceName, idServer, cancelToken);
                        if (taskResultCloseSyncdata.Success && taskResultCloseSyncdata.Result != null)
                        {

                            AppSimpleSynchronisation appSimpleSynchronisation = 
                                JsonConvert.DeserializeObject<AppSimpleSynchronisation>(taskResultCloseSyncdata.Result);
                            Dictionary<int, int> changedId = null;
                            if (!cancelToken.IsCancellationRequested)
                            {
                                // initialize mail dictionary for writing received server mail ids into client database
                                if (appSimpleSynchronisation.DatenApp != null && appSimpleSynchronisation.Fehlercode == 0)
                                {
                                    // The PK entry is kept as the method's result before all
                                    // tables, PK included, are processed below.
                                    if (appSimpleSynchronisation.DatenApp.ContainsKey("PK"))
                                    {
                                        var receivedPkCount = appSimpleSynchronisation.DatenApp["PK"].Count;
                                        
                                        Trace.Info(receivedPkCount + " Checklisten IDs von Server erhalten ");
                                        
                                        changedId = appSimpleSynchronisation.DatenApp["PK"];
                                    }

                                    foreach (string table in appSimpleSynchronisation.DatenApp.Keys)
                                    {
                                        // Table names from the server go straight into the SQL
                                        // text, so a name with any character other than letters,
                                        // digits or underscore is skipped entirely.
                                        if (!table.All(character => char.IsLetterOrDigit(character) || character == '_'))
                                            continue;

                                        foreach (var serverClientIdPair in appSimpleSynchronisation.DatenApp[table])
                                        {
                                            int serverId = serverClientIdPair.Value;
                                            int idClient = serverClientIdPair.Key;
                                            // Example: table "Pl" with the pair 12 to 340 gives
                                            // "Update Pl Set IdServer=340 Where id=12".
                                            string sqlQuery = $"Update {table} Set IdServer={serverId} Where id={idClient}";

                                            dbManager.ExecuteTortenixDBQueryByMapping(table, sqlQuery);
                                            // Besides the IdServer update, PK rows get their
                                            // export time set to now in UTC, and the two
                                            // audit-event tables also pass the server id to their
                                            // own update methods. PK is matched ignoring case, the
                                            // audit tables exactly.
                                            if (table.ToUpper() == "PK")
                                            {
                                                dbManager.UpdatePkExportDateTime(System.DateTime.Now.ToUtc(), idClient);
                                            }
                                            else if (table.Equals("PkAuditTrackIdEvent"))
                                            {
                                                dbManager.UpdatePkIdEvent(serverId, idClient);
                                            }
                                            else if (table.Equals("PlAuditTrackIdEvent"))
                                            {
                                                dbManager.UpdatePlIdEvent(serverId, idClient);
                                            }
                                        }
                                    }
                                    // Reached after all tables; changedId is still null if the
                                    // server sent no PK entry.
                                    result.SetResult(changedId, true);
                                }
                                else
                                {
                                    result.SetError(ErrorCode.SYNC_ERROR,
                                        $"Fehler beim Schreiben der Synchronisationsdaten auf dem Server. Fehlercode: " + appSimpleSynchronisation);

                                    return result;
                                }
                            }
                            else
                            {
                                result.SetError(ErrorCode.SYNC_CANCELED);
                                return result;
                            }
                        }
                        else
                        {
                            result.SetError(taskResultCloseSyncdata.ErrorCode, taskResultCloseSyncdata.Exception);
                            return result;
                        }
                    }
                    else
                    {
                        result.SetError(getSyncDataResult.ErrorCode, getSyncDataResult.Exception);
                        return result;
                    }
                }
                else
                {
                    result.SetError(ErrorCode.SYNC_CANCELED);
                    return result;
                }
            }
            else
            {
                // Negative session ids are server error codes: -1 to -5 each have their own
                // ErrorCode and any other negative value becomes SYNC_ERROR. Zero, or a failed
                // call with any id, copies the client's result into the error instead.
                if (idServer < 0)
                {
                    switch (syncClientResult.Result.SyncServerID)
                    {
                        case -1:
                            result.SetError(ErrorCode.INVALID_USER);
                            break;
                        case -2:
                            result.SetError(ErrorCode.INVALID_SYNC_ART);
                            break;
                        case -3:
                            result.SetError(ErrorCode.SERVER_ERROR);
                            break;
                        case -4:
                            result.SetError(ErrorCode.SYNC_ID_NOT_IDENTIFIED);
                            break;
                        case -5:
                            result.SetError(ErrorCode.APP_NAME_ERROR);
                            break;
                        default:
                            result.SetError(ErrorCode.SYNC_ERROR);
                            break;
                    }
                }
                else
                {
                    result.SetError(syncClientResult, "");
                }

            }
            return result;
        }

        /// <summary>
        /// Builds the text sent as prueflistennummerBereitsVorhandenMitDatum: one
        /// "IdServer;changeDate" pair per checklist of the given stores, separated by "#". Example:
        /// checklists with server ids 12 and 15 give "12;&lt;date&gt;#15;&lt;date&gt;". No
        /// checklists, or a null list, give an empty string.
        /// </summary>
        private string GetChecklistNumberWithDateByStoreIds(string storeIdsString)
        {
            List<Pk> checklists = dbManager.GetPkByIdFi(storeIdsString);
            string existingChecklistsIndex = "";
            if (checklists != null && checklists.Count > 0)
            {
                // AeDat is treated as local device time. It is converted to Europe/Berlin only
                // when the local standard zone name differs from Berlin's, so a device already in
                // that zone sends the stored value as it is.
                var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");
                var diffLocalTime = !TimeZoneInfo.Local.StandardName.Equals(timeZoneInfo.StandardName);

                foreach (Pk pk in checklists)
                {
                    var changeDateTime = pk.AeDat;
                    if (diffLocalTime)
                        changeDateTime = TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(changeDateTime, DateTimeKind.Local), timeZoneInfo);

                    // The de-DE general format writes day.month.year followed by a 24-hour time.
                    string changeDate = changeDateTime.ToString(new CultureInfo("de-DE"));
                    existingChecklistsIndex += pk.IdServer + ";" + changeDate + "#";
                }
                // Drops the "#" added after the last pair.
                existingChecklistsIndex = existingChecklistsIndex.Remove(existingChecklistsIndex.Length - 1, 1);
            }

            return existingChecklistsIndex;
        }

        /// <summary>
        /// Exports checklist tables or log rows for the given ids to XML, zips every XML file of
        /// the export folder, and returns a SimpleSynchronisation holding the zip bytes, the zip
        /// name and one single-entry OrderedDictionary per exported key/value pair. Afterwards
        /// every file in the export folder, the zip included, is deleted. If the export fails, the
        /// returned TaskResult has neither SetResult nor SetError called by this method.
        /// </summary>
        private async Task<TaskResult<SimpleSynchronisation>> CreateSympleSynchroinastionData(List<int> id, bool checklisten, bool newSenden, CancellationToken cancelToken)
        {
            TaskResult<Dictionary<string, string>> xmlResult;
            string folderPath;
            string zipPath;
            // checklisten picks the source: true exports tables for checklist ids with newSenden
            // passed on, false exports logs for log ids and does not use newSenden.
            if (checklisten)
            {
                xmlResult = await dbManager.WriteTablesToXmlAsync(id, newSenden, cancelToken);
                folderPath = Mvx.IoCProvider.Resolve<IFileService>().ChechklistZipDirectory;
                zipPath = Path.Combine(folderPath, "Checklists.zip");
            }
            else
            {
                xmlResult = await dbManager.WriteLogsToXmlAsync(id, cancelToken);
                folderPath = Mvx.IoCProvider.Resolve<IFileService>().LogsZipDirectory;
                zipPath = Path.Combine(folderPath, "Logs.zip");
            }

            TaskResult<SimpleSynchronisation> taskResult = new TaskResult<SimpleSynchronisation>();

            if (xmlResult.Success)
            {
                SimpleSynchronisation result = new SimpleSynchronisation();
                // build a zip archive, put all xml files in 
                ZipArchive archive = null;
                try
                {
                    // ArchiveOpenMode.Create starts a new archive at zipPath. Only *.xml files are
                    // added, but the cleanup after a failure deletes every file in the folder.
                    archive = new ZipArchive(zipPath, ArchiveOpenMode.Create);
                    string[] filePaths = Directory.GetFiles(folderPath, "*.xml");
                    foreach (string file in filePaths)
                    {
                        archive.AddFile(file);
                    }
                    archive.Save();
                    archive.Close();
                }
                catch (Exception ex)
                {
                    if (archive != null)
                    {
                        archive.Close();
                    }
                    // delete files
                    string[] filePaths = Directory.GetFiles(folderPath);
                    foreach (string file in filePaths)
                    {
                        File.Delete(file);
                    }
                    taskResult.SetError(ErrorCode.UNDEFINED, ex);
                    return taskResult;
                }

                // convert zip archive to byte[] and save to SimpleSynchronisation
                FileStream fs = new FileStream(zipPath, FileMode.OpenOrCreate, FileAccess.Read);
                // The zip is read back from disk into ZipDateiBinaer, which Json.NET later writes
                // into the upload JSON as a Base64 string.
                var bytes = new byte[fs.Length];
                var numBytesToRead = fs.Length;

                byte[] bytesToAdd;
                if (numBytesToRead > int.MaxValue)
                {
                    bytesToAdd = null;
                }
                else
                {
                    fs.Read(buffer: bytes, offset: 0, count: System.Convert.ToInt32(numBytesToRead));
                    bytesToAdd = bytes;
                }

                result.ZipDateiBinaer = bytesToAdd;
                fs.Close();

                // Each pair from the XML export becomes its own OrderedDictionary with one entry,
                // in the order the export's dictionary enumerates them.
                result.Daten = new List<OrderedDictionary>();

                foreach (KeyValuePair<string, string> keyValuePair in xmlResult.Result)
                {
                    OrderedDictionary kv = new OrderedDictionary {{ keyValuePair.Key, keyValuePair.Value }};

                    result.Daten.Add(kv);
                }

                if(checklisten)
                    result.DateiNameZipDatei = "Checklists.zip";
                else
                    result.DateiNameZipDatei = "Logs.zip";

                // remove xml files from export directory
                string[] xmlFilePaths = Directory.GetFiles(folderPath);
                // Clears the folder for the next export. This also removes the zip just read, so
                // the bytes in ZipDateiBinaer are the only copy left.
                foreach (string xmlFile in xmlFilePaths)
                {
                    File.Delete(xmlFile);
                }
                taskResult.SetResult(result, true);
            }

            return taskResult;
        }
        private Task<TaskResult<bool>> SyncServerToClientAsync(string name, string password, int maxIterations, string idFilialen, string existingPKsWidthDate, bool unbearbeiteteChecklistenSynchronisieren, bool vergangenheitDerFilialenImportieren, bool fullSync, CancellationToken cancelToken)
        {
            // Runs SyncServerToClient on the thread pool; the token given to Task.Run only keeps
            // the work from starting if it is already cancelled.
            return Task.Run(() => SyncServerToClient(name, password, maxIterations, idFilialen, existingPKsWidthDate, unbearbeiteteChecklistenSynchronisieren, vergangenheitDerFilialenImportieren, fullSync, cancelToken), cancelToken);
        }

        /// <summary>
        /// Performs the pull proper. It finds or creates the user's Sync row to get the date of the
        /// last successful sync, then walks up to four fixed iterations. Iteration 0 asks for ids
        /// (syncArt 1) and passes them to DeleteObsoleteData, 1 asks with syncArt 2 and imports the
        /// tables returned, 2 deletes old checklists locally, and 3 requests data with syncArt 4
        /// and imports it with filtering. Logs are then sent back, and on success languages, an
        /// option and LetzteSync are updated.
        /// </summary>
        private async Task<TaskResult<bool>> SyncServerToClient(string name, string password, int maxIterations, string idFilialen, string existingPKsWidthDate, bool unbearbeiteteChecklistenSynchronisieren, bool vergangenheitDerFilialenImportieren, bool fullSync, CancellationToken cancelToken)
        {
            taskResult = new TaskResult<bool>(); // a new sync starts without the last one's result (e.g. SYNC_CANCELED)
            Sync syncTable = null;
            // The user is looked up by name and password in the local database. Without a match no
            // Sync row is read or written, lastSync stays Constants.DefaultDate, and the language
            // update after a successful pull is skipped.
            var localUser = dbManager.GetLocalUserByName(name, password);
            DateTime lastSync = Constants.DefaultDate;
            var sessionService = Mvx.IoCProvider.Resolve<ISessionService>();
            if (localUser != null)
            {
                if (localUser.IdSync > 0)
                {
                    // synchronization data attached to local user
                    syncTable = dbManager.GetSyncById(localUser.IdSync);
                }

                // none was found so create new once
                if (syncTable == null || localUser.IdSync <= 0)
                {
                    // A fresh Sync row is inserted and its new id stored on the local user, who
                    // also becomes the session's current user, so later pulls find the row through
                    // IdSync.
                    syncTable = new Sync();

                    //required if local user doesn't exist
                    if (sessionService.CurrentLocalUser != null)
                        dbManager.ReopenTortenixDatabase();

                    syncTable.id = dbManager.InsertEntry(syncTable, typeof(Tortenix.Core.Database.Tables.Sync));
                    localUser.IdSync = syncTable.id;

                    sessionService.CurrentLocalUser = localUser;
                    dbManager.UpdateLocalUser(localUser);
                }

                syncTable.ServerLink = localUser.ServerUrl;

                // A full sync, or a CurrentUserID of -1, sends Constants.DefaultDate as
                // letzteSynchronisation; otherwise the row's LetzteSync is sent.
                if (AppSettings.CurrentUserID == -1 || fullSync)
                {
                    lastSync = Constants.DefaultDate;
                }
                else
                {
                    lastSync = syncTable.LetzteSync;
                } 

                // The row is saved with the current server link before any request, so this change
                // stays even if the pull then fails; LetzteSync itself only moves forward at the
                // end on success.
                dbManager.UpdateEntry(syncTable);
            }

            ISyncClientService syncClient = Mvx.IoCProvider.Resolve<ISyncClientService>();

            // several iterations are required to sync all data from server
            // a client doesnt get all his device sync data at once because there is a traffic limit on the server side

            TaskResult<int> syncClientResult;

            // An error inside one iteration does not always stop the loop. Failures around the
            // paged download and the import use break and end it, while a failed or non-positive
            // init result only records an error and the next iteration still runs.
            for (int i = 0; i < maxIterations; i++)
            {
                if (Constants.IsContainerApp && AppSettings.ServerVersion <= new Version(5, 0, 1, 55)
                    && i == 2)
                {
                    continue;
                }

                // Reset so a value from the previous iteration is never reused; if the request
                // below throws, it stays null.
                syncClientResult = null;

                Trace.Info("Synchronisationsdurchlauf: " + i);
                // The timeout token only covers the init calls; the paged download below uses the
                // caller's token.
                using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
                {
                    // Each case catches its own exceptions and records them as SYNC_CANCELED,
                    // whatever their cause.
                    switch (i)
                    {
                        case 0:
                            try
                            {
                                // initialize server-client data exchange
                                syncClientResult = await syncClient.OfflineDatenServiceInit(
                                    username: name,
                                    passwort: password,
                                    clientPcName: Mvx.IoCProvider.Resolve<ISessionService>().ClientName,
                                    syncArt: 1, // first iteration requests only ids
                                    letzteSynchronisation: lastSync,
                                    prueflistennummerBereitsVorhandenMitDatum: "",
                                    idFilialStringBeiPrueflistenSyncZuClient: "",
                                    vergangenheitDerFilialenImportieren: false,
                                    letzteTortenixChecklistenSynchronisieren: false,
                                    riskManChecklistenSynchronisieren: false,
                                    unbearbeiteteChecklistenSynchronisieren: unbearbeiteteChecklistenSynchronisieren,
                                    cancelToken: cts.Token);
                            }
                            catch (Exception e)
                            {
                                taskResult.SetError(ErrorCode.SYNC_CANCELED, e);
                            }
                            break;
                        case 1:
                            try
                            {
                                syncClientResult = await syncClient.OfflineDatenServiceInit(
                                    username: name,
                                    passwort: password,
                                    clientPcName: Mvx.IoCProvider.Resolve<ISessionService>().ClientName,
                                    syncArt: 2, // second iteration requests only deleted checklist ids
                                    letzteSynchronisation: lastSync,
                                    prueflistennummerBereitsVorhandenMitDatum: "",
                                    idFilialStringBeiPrueflistenSyncZuClient: "",
                                    vergangenheitDerFilialenImportieren: false,
                                    letzteTortenixChecklistenSynchronisieren: false,
                                    riskManChecklistenSynchronisieren: false,
                                    unbearbeiteteChecklistenSynchronisieren: unbearbeiteteChecklistenSynchronisieren,
                                    cancelToken: cts.Token);
                            }
                            catch (Exception e)
                            {
                                taskResult.SetError(ErrorCode.SYNC_CANCELED, e);
                            }
                            break;
                        // Iteration 2 makes no server call. It deletes checklists through the list
                        // view model when an instance exists, reporting each deleted checklist
                        // number as progress text without advancing the step.
                        case 2:
                            try
                            {
                                // delete all device related PKs
                                ChecklistDescriptionListViewModel.instance?.DeleteOldChecklists(
                                    foreignTableChecklistNumber => UpdateProgress($"{CaptionsManager.Instance.GetText("SyncDialog_DeleteCurrent_pre")}\n{foreignTableChecklistNumber}", nextStep: false));
                            }
                            catch (Exception e)
                            {
                                taskResult.SetError(ErrorCode.SYNC_CANCELED, e);
                            }
                            break;
                        // Only iteration 3 sends the device's checklist list, the store ids and
                        // the history flag; iterations 0 and 1 send empty strings and false for
                        // these.
                        case 3:
                            try
                            {
                                if (unbearbeiteteChecklistenSynchronisieren)
                                    UpdateProgress(state: CaptionsManager.Instance.GetText(DialogCaptions.Dialog_SyncProgress[16]), nextStep: true);
                                else
                                    UpdateProgress(nextStep: true);

                                // last iteration requests actual sync data
                                syncClientResult = await syncClient.OfflineDatenServiceInit(
                                    username: name,
                                    passwort: password,
                                    clientPcName: Mvx.IoCProvider.Resolve<ISessionService>().ClientName,
                                    syncArt: 4,
                                    letzteSynchronisation: lastSync,
                                    prueflistennummerBereitsVorhandenMitDatum: existingPKsWidthDate,
                                    idFilialStringBeiPrueflistenSyncZuClient: idFilialen,
                                    vergangenheitDerFilialenImportieren: vergangenheitDerFilialenImportieren,
                                    letzteTortenixChecklistenSynchronisieren: false,
                                    riskManChecklistenSynchronisieren: false,
                                    unbearbeiteteChecklistenSynchronisieren: unbearbeiteteChecklistenSynchronisieren,
                                    cancelToken: cts.Token);
                            }
                            catch (Exception e)
                            {
                                taskResult.SetError(ErrorCode.SYNC_CANCELED, e);
                            }
                            break;
                    }
                }

                // Iteration 2 has nothing to download, so it ends here.
                if (i == 2)
                    continue;

                // A positive init result is the server's session id for this iteration's data;
                // anything else goes to the error mapping further down.
                if (syncClientResult != null && syncClientResult.Result > 0)
                {
                    bool readDataComplete = false;
                    string index = "";
                    int start = 0;

                    UpdateProgress();

                    do
                    {
                        UpdateProgress();

                        // The page size is sent to the server as anzahlByte and also used to
                        // advance start. Example: three pages are asked for at positions 0,
                        // 2,000,000 and 4,000,000, and the loop stops once an answer reports
                        // Fertig; the page texts are concatenated in index.
                        int count = 2000000; // 2 MB => 2 * 1024 * 1024 (int ) // int.MaxValue=2147483647

                        try
                        {
                            var syncServerResult = await syncClient.GetOfflineDatenService(name, password, startposition: start, clientPcName: Mvx.IoCProvider.Resolve<ISessionService>().ClientName, idSyncServer: syncClientResult.Result, anzahlByte: count, cancelToken: cancelToken);
                            if (syncServerResult.Success)
                            {
                                string result = syncServerResult.Result.Data;
                                readDataComplete = syncServerResult.Result.Fertig;
                                start += count;
                                index += result;
                            }
                            else
                            {
                                // A failed page records SYNC_ERROR; these breaks leave only the
                                // paging loop, so the code after it still runs on the text
                                // gathered so far.
                                taskResult.SetError(ErrorCode.SYNC_ERROR);
                                readDataComplete = true;//to break loop
                                break;
                            }
                        }
                        catch (OperationCanceledException e)
                        {
                            taskResult.SetError(ErrorCode.SYNC_CANCELED, e);
                            break;
                        }
                        catch (Exception e)
                        {
                            taskResult.SetError(ErrorCode.SYNC_ERROR, e);
                            break;
                        }
                    }
                    while
                        (!readDataComplete);

                    Trace.Info("Daten: " + index);
                    Trace.Info("GetOfflineDatenService fertig");
                    // If the caller cancelled during the download, the whole iteration loop ends
                    // with SYNC_CANCELED.
                    if (!cancelToken.IsCancellationRequested)
                    {
                        SyncData serverResult = null;

                        try
                        {
                            // The concatenated pages must form one JSON SyncData object; a parse
                            // error ends the iteration loop with SYNC_ERROR.
                            serverResult = JsonConvert.DeserializeObject<SyncData>(index);
                        }
                        catch (Exception ex)
                        {
                            taskResult.SetError(ErrorCode.SYNC_ERROR, ex);
                            break;
                        }

                        if (serverResult != null)
                        {
                            UpdateProgress();

                            Trace.Info("Download Zip-Datei");
                            // The SyncData names the zip on the server; the helper downloads and
                            // extracts it and returns the local folder holding one XML file per
                            // table.
                            TaskResult<string> resultDownload = await DownloadZipFileAsyncAndroid(serverResult, cancelToken);

                            if (resultDownload.Success)
                            {
                                Trace.Info("Download Zip-Datei abgeschlossen");
                                // In iteration 0 the XML files hold id lists, not rows, and each
                                // table's list is passed to DeleteObsoleteData. LoadIDsFromXml
                                // also deletes the folder and hands the current taskResult to the
                                // exception handler, after which the field holds a fresh result.
                                if (i == 0)
                                {
                                    UpdateProgress();
                                    List<TableIDs> responseIDs = LoadIDsFromXml(resultDownload.Result);

                                    for (int j = 0; j < responseIDs.Count; j++)
                                    {
                                        // delete entries belonging to database mapping
                                        dbManager.DeleteObsoleteData(responseIDs[j]);
                                    }
                                }
                                else
                                {
                                    UpdateProgress();
                                    // In iterations 1 and 3 the XML files are turned into typed
                                    // tables in the order of Constants.TortenixTableOrderXML.
                                    TaskResult<List<Table>> result =
                                        await LoadTablesFromXmlAsync(resultDownload.Result, cancelToken);

                                    // get data from xml and save it into device
                                    if (result.Success)
                                    {
                                        // after first sync iteration client knows which entries of server were deleted
                                        // these checklist IDs have to removed from queue for synchronization
                                        if (i == 3) //if full sync
                                        {
                                            // delete entries belonging to database mapping
                                            List<int> zuEntfernendeIdPks = new List<int>();
                                            // zuEntfernendeIdPks collects server ids of checklists
                                            // already on the device, and zuEnfernendeIdPls the
                                            // server ids of their items; rows belonging to either
                                            // are left out of the import below.
                                            List<int> zuEnfernendeIdPls = new List<int>();

                                            // This filtering depends on table order. Pk must come
                                            // before Pl, and Pl before PLAnhang and PL_TB, because
                                            // each table adds to the id lists used by the ones
                                            // after it. The order comes from
                                            // Constants.TortenixTableOrderXML.
                                            for (int counter = 0; counter < result.Result.Count; counter++)
                                            {
                                                // Starts as a fresh Table; row types that match no
                                                // case keep this one instead of the downloaded
                                                // table.
                                                Table tmpTable = new Table();

                                                switch (result.Result[counter].Entries)
                                                {
                                                    // A checklist whose server id already exists locally
                                                    // is not imported again, and its id is remembered so
                                                    // its dependent rows are dropped too. Example: a
                                                    // server Pk with IdServer 7 that exists locally puts
                                                    // 7 in the list.
                                                    case List<Pk> pkEntries:
                                                        {
                                                            tmpTable = new Table(new List<Pk>(), result.Result[counter].Desciption);

                                                            foreach (Pk item in pkEntries)
                                                            {
                                                                if (Mvx.IoCProvider.Resolve<IDatabaseService>().GetPkByIdServer(item.IdServer) != null)
                                                                    zuEntfernendeIdPks.Add(item.IdServer);
                                                                else
                                                                    tmpTable.Entries.Add(item);
                                                            }

                                                            break;
                                                        }
                                                    // Items whose IDPk is in the checklist list are
                                                    // dropped and their own server ids remembered.
                                                    // Example: a Pl with IDPk 7 and IdServer 40 is
                                                    // dropped and 40 is added to zuEnfernendeIdPls.
                                                    case List<Pl> plEntries:
                                                        {
                                                            tmpTable = new Table(new List<Pl>(), result.Result[counter].Desciption);
                                                            List<Pl> entriesNeedToRemove = new List<Pl>();
                                                            foreach (Pl item in plEntries)
                                                            {
                                                                if (zuEntfernendeIdPks.Contains(item.IDPk))
                                                                    entriesNeedToRemove.Add(item);
                                                                else
                                                                    tmpTable.Entries.Add(item);
                                                            }

                                                            foreach (Pl item in entriesNeedToRemove)
                                                            {
                                                                zuEnfernendeIdPls.Add(item.IdServer);
                                                            }

                                                            break;
                                                        }
                                                    // Attachment and PL_TB rows whose IDPL is a dropped
                                                    // item id are filtered out; continuing the example,
                                                    // rows with IDPL 40 are not imported.
                                                    case List<PLAnhang> planhangEntries:
                                                        {
                                                            tmpTable = new Table(new List<PLAnhang>(), result.Result[counter].Desciption);

                                                            tmpTable.Entries = planhangEntries.Where(planhang => zuEnfernendeIdPls.All(idpl => idpl != planhang.IDPL)).ToList();

                                                            break;
                                                        }
                                                    case List<PL_TB> pltbEntries:
                                                        {
                                                            tmpTable = new Table(new List<PL_TB>(), result.Result[counter].Desciption);

                                                            tmpTable.Entries = pltbEntries.Where(pltb => zuEnfernendeIdPls.All(idpl => idpl != pltb.IDPL)).ToList();

                                                            break;
                                                        }
                                                    // Extra fields are filtered by checklist id
                                                    // directly, so they only need the Pk table to have
                                                    // come before them.
                                                    case List<PKZusatzfelder> pkZusatzfelderEntries:
                                                        {
                                                            tmpTable = new Table(new List<PKZusatzfelder>(), result.Result[counter].Desciption);

                                                            tmpTable.Entries = pkZusatzfelderEntries.Where(
                                                                    pkZusatzfelder => zuEntfernendeIdPks.All(
                                                                        idserver => idserver != pkZusatzfelder.IDPK))
                                                                .ToList();

                                                            break;
                                                        }
                                                    // Both risk value tables are imported unchanged.
                                                    case List<Risikowerte> _:
                                                        tmpTable = result.Result[counter];
                                                        break;
                                                    case List<RMRisikowert> _:
                                                        tmpTable = result.Result[counter];
                                                        break;
                                                }

                                                // Empty tables are skipped. A cancellation between
                                                // tables stops this table loop with SYNC_ERROR, and
                                                // the tables already written are not undone here.
                                                if (tmpTable.Entries.Count != 0)
                                                {
                                                    if (!cancelToken.IsCancellationRequested)
                                                    {
                                                        dbManager.InsertOrUpdateEntries(tmpTable, progress => UpdateProgress($"{progress}", nextStep: false));
                                                    }
                                                    else
                                                    {
                                                        taskResult.SetError(ErrorCode.SYNC_ERROR);
                                                        break;
                                                    }
                                                }
                                            }

                                            // Checklists skipped because they already exist are
                                            // handed to the view model's static IdNonSyncedPks,
                                            // replacing any earlier value; an empty list leaves
                                            // the old value in place.
                                            if (zuEntfernendeIdPks.Count != 0)
                                            {
                                                ChecklistDescriptionListViewModel.IdNonSyncedPks = zuEntfernendeIdPks;
                                            }

                                            UpdateProgress();
                                        }
                                        else
                                        {
                                            UpdateProgress();

                                            // Iteration 1 imports every non-null table as it
                                            // comes, with no filtering.
                                            for (int counter = 0; counter < result.Result.Count; counter++)
                                            {
                                                if (result.Result[counter] != null)
                                                {
                                                    if (!cancelToken.IsCancellationRequested)
                                                    {
                                                        dbManager.InsertOrUpdateEntries(result.Result[counter], progress => UpdateProgress($"{progress}", nextStep: false));
                                                    }
                                                    else
                                                    {
                                                        taskResult.SetError(ErrorCode.SYNC_ERROR);
                                                        break;
                                                    }
                                                }
                                            }

                                            UpdateProgress();
                                        }

                                        // index is declared per iteration, so this only drops the
                                        // reference to the JSON text early.
                                        index = null;
                                    }
                                    else
                                    {
                                        taskResult.SetError(result.ErrorCode, result.Exception);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                taskResult.SetError(resultDownload.ErrorCode, resultDownload.Exception);
                                break;
                            }
                        }
                        else
                        {
                            taskResult.SetError(ErrorCode.SYNC_ERROR);
                            break;
                        }
                    }
                    else
                    {
                        taskResult.SetError(ErrorCode.SYNC_CANCELED);
                        break;
                    }
                }
                else
                {
                    // Runs when init gave no positive session id. The server's negative codes are
                    // mapped only while no earlier error is recorded, so an exception already
                    // stored by the case above is kept. Other values take the client's own error
                    // code and exception, and no break follows, so the next iteration still runs.
                    if (taskResult.ErrorCode == ErrorCode.KEIN_FEHLER)
                    {
                        switch (syncClientResult.Result)
                        {
                            case -1:
                                taskResult.SetError(ErrorCode.INVALID_USER);
                                break;
                            case -2:
                                taskResult.SetError(ErrorCode.INVALID_SYNC_ART);
                                break;
                            case -3:
                                taskResult.SetError(ErrorCode.SERVER_ERROR);
                                break;
                            case -4:
                                taskResult.SetError(ErrorCode.SYNC_ID_NOT_IDENTIFIED);
                                break;
                            case -5:
                                taskResult.SetError(ErrorCode.APP_NAME_ERROR);
                                break;
                            default:
                                taskResult.SetError(syncClientResult.ErrorCode, syncClientResult.Exception);
                                break;
                        }
                    }
                }
                syncClientResult = null;
            }

            // After the loop, success and failure both send the local logs to the server using the
            // lastSync from before this pull; only success also updates languages, the
            // password-reset option, LetzteSync and the captions.
            if (taskResult.Success)
            {
                UpdateProgress();

                IExceptionHandler exceptionHandler = Mvx.IoCProvider.Resolve<IExceptionHandler>();

                exceptionHandler.LogInfo("Synchronisierung durch Benutzer: Synchronisierung erfolgreich abgeschlossen.", "", name);

                using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
                {
                    // SendLog returns no result, so a failed log upload does not change the
                    // outcome of the pull.
                    await SendLog(name, password, lastSync, unbearbeiteteChecklistenSynchronisieren, cts.Token);
                }

                // set up CaptionsManager based on language settings
                var sytmpTable = localUser == null ? null : dbManager.GetSyAnmById(localUser.IDSyAnm);
                // The SyAnm row linked to the user sets the mask language and, when IDSpracheDaten
                // is positive, the content language; otherwise the content language follows the
                // mask language. Example: IDSprache 1 with IDSpracheDaten 0 gives 1 for both.
                if (sytmpTable != null)
                {
                    localUser.IDSK = sytmpTable.IDSprache;
                    sessionService.CurrentLocalUser.IDSK = sytmpTable.IDSprache;
                    sessionService.IDMaskLanguage = sytmpTable.IDSprache;
                    if (sytmpTable.IDSpracheDaten > 0)
                        sessionService.IDContentLanguage = sytmpTable.IDSpracheDaten;
                    else
                        sessionService.IDContentLanguage = sytmpTable.IDSprache;

                    dbManager.UpdateLocalUser(localUser);
                }
                // On a normal pull the option row ("PasswortZuruecksetzenErlauben", 3) is read
                // from the freshly imported data and its WertInt copied to AppSettings; a full
                // sync leaves that setting as it was.
                if (!fullSync)
                {
                    var optionenWebPos = dbManager.GetOptionenWebPos("PasswortZuruecksetzenErlauben", 3);
                    if (optionenWebPos != null)
                    {
                        AppSettings.PasswortZuruecksetzenErlauben = optionenWebPos.WertInt;
                    }
                }

                // LetzteSync moves to now only here, so after a failed pull the next one sends the
                // same starting date again.
                if (syncTable != null)
                {
                    syncTable.LetzteSync = DateTime.Now.ToUtc();
                    dbManager.UpdateEntry(syncTable);
                }

                // Captions are reloaded for the session's culture key, which the language update
                // above may have changed.
                await UIManager.Instance.LoadCaptions(Mvx.IoCProvider.Resolve<ISessionService>().GetCurrentCultureKey());
            }
            else
            {
                IExceptionHandler exceptionHandler = Mvx.IoCProvider.Resolve<IExceptionHandler>();

                exceptionHandler.LogInfo("Synchronisierung durch Benutzer: Synchronisierung fehlgeschlagen.", taskResult.ErrorMessage, name);

                using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
                {
                    await SendLog(name, password, lastSync, unbearbeiteteChecklistenSynchronisieren, cts.Token);
                }
            }

            return taskResult;
        }

        /// <summary>
        /// Sends the logs written since lastSync to the server in a syncArt 5 session. It exports
        /// them to XML and a zip, uploads the JSON in 500,000-character slices, closes the session
        /// and stores each log's server id from the returned id map. Unsuccessful results end the
        /// method without any report to the caller; exceptions are not caught here.
        /// </summary>
        public async Task SendLog(string name, string password, DateTime lastSync, bool unbearbeiteteChecklistenSynchronisieren, CancellationToken cancelToken)
        {
            // initialize client for the data exchange between client and server
            var syncClient = Mvx.IoCProvider.Resolve<ISyncClientService>();

            // initialize server-client data exchange
            var syncClientResult = await syncClient.OfflineDatenServiceInit(
                username: name,
                passwort: password,
                clientPcName: Mvx.IoCProvider.Resolve<ISessionService>().ClientName,
                syncArt: 5, // client to server uses right now single sync art,
                letzteSynchronisation: lastSync,
                prueflistennummerBereitsVorhandenMitDatum: "",
                idFilialStringBeiPrueflistenSyncZuClient: "",
                vergangenheitDerFilialenImportieren: false,
                letzteTortenixChecklistenSynchronisieren: false,
                riskManChecklistenSynchronisieren: false,
                unbearbeiteteChecklistenSynchronisieren: unbearbeiteteChecklistenSynchronisieren,
                cancelToken: cancelToken);

            if (syncClientResult.Success && syncClientResult.Result > 0)
            {
                // Which logs are sent depends on lastSync, which is Constants.DefaultDate on a
                // first or full sync.
                List<int> logsToSend = Mvx.IoCProvider.Resolve<IDatabaseService>().GetLogsByDate(lastSync).Select(r => r.ID).ToList();

                TaskResult<SimpleSynchronisation> GetSyncDataResult = await CreateSympleSynchroinastionData(logsToSend, false, false, cancelToken);

                if (!cancelToken.IsCancellationRequested)
                {
                    if (GetSyncDataResult.Success)
                    {
                        GetSyncDataResult.Result.Datenbankversion = 1.0m;
                        GetSyncDataResult.Result.Programmversion = "1.0.0.0";

                        //get serialized data
                        string serializedData = JsonConvert.SerializeObject(GetSyncDataResult.Result);

                        // Unlike the checklist upload, the answers to the slices are not checked
                        // here.
                        for (var i = 0; i < serializedData.Length; i = i + 500000)
                        {
                            string dataPart = "";
                            if (serializedData.Length > i + 500000)
                                dataPart = serializedData.Substring(i, 500000);
                            else
                                dataPart = serializedData.Substring(i, serializedData.Length - i);

                            await syncClient.WriteOfflineDatenServiceSendData(
                                username: name,
                                password: password,
                                clientName: Mvx.IoCProvider.Resolve<ISessionService>().ClientName,
                                data: dataPart,
                                idSyncServer: syncClientResult.Result,
                                cancelToken);
                        }

                        TaskResult<string> taskResultCloseSyncdata = await syncClient.WriteOfflineDatenServiceEnd(
                            username: name,
                            password: password,
                            clientName: Mvx.IoCProvider.Resolve<ISessionService>().ClientName,
                            idSyncServer: syncClientResult.Result,
                            cancelToken: cancelToken);

                        if (taskResultCloseSyncdata.Success && taskResultCloseSyncdata.Result != null)
                        {
                            AppSimpleSynchronisation appSimpleSynchronisation =
                                JsonConvert.DeserializeObject<AppSimpleSynchronisation>(
                                    taskResultCloseSyncdata.Result);

                            // initialize mail dictionary for writing received server mail ids into client database
                            if (!cancelToken.IsCancellationRequested)
                            {
                                // Every table key of the returned map is treated as a log id map:
                                // each client id is looked up as a log, which then gets its server
                                // id.
                                if (appSimpleSynchronisation.DatenApp != null && appSimpleSynchronisation.Fehlercode == 0)
                                {
                                    foreach (string table in appSimpleSynchronisation.DatenApp.Keys)
                                    {
                                        foreach (KeyValuePair<int, int> serverClientIdPair in
                                            appSimpleSynchronisation.DatenApp[table])
                                        {
                                            int idServer = serverClientIdPair.Value;
                                            int idClient = serverClientIdPair.Key;

                                            Log log = dbManager.GetLogByID(idClient);
                                            log.IdServer = idServer;
                                            dbManager.UpdateLog(log);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private Task<TaskResult<List<Table>>> LoadTablesFromXmlAsync(string xmlFolder, CancellationToken cancelToken, bool deleteFolder = true)
        {
            // Runs LoadTablesFromXml on the thread pool; the token only keeps it from starting if
            // already cancelled.
            return Task.Run(() => LoadTablesFromXml(xmlFolder, cancelToken, deleteFolder), cancelToken);
        }

        // loads a list of all tables previously converted into xml files from the database
        private async Task<TaskResult<List<Table>>> LoadTablesFromXml(string xmlFolder, CancellationToken cancelToken, bool deleteFolder = true)
        {
            // Reads the extracted folder into typed tables, one per XML file found, in the order
            // of Constants.TortenixTableOrderXML; missing files are only traced. When deleteFolder
            // is true the folder and its files are deleted afterwards. A cancellation between
            // files returns SYNC_CANCELED without deleting anything.
            TaskResult<List<Table>> result = new TaskResult<List<Table>>();
            List<Table> tables = new List<Table>(); // return value

            // TortenixTableOrderXML and TortenixTableOrder must stay index-aligned. The file name comes
            // from one and the row type from the other at the same index.
            for (int i = 0; i < Constants.TortenixTableOrderXML.Count; i++)
            {
                string tableName = Constants.TortenixTableOrderXML[i];
                
                if (File.Exists(xmlFolder + "/" + tableName + ".xml"))
                {
                    // break if progress was canceled
                    if (!cancelToken.IsCancellationRequested)
                    {
                        // The progress text is the file index over the total, e.g. "3/20" while
                        // the fourth name is handled, and it does not advance the step.
                        UpdateProgress($"{i}/{Constants.TortenixTableOrderXML.Count}", nextStep: false);
                        tables.Add(await ConvertXmlToTableAsync(Constants.TortenixTableOrder[i], xmlFolder, tableName));
                    }
                    else
                    {
                        result.SetError(ErrorCode.SYNC_CANCELED);
                        return result;
                    }
                }
                else
                {
                    Trace.Info("XML nicht gefunden " + tableName);
                }
            }

            // delete xml files after converting to tortenix table objects
            if (Directory.Exists(xmlFolder) & deleteFolder)
            {
                try
                {
                    foreach (var file in Directory.GetFiles(xmlFolder))
                    {
                        File.Delete(file);
                    }

                    Directory.Delete(xmlFolder);
                }
                catch(Exception ex)
                {
                    result.SetError(ErrorCode.SYNC_ERROR, ex);
                    return result;
                }
                
            }

            result.SetResult(tables, true);
            return result;
        }

        /// <summary>
        /// Fetches the zip named in SyncData from the server's /Daten/Sync/ folder, saves it as
        /// &lt;name&gt;_Ziel.zip in the sync directory, checks every entry path, extracts it into
        /// &lt;name&gt;_Ziel and deletes the zip. On success the result is the extract folder path.
        /// A download error other than a cancellation gets one retry, and a second failure gives
        /// SYNC_ERROR.
        /// </summary>
        private async Task<TaskResult<string>> DownloadZipFileAsyncAndroid(SyncData syncData, CancellationToken cancelToken)
        {
            // build download url
            TaskResult<string> result = new TaskResult<string>(); ;
            IFileService fileManager = Mvx.IoCProvider.Resolve<IFileService>();
            // Only the file name part of DateiNameZipDatei is used, so any folder in the server's
            // value is dropped. Example: "Interessenten.zip" gives ServerUrl +
            // "/Daten/Sync/Interessenten.zip".
            string downloadFilePath = AppSettings.ServerUrl +
                                      serverXmlDownloadFolderPath +
                                      Path.GetFileName(syncData.DateiNameZipDatei); // Interessenten.zip

            Uri zipUri = new Uri(downloadFilePath);

            // define path where downloaded zip is saved on device
            // client needs a separate zip path because using the server zip file will cause a file access exception
            string localZipFileName = Path.GetFileNameWithoutExtension(syncData.DateiNameZipDatei) + "_Ziel.zip"; // Interessenten_Ziel.zip
            // Example: "Interessenten.zip" is saved as "Interessenten_Ziel.zip" and extracted into
            // the folder "Interessenten_Ziel".
            string localZipFilePath = fileManager.SyncDirectoryPath + "/" + localZipFileName;

            // define local path where the download zip gets extracted to
            string localZipExtractFileName = Path.GetFileNameWithoutExtension(syncData.DateiNameZipDatei) + "_Ziel";
            string localZipExtractDirectory = Path.Combine(fileManager.SyncDirectoryPath, localZipExtractFileName);
            byte[] downloadData = null;

            // ensure both local directoryies are accesible, otherwise create them
            // if directory already exists delete it to remove all files possible remaining from the last run
            if (Directory.Exists(localZipExtractDirectory))
                Directory.Delete(localZipExtractDirectory, true);
            else
                Directory.CreateDirectory(localZipExtractDirectory);

            // A cancellation before the download returns SYNC_CANCELED with nothing fetched.
            if (!cancelToken.IsCancellationRequested)
            {
                try
                {
                    // download as byte[] and save Zip to device
                    using (WebClient webClient = new WebClient())
                    {
                        // WebClient is not given the cancellation token, so once started this
                        // download is not stopped by it.
                        downloadData = await webClient.DownloadDataTaskAsync(zipUri);
                        webClient.Dispose();
                    }

                }
                catch (OperationCanceledException ex)
                {
                    result.SetError(ErrorCode.SYNC_CANCELED, ex);
                    return result;
                }
                catch (Exception)// sync fehlschlagen auslösen
                {
                    // The retry runs only for exceptions other than OperationCanceledException,
                    // with a new WebClient.
                    try
                    {
                        // versuche es ein weiteres mal.
                        using (WebClient webClient = new WebClient())
                        {
                            downloadData = await webClient.DownloadDataTaskAsync(zipUri);
                            webClient.Dispose();
                        }
                    }
                    catch (Exception ex2)
                    {
                        result.SetError(ErrorCode.SYNC_ERROR, ex2);
                        return result;
                    }
                }

                // save download data to Zip file
                if (!cancelToken.IsCancellationRequested && downloadData != null)
                {
                    // WriteAsync receives the token, and any failed write, cancellation or not, is
                    // reported as SYNC_CANCELED.
                    using (FileStream fileStream = new FileStream(path: localZipFilePath, mode: FileMode.OpenOrCreate))
                    {
                        try
                        {
                            await fileStream.WriteAsync(buffer: downloadData, offset: 0, count: downloadData.Length, cancelToken);
                        }
                        catch (Exception ex)
                        {
                            fileStream.Close();
                            result.SetError(ErrorCode.SYNC_CANCELED, ex);
                            return result;
                        }

                        fileStream.Close();
                    }

                    // extract zip file
                    ZipArchive archive = null;
                    try
                    {
                        // open zip file and extract into folder
                        archive = new ZipArchive(localZipFilePath, ArchiveOpenMode.OpenOrCreate);
                        // Every entry is checked before anything is extracted, so a single entry
                        // whose path resolves outside the extract folder rejects the whole archive
                        // with SYNC_ERROR and nothing is unpacked.
                        foreach (ZipItem item in archive.Items)
                        {
                            if (!IsInsideDirectory(localZipExtractDirectory, item.Path))
                                throw new InvalidDataException($"Ungültiger Pfad im Zip-Archiv: {item.Path}");
                        }
                        archive.ExtractAll(localZipExtractDirectory);
                        archive.Close();
                    }
                    catch (Exception ex)
                    {
                        result.SetError(ErrorCode.SYNC_ERROR, ex);
                        return result;
                    }
                    finally
                    {
                        // The finally block runs on success and failure alike: the archive is
                        // closed and the downloaded zip deleted, leaving only the extract folder.
                        if (archive != null)
                            archive.Close();

                        // delete zip file after extraction
                        File.Delete(localZipFilePath);
                    }

                    // This runs only after a successful extraction and returns the folder path.
                    result.SetResult(localZipExtractDirectory, true);
                }
                else
                {
                    result.SetError(ErrorCode.SYNC_CANCELED);
                    if (File.Exists(localZipFilePath))
                    {
                        File.Delete(localZipFilePath);
                    }
                    return result;
                }
            }
            else
            {
                result.SetError(ErrorCode.SYNC_CANCELED);
            }

            return result;
        }

        /// <summary>
        /// Tells whether entryPath, read relative to baseDirectory, stays inside it once the full
        /// path is resolved. The base gets exactly one trailing separator, so a sibling like
        /// "/sync/X_Ziel2" does not count as being under "/sync/X_Ziel". Leading slashes of the
        /// entry are stripped so it cannot act as a rooted path. Example: with base "/sync/X_Ziel",
        /// "Pk.xml" and "/Pk.xml" pass, while "../a.xml" resolves to "/sync/a.xml" and fails. The
        /// comparison is ordinal, hence case-sensitive.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string entryPath)
        {
            string basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string targetPath = Path.GetFullPath(Path.Combine(basePath, (entryPath ?? string.Empty).TrimStart('/', '\\')));
            // The second test accepts an entry that resolves to the base folder itself, such as
            // ".".
            return targetPath.StartsWith(basePath, StringComparison.Ordinal)
                || string.Equals(targetPath + Path.DirectorySeparatorChar, basePath, StringComparison.Ordinal);
        }

        /// <summary>
        /// Builds a Table of rows for one XML file. tableName must name a class in
        /// Tortenix.Core.Database.Tables of the Tortenix.Core assembly; rows are created by
        /// reflection, and each child element of a row is copied into the public property of the
        /// same name, ignoring case. Elements with no matching property are skipped, and some
        /// tables get special handling of certain columns.
        /// </summary>
        private Task<Table> ConvertXmlToTableAsync(string tableName, string xmlFolderName, string xmlFileName)
        {
            return Task.Run(() =>
            {
                TaskResult<Table> result = new TaskResult<Table>();
                Table returnValue = null; // return value

                // retrieve table description
                TableDesciption description = new TableDesciption(tableName,
                    Type.GetType("Tortenix.Core.Database.Tables." + tableName + ",Tortenix.Core"));

                // retrieve list type
                IList list =
                    (IList) Activator.CreateInstance(typeof(List<>).MakeGenericType(new Type[] {description.Type}));

                // define null for better error handling
                PropertyInfo property;
                // Holds the row being filled; a new instance of the table type is created for
                // every root node, but only element nodes with child elements are added to the
                // list.
                object datarow = new object();

                string xmlPath = xmlFolderName + "/" + xmlFileName + ".xml";

                // Important!!! Otherwise a wrong DateTimeFormat occurs
                System.Globalization.CultureInfo activeCultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
                // The thread culture is set to en-US while the file is read and set back at the
                // end, because SetColumnProperty parses dates and numbers with the current
                // culture, so a value such as "1.5" depends on that culture's separators.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

                XDocument xdoc = XDocument.Load(xmlPath);
                // Reads the MainDataTable attribute from the first child of the first child of the
                // root element; its value selects the column rules below. If any step is missing
                // it is null, and every column uses the default rule.
                var MainDataTable = (xdoc.FirstNode as XElement)?.Elements()?.FirstOrDefault()?.Elements()?.FirstOrDefault()?.Attributes()?.ToList().FirstOrDefault(x => x.Name.LocalName == "MainDataTable")?.Value;

                if (xdoc.Root != null)
                    foreach (XNode node in xdoc.Root.Nodes())
                    {
                        datarow = Activator.CreateInstance(description.Type);
                        // Only element nodes with child elements count as rows; text-only elements
                        // and the inline "schema" element are passed over.
                        if (node is XElement element && element.HasElements /*is not just item-values*/ && element.Name.LocalName != "schema")
                        {
                            // copy entries from xml document in current instance of type
                            foreach (XElement subElement in element.Elements())
                            {
                                // search for column in current item value set matching sql server table column check constraint value range
                                property = description.Type.GetProperty(subElement.Name.LocalName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);
                                if (property != null)
                                {
                                    switch (MainDataTable)
                                    {
                                        // For SyLiz rows the Version column is set to the app's
                                        // DatabaseVersion instead of the server value; all other
                                        // columns are copied.
                                        case "SyLiz":
                                            //all columns need to be updated except for version column to ensure client and server always have the same
                                            if (property.Name.ToLower().Equals("version"))
                                                property.SetValue(datarow, AppSettings.DatabaseVersion);
                                            else
                                                SetColumnProperty(property, datarow, subElement);
                                            break;
                                        // For Pl and Pk rows the server's ID goes into the local
                                        // IdServer property and the incoming IdServer column is
                                        // ignored, so the row's own id is not set from the XML.
                                        case "Pl":
                                            if (property.Name.ToLower().Equals("id"))
                                            {
                                                property = description.Type.GetProperty("IdServer");
                                                SetColumnProperty(property, datarow, subElement);
                                            }
                                            else if (!property.Name.ToLower().Equals("idserver"))
                                                SetColumnProperty(property, datarow, subElement);
                                            break;
                                        case "Pk":
                                            switch (property.Name.ToLower())
                                            {
                                                // DatumImport is set to the current UTC time and
                                                // DatumExport cleared, whatever the server sent.
                                                case "datumimport":
                                                    property.SetValue(datarow, System.DateTime.Now.ToUtc());
                                                    break;
                                                case "datumexport":
                                                    property.SetValue(datarow, null);
                                                    break;
                                                case "id":
                                                    property = description.Type.GetProperty("IdServer");
                                                    SetColumnProperty(property, datarow, subElement);
                                                    break;
                                                case "idserver":
                                                    break;
                                                case "status":
                                                    // remove cost estimate status from app (-4).
                                                    // use new status in app (0).
                                                    // leave remaining status
                                                    short serverCheckListOldStatus = -4;
                                                    short appCheckListNewStatus = 0;
                                                    short checkListStatus = short.Parse(subElement.Value);
                                                    if (checkListStatus == serverCheckListOldStatus)
                                                    {
                                                        property.SetValue(datarow, appCheckListNewStatus);
                                                        checkListStatus = appCheckListNewStatus;
                                                    }

                                                    // remove new status in app (-20).
                                                    // any other status should be kept
                                                    serverCheckListOldStatus = 0;
                                                    appCheckListNewStatus = -20;
                                                    if (checkListStatus == serverCheckListOldStatus)
                                                        continue;

                                                    property.SetValue(datarow, appCheckListNewStatus);
                                                    break;
                                                default:
                                                    SetColumnProperty(property, datarow, subElement);
                                                    break;
                                            }
                                            break;
                                        default:
                                            SetColumnProperty(property, datarow, subElement);
                                            break;
                                    }
                                }
                            }

                            // add created instance to list
                            list.Add(datarow);
                        }
                    }

                // The Table wraps the list built for description.Type, also when no row was found.
                returnValue = new Table(list, description);
                Trace.Info("Tabelle erstellt: " + returnValue.Desciption.Name + " Einträge: " + returnValue.Entries.Count);
                // Restores the culture saved before parsing.
                System.Threading.Thread.CurrentThread.CurrentCulture = activeCultureInfo;

                return returnValue;
            });
        }

        /// <summary>
        /// Converts the element's text to the property's type and assigns it; empty text assigns
        /// null. Numeric, Guid and DateTime values that fail to parse become the type's default (0,
        /// Guid.Empty, DateTime.MinValue), and parsed DateTime values go through ToUtc(). byte[]
        /// values are Base64 text, and invalid Base64 throws. A property type not listed here
        /// receives the raw string.
        /// </summary>
        private static void SetColumnProperty(PropertyInfo columnProperty, object tableEntry, XElement subElement)
        {
            if (string.IsNullOrEmpty(subElement.Value))
            {
                columnProperty.SetValue(tableEntry, null);
                return;
            }

            if (columnProperty.PropertyType == typeof(DateTime))
            {
                columnProperty.SetValue(tableEntry, DateTime.TryParse(subElement.Value, out var dateTime) ? dateTime.ToUtc() : default(DateTime));
                return;
            }

            if (columnProperty.PropertyType == typeof(int) || columnProperty.PropertyType == typeof(int?))
            {
                columnProperty.SetValue(tableEntry, int.TryParse(subElement.Value, out int result) ? result : 0);
                return;
            }

            if (columnProperty.PropertyType == typeof(bool) || columnProperty.PropertyType == typeof(bool?))
            {
                // Booleans accept "true" or "false" in any case, or an integer where any non-zero
                // value is true. Example: "True" and "1" give true, "0" and "yes" give false.
                bool parsed = bool.TryParse(subElement.Value, out bool boolValue);
                if (!parsed)
                {
                    parsed = int.TryParse(subElement.Value, out int resultInteger);
                    if (parsed)
                    {
                        boolValue = System.Convert.ToBoolean(resultInteger);
                    }
                }

                columnProperty.SetValue(tableEntry, parsed & boolValue);
                return;
            }

            if (columnProperty.PropertyType == typeof(byte[]) || columnProperty.PropertyType == typeof(byte?[]))
            {
                columnProperty.SetValue(tableEntry, System.Convert.FromBase64String(subElement.Value));
                return;
            }

            if (columnProperty.PropertyType == typeof(decimal) || columnProperty.PropertyType == typeof(decimal?))
            {
                columnProperty.SetValue(tableEntry, decimal.TryParse(subElement.Value, out decimal result) ? result : default(decimal));
                return;
            }

            if (columnProperty.PropertyType == typeof(float) || columnProperty.PropertyType == typeof(float?))
            {
                columnProperty.SetValue(tableEntry, float.TryParse(subElement.Value, out float result) ? result : default(float));
                return;
            }

            if (columnProperty.PropertyType == typeof(short) || columnProperty.PropertyType == typeof(short?))
            {
                columnProperty.SetValue(tableEntry, short.TryParse(subElement.Value, out short result) ? result : default(short));
                return;
            }

            if (columnProperty.PropertyType == typeof(double) || columnProperty.PropertyType == typeof(double?))
            {
                columnProperty.SetValue(tableEntry, double.TryParse(subElement.Value, out double result) ? result : default(double));
                return;
            }

            if (columnProperty.PropertyType == typeof(Guid) || columnProperty.PropertyType == typeof(Guid?))
            {
                columnProperty.SetValue(tableEntry, Guid.TryParse(subElement.Value, out Guid result) ? result : default(Guid));
                return;
            }

            if (columnProperty.PropertyType == typeof(long) || columnProperty.PropertyType == typeof(long?))
            {
                columnProperty.SetValue(tableEntry, long.TryParse(subElement.Value, out long result) ? result : default(long));
                return;
            }

            columnProperty.SetValue(tableEntry, subElement.Value);
        }

        // loads a list IDs from a xml file and convert it to a list
        private List<TableIDs> LoadIDsFromXml(string xmlFolder, bool deleteFolder = true)
        {
            // Reads the id lists of iteration 0: for each name in Constants.TortenixTableOrder
            // that has an XML file, the ids and the table type are collected into a TableIDs.
            // Unlike LoadTablesFromXml, file names come from TortenixTableOrder. Afterwards the
            // folder is deleted, and a deletion error is recorded in the shared taskResult.
            List<TableIDs> result = new List<TableIDs>(); // return value

            for (int i = 0; i < Constants.TortenixTableOrder.Count; i++)
            {
                string tableName = Constants.TortenixTableOrder[i];
                if (File.Exists(xmlFolder + "/" + tableName + ".xml"))
                {
                    List<long> IDs = this.ConvertXmlToIDs(xmlFolder, tableName);

                    Type type = Type.GetType("Tortenix.Core.Database.Tables." + tableName + ",Tortenix.Core");

                    // retrieve table description
                    result.Add(
                        new TableIDs(
                            ids: IDs,
                            tableDesc: new TableDesciption(
                                name: tableName,
                                type: type)
                        )
                    );
                }
            }

            // delete xml files after converting to tortenix table objects
            if (Directory.Exists(xmlFolder) & deleteFolder)
            {
                try
                {
                    foreach (var file in Directory.GetFiles(xmlFolder))
                    {
                        File.Delete(file);
                    }

                    Directory.Delete(xmlFolder);
                }
                catch(Exception ex)
                {
                    this.taskResult.SetError(ErrorCode.OTHER_ERROR, ex, "Fehler beim Löschen von Verzeichnis: " + xmlFolder + "\n");
                }
                
            }
            // Runs on every call, not only after a deletion error, so whatever taskResult held
            // from earlier in the pull is reported and reset here.
            this.TaskResultHandling();

            return result;
        }

        /// <summary>
        /// For each row element that has an ID child, the element's text is parsed as a long; text
        /// that is not a number throws FormatException, which is not caught here.
        /// </summary>
        private List<long> ConvertXmlToIDs(string folderName, string tableName)
        {
            List<long> IDs = null;

            XDocument xdoc = XDocument.Load(folderName + "/" + tableName + ".xml");

            // get ids from xml file
            IDs = new List<long>();

            if (xdoc.Root != null)
                foreach (XNode node in xdoc.Root.Nodes())
                {
                    if (node is XElement element && element.HasElements)
                        if (element.Elements().FirstOrDefault(x => x.Name == "ID") != null)
                            IDs.Add(long.Parse(element.Value));

                }

            return IDs;
        }

        /// <summary>
        /// Passes the shared taskResult and the dialog options to the exception handler, then
        /// replaces the field with a fresh result, so the error is reported once and later steps
        /// start without it.
        /// </summary>
        private void TaskResultHandling(bool printException = false, bool showMessgeBox = true, bool confirm = false, Action okClicked = null, Action cancelClicked = null, bool rethrowException = false)
        {
            IExceptionHandler exceptionHandler = Mvx.IoCProvider.Resolve<IExceptionHandler>();

            exceptionHandler.TaskResultHandling(taskResult, printException, showMessgeBox, confirm, okClicked, cancelClicked, rethrowException);

            // set up default error code
            this.taskResult = new TaskResult<bool>();
        }

        /// <summary>
        /// Sends progress update to availables subscribers.
        /// </summary>
        private void UpdateProgress(string message = "", bool nextStep = true, string state = "")
        {
            // Updates the shared progress message with the text, step flag and state, then
            // publishes that same instance through the MvvmCross messenger to its subscribers.
            progressChangedMessage.IncreaseProgress(message, nextStep, state);
            messenger.Publish(progressChangedMessage);
        }

        /// <summary>
        /// Handles the two-factor code like ValidateUserDataAsync handles logins: LoginOk false on
        /// a successful call becomes INVALID_USER, and any exception becomes INVALID_SERVER_URL
        /// with a null result.
        /// </summary>
        public async Task<TaskResult<GetCheckBenutzerResponse>> Check2FACode(string website, string username, string password, string fACode)
        {
            TaskResult<GetCheckBenutzerResponse> taskResult = new TaskResult<GetCheckBenutzerResponse>();
            try
            {
                using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
                {
                    taskResult = await Mvx.IoCProvider.Resolve<ISyncClientService>().Check2FACode(website, username, password, fACode, cts.Token);
                    if (taskResult.Success && !taskResult.Result.LoginOk)
                        taskResult.SetError(ErrorCode.INVALID_USER);
                }
            }
            catch (Exception e)
            {
                taskResult.SetError(ErrorCode.INVALID_SERVER_URL, e);
                taskResult.SetResult(null, false);
            }
            return taskResult;
        }

        #endregion
    }
}
