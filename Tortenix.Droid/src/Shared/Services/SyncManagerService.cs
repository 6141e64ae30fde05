/*
 * Keeps the device database in step with a server through the sync-client service: it downloads
 * master and history data in numbered phases, uploads selected Pk records and logs, fetches report
 * PDFs and forwards login, two-factor, password, e-mail and version calls. A download runs from
 * GetMasterDataFromServerAsync or GetHistoryFromServerAsync into SyncServerToClient, which opens
 * each phase, pages the server's JSON answer, fetches and unzips the named archive, parses each
 * XML table by reflection and inserts the rows. Uploads are packed by
 * CreateSympleSynchroinastionData and sent in pieces. Runs share a TaskResult<bool> field and one
 * reused progress message, which the entry points set up before starting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.OS;
using Android.Runtime;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Tortenix.Core;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Captions;
using Tortenix.Core.Database;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Network.Models;
using Tortenix.Core.Network.Synchronization.ServerModels;
using Tortenix.Core.Services;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.UI;
using Tortenix.Core.Utils;
using Tortenix.Shared.Services.Models;
using Rebex.IO.Compression;
using Tortenix.Core.Utils.Settings;
using Log = Tortenix.Core.Database.Tables.Log;

namespace Tortenix.Shared.Services
{
    /// <summary>
    /// Dependencies come from the MvvmCross IoC container. The database service and the messenger
    /// are resolved once in the constructor and kept. The file, session and sync-client services
    /// are resolved again at each use, so a replaced registration is picked up by later calls.
    /// </summary>
    public sealed class SyncManagerService : Tortenix.Core.Services.Interfaces.ISyncManagerService
    {
        /// <summary>
        /// This value is passed to TimeSpan.FromSeconds everywhere, so each request may take up to
        /// 3000 seconds, which is 50 minutes.
        /// </summary>
        private static readonly int timeoutDuration = 3000;

        /// <summary>
        /// Inserted between AppSettings.ServerUrl and the zip's file name when
        /// DownloadZipFileAsyncAndroid builds its URL. The slashes on both ends mean neither
        /// neighbour has to supply a separator.
        /// </summary>
        private static readonly string serverXmlDownloadFolderPath = "/Daten/Sync/";
        private static int numMasterDataSyncSteps = (Tortenix.Core.Utils.Constants.IsContainerApp && Tortenix.Core.Utils.Settings.AppSettings.ServerVersion <= new Version("5.0.1.55")) ? 10 : 11;
        /// <summary>
        /// Total step count for a history run, under the same server-version condition as the
        /// master-data count. GetHistoryFromServerAsync recomputes it on each call.
        /// </summary>
        private static int numHistoryDataSyncSteps = (Tortenix.Core.Utils.Constants.IsContainerApp && Tortenix.Core.Utils.Settings.AppSettings.ServerVersion <= new Version("5.0.1.55")) ? 15 : 16;
        /// <summary>
        /// Progress maximum for history runs. It equals the value a master-data run uses when
        /// unprocessed checklists are included.
        /// </summary>
        private static readonly int historyDataSyncProgressMax = 95;

        /// <summary>
        /// Database access for the sync, upload and log paths. It is resolved once, so every method
        /// of this instance works through the same service object.
        /// </summary>
        private readonly IDatabaseService dbManager;
        /// <summary>
        /// Messenger on which UpdateProgress publishes each progress message.
        /// </summary>
        private readonly IMvxMessenger messenger;

        /// <summary>
        /// GetMasterDataFromServerAsync and GetHistoryFromServerAsync replace this before each run,
        /// and UpdateProgress then changes it in place. It therefore has to be assigned before the
        /// first progress update of a run.
        /// </summary>
        private SyncProgressChanged progressChangedMessage;
        /// <summary>
        /// Progress maximum for master-data runs: 79 for a plain run and 95 when unprocessed
        /// checklists are synced. Because it is static, its value is shared by every instance of
        /// the service.
        /// </summary>
        private static int masterDataSyncProgressMax = 79;

        /// <summary>
        /// The sync directory must exist before any download writes the zip into it.
        /// </summary>
        public SyncManagerService()
        {
            // The file service is needed here only for the sync directory path; other methods
            // resolve it again when they need it.
            var fileService = Mvx.IoCProvider.Resolve<IFileService>();
            this.messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();

            this.dbManager = Mvx.IoCProvider.Resolve<IDatabaseService>();

            // Directory.CreateDirectory would also succeed on an existing folder; the check only
            // skips that call.
            if (!Directory.Exists(fileService.SyncDirectoryPath))
            {
                Directory.CreateDirectory(fileService.SyncDirectoryPath);
            }
        }

        #region Properties

        /// <summary>
        /// Both download entry points write this. A master-data run stores DateTime.Now, and a
        /// history run stores it converted with Extensions.ToUtc, so the kind of value held depends
        /// on which run finished last.
        /// </summary>
        public DateTime LastSync { get; private set; }

        #endregion

        /// <summary>
        /// Asks the server for report data on the given ids and builds the PDF URL from the current
        /// user's server URL and the first output file name. It then clears the report directory
        /// and downloads the PDF into it, with one retry under a timestamped name. On success the
        /// result carries the local path and the web URL; every failure is set on the result
        /// instead of being thrown.
        /// </summary>
        public async Task<TaskResult<ReportUrlData>> GetReportAsync(string username,
            string password, List<int> idServerPks, CancellationToken cancelToken)
        {
            var result = new TaskResult<ReportUrlData>();
            var reportData = new ReportUrlData();

            // Starts empty and is passed to the server unchanged when the id list is empty.
            var sIdPks = "";
            try
            {
                // Aggregate starting from "" yields a leading comma. For example, [5, 7] gives
                // ",5,7", which becomes "5,7" after the strip; an empty list stays "".
                sIdPks = idServerPks.Aggregate(sIdPks, (current, idServer) => current + (",") + idServer.ToString());
                if (sIdPks.StartsWith(","))
                {
                    sIdPks = sIdPks.Remove(0, 1);
                }

                // This request runs under the caller's cancel token only. Unlike the account calls
                // further down, no timeout source is created for it.
                var syncClient = Mvx.IoCProvider.Resolve<ISyncClientService>();
                var syncClientResult =
                    await syncClient.GetReportAsync(username, password, sIdPks, cancelToken);

                // When reportResult is null, every step below is skipped, and the method returns a
                // result on which it has set neither a value nor an error.
                var reportResult = JsonConvert.DeserializeObject<ReportResultData>(syncClientResult.Result);

                var fileService = Mvx.IoCProvider.Resolve<IFileService>();


                // From API 23 on, a public "Report" folder under Downloads is created; the
                // download itself goes to the app's report directory.
                if ((int)Build.VERSION.SdkInt >= 23)
                {
                var pathDownload = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, "Report");

                     if (!Directory.Exists(pathDownload))
                     {
                         Directory.CreateDirectory(pathDownload);
                     }
                }
                


                if (reportResult != null)
                {
                    var userFriendlyFileNames = new List<string>();

                    if (reportResult.TemplateFileName != null && reportResult.TemplateFileName.Count > 0)
                    {
                        userFriendlyFileNames.Add(reportResult.TemplateFileName?[0]);
                    }

                    string sPdfFileName = "";

                    if (Constants.IsContainerApp && AppSettings.ServerVersion < new Version("5.0.1.19"))
                    {

                        sPdfFileName = "Report.pdf";
                    }

                    // Any error message other than the empty string ends the call with
                    // ChecklistNotLoaded.
                    if (reportResult.ErrorMessage != string.Empty && reportResult.ErrorMessage != "")
                {
                    result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ChecklistNotLoaded, reportResult.ErrorMessage);
                    return result;

                }
                    // The first output file name is appended to the user's server URL, with
                    // backslashes turned into slashes. For example, "Berichte\a.pdf" becomes
                    // ".../Berichte/a.pdf".
                    var reportUrl = Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.ServerUrl +
                                    reportResult.OutputFileName[0].Replace("\\", "/");

                    // The local file name is the URL's last path segment, for example "a.pdf" for
                    // ".../Berichte/a.pdf". That name is then used inside the report directory.
                    sPdfFileName = reportUrl.Split('/').Last();

              

                    var reportFile = Path.Combine(fileService.ReportDirectory, sPdfFileName);

                    // The report folder is emptied first, so it only ever holds the report being
                    // fetched.
                    var files = Directory.GetFiles(fileService.ReportDirectory);

                    // Every file in the directory is deleted, so a previously downloaded report is
                    // gone even if this download later fails.
                    if (files.Length > 0)
                    {
                        foreach (var filePath in files)
                        {
                            File.Delete(filePath);
                        }
                    }

                    // pdfUri stays null when the constructor throws. The error text then adds
                    // nothing after its prefix, the download block is skipped, and the
                    // NoConnection error is returned.
                    Uri pdfUri = null;

                    try
                    {
                        pdfUri = new Uri(reportUrl);
                    }
                    catch (Exception e)
                    {
                        result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.NoConnection, e, "Url nicht valide " + pdfUri?.ToString());
                    }

                    if (pdfUri != null)
                    {
                        try
                        {
                            // WebClient.DownloadFileTaskAsync takes no cancel token, so a
                            // cancellation cannot stop a running download; it only shows up in the
                            // delay that follows.
                            using (var fileReader = new WebClient())
                            {
                                await fileReader.DownloadFileTaskAsync(pdfUri, reportFile);
                                // The short delay uses the cancel token, so a cancellation throws
                                // here and goes to the retry path.
                                await Task.Delay(TimeSpan.FromMilliseconds(200), cancelToken);

                            }

                           

                        }
                        catch (Exception ex)
                        {
                            // The first failure is only logged, not set on the result. The outcome
                            // is decided by the retry and the file check below.
                            Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("SynManagerServide.GetReportAsync while(b)", "SynManagerServide.GetReportAsync DownloadFileTaskAsync" + ex.Message);

                            // An exception from this second attempt is not caught here and ends up
                            // in the outer catch as DownloadPdfError.
                            using (var fileReader = new WebClient())
                            {
                                // On a failed first download, the name is upper-cased and ".PDF"
                                // is replaced by a yyyyMMddHHmmss timestamp before ".PDF" is
                                // re-added. "report.pdf" becomes "REPORT<timestamp>.PDF", and the
                                // retry writes to that new file.
                                sPdfFileName = sPdfFileName.ToUpper().Replace(".PDF", DateTime.Now.ToString("yyyyMMddHHmmss"));
                                sPdfFileName += ".PDF";
                                reportFile = Path.Combine(fileService.ReportDirectory, sPdfFileName);

                                await fileReader.DownloadFileTaskAsync(pdfUri, reportFile );
                                await Task.Delay(TimeSpan.FromMilliseconds(200), cancelToken);
                            }

                           
                        }

                        // Success is judged only by the file existing on disk.
                        if (File.Exists(reportFile))
                        {
                            // PDFWebUrl keeps the original URL, even when the retry saved the file
                            // under a changed local name.
                            reportData.PDFLocalPath = reportFile;
                            reportData.PDFWebUrl = reportUrl;
                            result.SetResult(reportData);
                            return result;
                        }
                        else
                        {
                            // Reached when neither download threw but no file exists at
                            // reportFile.
                            result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ChecklistNotLoaded,
                                "Prüfbericht konnte nicht von Server geladen werden");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers everything not handled above: a failed retry, a cancellation during
                // either delay, and errors while creating or clearing folders.
                result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.DownloadPdfError, ex);
            }

            return result;
        }

        /// <summary>
        /// Sends an empty first argument and a token from a new source that is never cancelled, so
        /// this method sets no timeout on the request. The client's result is returned unchanged.
        /// </summary>
        public async Task<TaskResult<GetPasswortResetResponse>> ResetPassword(string username)
        {
          var   taskResult = await Mvx.IoCProvider.Resolve<ISyncClientService>().ResetPassword("", username, 
              new CancellationTokenSource().Token 
              );

          return taskResult;
        }

        /// <summary>
        /// Follows the same pattern as the other account calls: an empty first argument and a
        /// 3000-second timeout source that is disposed when the await completes. The client's
        /// result is returned as is, and exceptions are not caught here.
        /// </summary>
        public async Task<TaskResult<int>> SetNewPassword(string username, string passwortOld,
            string passwortdNew)
        {
            var taskResult = new TaskResult<int>();

            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
            {
                taskResult = await Mvx.IoCProvider.Resolve<ISyncClientService>().SetNewPassword("", username, passwortOld, passwortdNew, cts.Token);
            }

            return taskResult;
        }

        /// <summary>
        /// Passes the request straight to the sync client under the standard timeout; any exception
        /// propagates to the caller.
        /// </summary>
        public async Task<TaskResult<string>> SendEMail(SendEMailRequest request)
        {

            var taskResult = new TaskResult<string>();

            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
            {
                taskResult = await Mvx.IoCProvider.Resolve<ISyncClientService>().SendEMail(request, cts.Token);
            }

            return taskResult;
        }

        /// <summary>
        /// An empty serverURL is forwarded as is, and the client decides how to treat it.
        /// </summary>
        public async Task<TaskResult<Version>> CheckServerVersion(string serverURL = "")
        {
            var taskResult = new TaskResult<Version>();

            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
            {
                taskResult = await Mvx.IoCProvider.Resolve<ISyncClientService>().CheckServerVersion(cts.Token, serverURL);
            }

            return taskResult;
        }

        /// <summary>
        /// Tells whether the server recommends a sync newer than the one the local Sync row
        /// records. It writes and returns the shared taskResult field instead of a new result, so
        /// the returned object is the same instance that a sync run works on.
        /// </summary>
        public async Task<TaskResult<bool>> CheckAvailableServerDataAsync(string username,
            string password)
        {
            try
            {
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
                {
                    // The request is made before the local user is looked at, so it is sent even
                    // when the outcome will not depend on it.
                    var datumServerEmpfehlungTaskResult = await Mvx.IoCProvider.Resolve<ISyncClientService>().GetDatumSyncEmpfehlung(username, password, cts.Token);

                    // nur prüfen, wenn eine Synchronisation existiert
                    var user = Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser;
                    Sync sync = null;

                    // The lifted comparison gives false for a null user as well as for a
                    // non-positive IdSync, so both cases skip the check.
                    if (user?.IdSync > 0)
                    {
                        sync = this.dbManager.GetSyncById(user.IdSync);

                        // Data counts as available when there is no local Sync row or the server's
                        // recommended date is later than the last local sync. A user without
                        // IdSync gets whatever the shared result already holds.
                        if (sync == null || System.DateTime.Compare(datumServerEmpfehlungTaskResult.Result, sync.LetzteSync) > 0)
                        {
                            this.taskResult.SetResult(true);
                            return this.taskResult;
                        }

                        this.taskResult.SetResult(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including the timeout cancelling the request, ends as
                // ConnectionError with the value false.
                this.taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ConnectionError, ex);
                this.taskResult.SetResult(false, false, null);
            }

            return this.taskResult;
        }

        /// <summary>
        /// Checks the credentials against the given server URL. The client's result replaces the
        /// local one, so its Success and error come through unchanged, and a LoginOk of false is
        /// turned into an error below.
        /// </summary>
        public async Task<TaskResult<GetCheckBenutzerResponse>> ValidateUserDataAsync(string serverUrl,
            string username, string password)
        {
            var taskResult = new TaskResult<GetCheckBenutzerResponse>();

            try
            {
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
                {
                    taskResult = await Mvx.IoCProvider.Resolve<ISyncClientService>().ValidateUserData(
                        serverUrl, username, password, cts.Token);

                    // A successful call can still carry LoginOk false, which is turned into
                    // UserLoginFailed.
                    if (taskResult.Success && !taskResult.Result.LoginOk)
                    {
                        taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.UserLoginFailed);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception, for example the timeout, replaces any earlier state with
                // NoConnection and a null result.
                taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.NoConnection, ex);
                taskResult.SetResult(null, false, null);
            }

            return taskResult;
        }


        /// <summary>
        /// Entry point for a master-data download. It sets the static step count, progress maximum
        /// and phase count for the chosen mode, and builds the checklist date list when unprocessed
        /// checklists are included. It then creates a progress message with those totals, runs
        /// SyncServerToClientAsync, and stores the run's success in AppSettings.LastSyncCompleted.
        /// </summary>
        public async Task<TaskResult<bool>> GetMasterDataFromServerAsync(string username, string password,
            bool unbearbeiteteChecklistenSynchronisieren, bool fullsync = false, CancellationToken cancelToken = new CancellationToken())
        {
            // Initial value only; both branches below overwrite it with the phase count.
            var idStores = -1;
            var zuletztGespeicherteSynchronisation = "";

            // Syncing unprocessed checklists runs four phases (up to and including CreateFi) with
            // a progress range up to 95. A plain master-data sync stops after three phases at 79.
            // idStores is passed on as the iteration count.
            if (unbearbeiteteChecklistenSynchronisieren)
            {
                // With unprocessed checklists the step count is five higher than for a plain run.
                // That is 16 instead of 11, or 15 instead of 10 on container apps against servers
                // at or below 5.0.1.55.
                numMasterDataSyncSteps = (Tortenix.Core.Utils.Constants.IsContainerApp && Tortenix.Core.Utils.Settings.AppSettings.ServerVersion <= new Version("5.0.1.55")) ? 15 : 16;
                masterDataSyncProgressMax = 95;
                idStores = 4;

                var fi = this.dbManager.GetAllFi();

                var idFilialen = new List<int>();

                var idFilialenString = "";
                foreach (var filiale in fi)
                {
                    idFilialen.Add(filiale.ID);
                    // Each Fi row adds its ID followed by a comma. For IDs 3 and 8 the string is
                    // "3,8,", which becomes "3,8" once the last comma is cut.
                    idFilialenString += "" + filiale.ID + ",";
                }

                // The trailing comma is removed and the checklist dates are read only when at least
                // one store exists; with none, no checklist dates are sent.
                if (idFilialenString.Length > 0)
                {
                    idFilialenString = idFilialenString.Remove(idFilialenString.Length - 1, 1);

                    zuletztGespeicherteSynchronisation =
                        this.GetChecklistNumberWithDateByStoreIds(idFilialenString);
                }
            }
            else
            {
                numMasterDataSyncSteps = (Tortenix.Core.Utils.Constants.IsContainerApp && Tortenix.Core.Utils.Settings.AppSettings.ServerVersion <= new Version("5.0.1.55")) ? 10 : 11;
                masterDataSyncProgressMax = 79;
                idStores = 3;
            }
            
            // Created after the statics above are set, so the message picks up this mode's maximum
            // and step count.
            this.progressChangedMessage =
                         new SyncProgressChanged(this, masterDataSyncProgressMax, numMasterDataSyncSteps);

            try
            {
                Tortenix.Core.Utils.Settings.AppSettings.LastSyncCompleted = false;
                // LastSyncCompleted is cleared first, so a sync that is interrupted or throws
                // still reads as incomplete.
                this.taskResult = await this.SyncServerToClientAsync(username, password, idStores, "", zuletztGespeicherteSynchronisation, unbearbeiteteChecklistenSynchronisieren, false, fullsync, cancelToken);
                // Set whenever the run returns a result, whether it succeeded or not; only an
                // exception skips it.
                LastSync = DateTime.Now;
                Tortenix.Core.Utils.Settings.AppSettings.LastSyncCompleted = this.taskResult.Success;

                // aktuelles Kundenobjekt fuer Stoerungsmeldung aktualisieren
                Mvx.IoCProvider.Resolve<IAppService>().SetKunde();
            }
            catch (Exception ex)
            {
                // A run whose token was cancelled before its Task.Run started also lands here,
                // because the awaited task then throws.
                this.taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ConnectionError, ex);
                Tortenix.Core.Utils.Settings.AppSettings.LastSyncCompleted = false;
            }

            return this.taskResult;
        }

        /// <summary>
        /// Downloads the history of the given stores. It sends the change dates of those stores'
        /// local Pk rows and runs all phases up to CreateFi, with history import on and the
        /// unprocessed-checklist flag off. The outcome is stored in
        /// AppSettings.LastHistorySyncCompleted.
        /// </summary>
        public async Task<TaskResult<bool>> GetHistoryFromServerAsync(string username,
            string password, List<int> storeIds, string storeIdsString, CancellationToken cancelToken)
        {

            this.progressChangedMessage =
                new SyncProgressChanged(this, historyDataSyncProgressMax, numHistoryDataSyncSteps);

            try
            {
                // storeIdsString is used twice: here to pick the local Pk rows whose dates are
                // sent, and again as the store list passed to the CreateFi phase.
                var zuletztGespeicherteSynchronisation =
                    this.GetChecklistNumberWithDateByStoreIds(storeIdsString);



                // This is cleared before the run and set to the outcome afterwards, so a crash in
                // between leaves it false.
                Tortenix.Core.Utils.Settings.AppSettings.LastHistorySyncCompleted = false;
                // The master-data count is set back to the plain value, so a raised count left by
                // an earlier unprocessed-checklist sync does not carry over.
                numMasterDataSyncSteps = (Tortenix.Core.Utils.Constants.IsContainerApp && Tortenix.Core.Utils.Settings.AppSettings.ServerVersion <= new Version("5.0.1.55")) ? 10 : 11;
                numHistoryDataSyncSteps = (Tortenix.Core.Utils.Constants.IsContainerApp && Tortenix.Core.Utils.Settings.AppSettings.ServerVersion <= new Version("5.0.1.55")) ? 15 : 16;
            

                var phase = 4;
                // Phase count 4 runs all phases up to CreateFi, with import of the stores' history
                // switched on.
                this.taskResult = await this.SyncServerToClientAsync(username, password, phase, storeIdsString, zuletztGespeicherteSynchronisation, false, true, false, cancelToken);

                LastSync = Extensions.ToUtc(DateTime.Now);


                Tortenix.Core.Utils.Settings.AppSettings.LastHistorySyncCompleted = this.taskResult.Success;
            }
            catch (Exception ex)
            {
                // As in the master-data entry point, an exception keeps the completed flag false
                // and sets a connection error on the shared result.
                this.taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ConnectionError, ex);
                Tortenix.Core.Utils.Settings.AppSettings.LastHistorySyncCompleted = false;
            }

            return this.taskResult;
        }

        /// <summary>
        /// Uses a token from a new source that is never cancelled, so no timeout is set here. The
        /// client's result is returned unchanged.
        /// </summary>
        public async Task<TaskResult<string>> GetProgrammVersionAsync(string username, string password)
        {
            var result = await Mvx.IoCProvider.Resolve<ISyncClientService>()
                .GetProgrammVersionAsync(username, password, new CancellationTokenSource().Token);
            return result;
        }

        /// <summary>
        /// cancelToken is not passed to Task.Run, so the upload task starts even if the token is
        /// already cancelled. SyncChecklistsToServer checks the token itself at its own points.
        /// </summary>
        public Task<TaskResult<Dictionary<int, int>>> SyncChecklistsToServerAsync(List<int> idPks, string name, string password, string deviceName,
            CancellationToken cancelToken)
        {
            // The upload runs on the thread pool, so database and file work stays off the caller's
            // thread.
            return Task.Run(() => this.SyncChecklistsToServer(idPks, name, password, deviceName, cancelToken));
        }

        /// <summary>
        /// Uploads the given Pk ids. It opens an upload session in mode 3, builds the zipped-XML
        /// payload, sends it in pieces and ends the session. The end reply's DatenApp maps table
        /// names to client-id/server-id pairs, and those server ids are written back onto local
        /// rows. The returned dictionary is the map under "PK"; server status codes and failed
        /// steps become errors on the result.
        /// </summary>
        public async Task<TaskResult<Dictionary<int, int>>> SyncChecklistsToServer(List<int> idPks, string name,
            string password, string deviceName, CancellationToken cancelToken)
        {
            Trace.Info("Synchronisiere: " + idPks.Count.ToString() + " Checklisten");
            var syncClient = Mvx.IoCProvider.Resolve<ISyncClientService>();
            var syncClientResult = new TaskResult<SyncInitDatenResponse>();
            var result = new TaskResult<Dictionary<int, int>>();

            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
            {
                // Only this session-opening call runs under the timeout token; the send and end
                // calls below use the caller's token.
                syncClientResult = await syncClient.OfflineDatenServiceInitNeu(name, password, deviceName, 3, cts.Token);
            }

            var idServer = syncClientResult.Result.SyncServerID;

            // An upload starts only with a positive server sync id. Negative ids are status codes
            // mapped in the else branch.
            if (syncClientResult.Success && idServer > 0)
            {
                // The first true selects the checklist tables instead of logs, and the second is
                // passed on as newSenden to WriteTablesToXmlAsync.
                var converter = await this.CreateSympleSynchroinastionData(idPks, true, true, cancelToken);

                if (!cancelToken.IsCancellationRequested)
                {
                    if (converter.Success)
                    {
                        // This is decimal(lo 10, scale 1), which equals 1.0. The database version
                        // sent with the upload is therefore 1.0.
                        converter.Result.Datenbankversion = new decimal(10, 0, 0, false, 1);
                        // Both version fields are fixed values here and in SendLog, whatever build
                        // is running.
                        converter.Result.Programmversion = "1.0.0.0";

                        string serializedData = JsonConvert.SerializeObject(converter.Result);
                        // The serialized JSON is sent in 500000-character pieces. For example,
                        // 1200000 characters go out as 500000, 500000 and 200000, and the server
                        // joins them before the end call.
                        for (int i = 0; i < serializedData.Length; i += 500000)
                        {
                            string dataToSend = "";
                            if (serializedData.Length > (i + 500000))
                            {
                                dataToSend = serializedData.Substring(i, 500000);
                            }
                            else
                            {
                                dataToSend = serializedData.Substring(i, serializedData.Length - i);
                            }
                                

                            // Pieces are sent in order, each awaited before the next and all under
                            // the same server sync id, so the server receives them one after
                            // another.
                            var asyncClientResultStringSend = await syncClient.WriteOfflineDatenServiceSendData(name,
                                password, deviceName,
                                dataToSend, syncClientResult.Result.SyncServerID, cancelToken);
                            TaskResult<string> asyncClientResultString = asyncClientResultStringSend;

                            // A null reply is not treated as an error, and the loop moves on to
                            // the next piece.
                            if (asyncClientResultString.Result != null)
                            {
                                var simpleSynchronisation =
                                JsonConvert.DeserializeObject<SimpleSynchronisation>(asyncClientResultString.Result);
                                // Any nonzero Fehlercode in a chunk reply stops the upload
                                // immediately, and the end call is never made.
                                if (simpleSynchronisation.Fehlercode != 0)
                                {
                                    result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ConnectionError, "SimpleSynchronisation Fehlercode != Ok");
                                    return result;
                                }
                            }
                           
                        }
                        

                        // Ends the session under the same server sync id; only this reply carries
                        // the id mapping.
                        var asyncClientResultStringEnd = await syncClient.WriteOfflineDatenServiceEndNew(name, password,
                            deviceName, idServer, cancelToken);
                        if (asyncClientResultStringEnd.Success && asyncClientResultStringEnd.Result != null)
                        {
                            var finalizeResultInfo =
                                JsonConvert.DeserializeObject<AppSimpleSynchronisation>(asyncClientResultStringEnd
                                    .Result);

                            // Stays null when DatenApp has no "PK" key, so the result can be
                            // successful and still hold a null dictionary.
                            Dictionary<int, int> resultChecklistIds = null;

                            if (!cancelToken.IsCancellationRequested)
                            {
                                if (finalizeResultInfo.DatenApp != null && finalizeResultInfo.Fehlercode == 0)
                                {
                                    if (finalizeResultInfo.DatenApp.ContainsKey("PK"))
                                    {
                                        Trace.Info(finalizeResultInfo.DatenApp["PK"].Count + " Checklisten IDs von Server erhalten ");
                                        resultChecklistIds = finalizeResultInfo.DatenApp["PK"];
                                    }

                                    // The PK entry is part of this loop too, so its ids are
                                    // written back like every other table's.
                                    foreach (var key in finalizeResultInfo.DatenApp.Keys)
                                    {
                                        // The key is pasted into SQL as a table name, so only
                                        // identifier-shaped keys are used; anything else is
                                        // skipped without an error.
                                        if (!Regex.IsMatch(key, "^[A-Za-z_][A-Za-z0-9_]*$"))
                                        {
                                            continue;
                                        }

                                        var appData = finalizeResultInfo.DatenApp[key];

                                        foreach (var pair in appData)
                                        {
                                            var idServerFinalize = pair.Value;
                                            // In each pair the key is the local row id and the
                                            // value is the server's id.
                                            var IdClient = pair.Key;

                                            // The query has the form "Update Pk Set IdServer=812
                                            // Where id=5". It writes the server's id back onto the
                                            // local row that the dictionary key names.
                                            var sqlQuery = "Update " + key + " Set IdServer=" + idServerFinalize +
                                                  " Where id=" + IdClient;

                                            this.dbManager.ExecuteTortenixDBQueryByMapping(key, sqlQuery);

                                            // For checklists, the export time is also stamped,
                                            // which marks them as sent. Audit-track keys
                                            // additionally update the event ids on Pk or Pl.
                                            if (key.ToUpper() == "PK")
                                            {
                                                // The export time is stamped in UTC at the moment
                                                // each id is written back.
                                                this.dbManager.UpdatePkExportDateTime(
                                                    Extensions.ToUtc(DateTime.Now), IdClient);
                                            }
                                            else if (key.Equals("PkAuditTrackIdEvent"))
                                            {
                                                this.dbManager.UpdatePkIdEvent(idServerFinalize, IdClient);
                                            }
                                            else if (key.Equals("PlAuditTrackIdEvent"))
                                            {
                                                this.dbManager.UpdatePlIdEvent(idServerFinalize, IdClient);
                                            }
                                        }
                                    }

                                    // This method has no try block, so a database error during the
                                    // write-back propagates to the caller instead of being set on
                                    // the result.
                                    result.SetResult(resultChecklistIds);
                                }
                                else
                                {
                                    // finalizeResultInfo is joined as an object, so the message
                                    // holds its ToString text rather than the Fehlercode number.
                                    result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ConnectionError, 
                                        "Fehler beim Schreiben der Synchronisationsdaten auf dem Server. Fehlercode: " + finalizeResultInfo);
                                    return result;
                                }
                            }
                            else
                            {
                                // A cancellation noticed after the end call returns Abort, and no
                                // ids are written back locally even though the end call has
                                // already gone out.
                                result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.Abort);
                                return result;
                            }
                        }
                        else
                        {
                            result.SetError(asyncClientResultStringEnd.ErrorCode, asyncClientResultStringEnd.Exception);
                            return result;
                        }
                    }
                    else
                    {
                        result.SetError(converter.ErrorCode, converter.Exception);
                        return result;
                    }
                }
                else
                {
                    result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.Abort);
                    return result;
                }
            }
            else
            {
                // Negative ids are matched against the server's status codes, and an unknown
                // negative value becomes ConnectionError.
                if (syncClientResult.Result.SyncServerID < 0)
                {
                    switch (syncClientResult.Result.SyncServerID)
                    {
                        case (int)AGConstants.SyncServerOfflineAppDaten.UserLoginFailed:
                            result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.UserLoginFailed);
                            break;
                        case (int)AGConstants.SyncServerOfflineAppDaten.NoLicense:
                            result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.NoLicenceForThisAction);
                            break;
                        case (int)AGConstants.SyncServerOfflineAppDaten.ChecklistNotLoaded:
                            result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ChecklistNotLoaded);
                            break;

                        case (int)AGConstants.SyncServerOfflineAppDaten.DataExistsForStoreIdServer:
                            result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.DataExistsForStoreIdServer);
                            break;

                        case (int)AGConstants.SyncServerOfflineAppDaten.SyncInProgress:
                            result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.SyncInProgress);
                            break;
                        default:
                            result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ConnectionError);
                            break;
                    }
                }
                else
                {
                    // A zero id, or a result the client marked as failed, passes the client's own
                    // error state on.
                    result.SetError(syncClientResult);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the existingPKsWidthDate string for the CreateFi phase. It holds one entry per
        /// local Pk of the given stores, each giving the row's IdServer and its change date.
        /// </summary>
        private string GetChecklistNumberWithDateByStoreIds(string storeIdsString)
        {
            var zuletztGespeicherteSynchronisation = "";
            // storeIdsString is handed to the database service unchanged.
            var letztePks = this.dbManager.GetPkByIdFi(storeIdsString);

            if (letztePks != null && letztePks.Count > 0)
            {
                // Change dates are sent in Berlin time. They are converted only when the device's
                // standard time-zone name differs from Berlin's, and the converted time is
                // formatted in de-DE.
                var timeHamburg = System.TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");
                // The check compares zone names, not offsets. When the names match, the dates are
                // sent exactly as stored.
                var multipleTimezones = !System.TimeZoneInfo.Local.StandardName.Equals(timeHamburg.StandardName);
                foreach (var pk in letztePks)
                {
                    var aenderdatum = pk.AeDat;
                    if (multipleTimezones)
                    {
                        // SpecifyKind marks AeDat as device-local whatever kind it had, so
                        // ConvertTime shifts it from the device zone to Berlin time.
                        aenderdatum = System.TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(aenderdatum, DateTimeKind.Local), timeHamburg);
                    }

                    // The de-DE general format gives day.month.year, then a space, then
                    // hours:minutes:seconds.
                    var datum = (aenderdatum).ToString(new CultureInfo("de-DE"));

                    // Entries follow the pattern "IdServer;date#" and are joined, for example
                    // "812;<date>#813;<date>". The trailing "#" is removed after the loop, and an
                    // empty result is returned when there are no checklists.
                    zuletztGespeicherteSynchronisation = zuletztGespeicherteSynchronisation + pk.IdServer + (";") + (datum) + ("#");
                }

                // letztes Pound-Zeichen entfernen
                zuletztGespeicherteSynchronisation = zuletztGespeicherteSynchronisation.Remove(zuletztGespeicherteSynchronisation.Length - 1, 1);
            }

            return zuletztGespeicherteSynchronisation;
        }

        /// <summary>
        /// Builds the upload payload for Pk records or logs. The database service writes the chosen
        /// rows as XML files into a zip folder and returns pairs of table name and content. The
        /// folder's XML files are zipped, the zip bytes and the pairs go into a
        /// SimpleSynchronisation, and the folder is emptied. If the XML step fails, the returned
        /// result has neither value nor error set here.
        /// </summary>
        private async Task<TaskResult<SimpleSynchronisation>> CreateSympleSynchroinastionData(List<int> id, bool checklisten, bool newSenden, CancellationToken cancelToken)
        {

            TaskResult<Dictionary<string, string>> conv;
            string zipDatei;
            string dir;

            // checklisten selects both the writer and the folder, so checklist and log payloads
            // never share a directory or a zip name.
            if (checklisten)
            {
                conv = await this.dbManager.WriteTablesToXmlAsync(id, newSenden, cancelToken);
                zipDatei = Path.Combine(Mvx.IoCProvider.Resolve<IFileService>().ChechklistZipDirectory, "Checklists.zip");
                dir = Mvx.IoCProvider.Resolve<IFileService>().ChechklistZipDirectory;
            }
            else
            {
                conv = await this.dbManager.WriteLogsToXmlAsync(id, cancelToken);
                zipDatei = Path.Combine(Mvx.IoCProvider.Resolve<IFileService>().LogsZipDirectory, "Logs.zip");
                dir = Mvx.IoCProvider.Resolve<IFileService>().LogsZipDirectory;
            }
            var taskResult = new TaskResult<SimpleSynchronisation>();

            if (conv.Success)
            {

                var synData = new SimpleSynchronisation();

                ZipArchive compressor = null;

                try
                {

                    compressor = new ZipArchive(zipDatei, ArchiveOpenMode.Create);
                    // The *.xml filter keeps the zip that is being written, which lies in the same
                    // folder, out of its own archive.
                    var files = Directory.GetFiles(dir, "*.xml");

                    foreach (string xmlTable in files)
                    {
                        compressor.AddFile(xmlTable);
                    }

                    // Save writes the archive to zipDatei before the file is read back below.
                    compressor.Save();
                    compressor.Close();
                }
                catch (Exception ex)
                {
                    if (compressor != null)
                    {
                        compressor.Close();
                    }

                    // On a compression error, every file in the folder is deleted, including a
                    // partly written zip.
                    foreach (string xmlTable in Directory.GetFiles(dir))
                    {
                        File.Delete(xmlTable);
                    }

                    taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ErrorWhileCompressingFiles, ex);
                    return taskResult;
                }

                // The whole zip is loaded into memory for the JSON payload. A file larger than
                // Int32.MaxValue bytes is sent as null.
                FileStream fStream = new FileStream(zipDatei, FileMode.OpenOrCreate, FileAccess.Read);
                byte[] data8 = new byte[fStream.Length];
                long lxFileLength = fStream.Length;

                if (lxFileLength > Int32.MaxValue)
                {
                    data8 = null;
                }
                else
                {
                    int intlFilelength = 0;
                    intlFilelength = System.Convert.ToInt32(lxFileLength);
                    fStream.Read(data8, 0, intlFilelength);
                }

                synData.ZipDateiBinaer = data8;
                fStream.Close();

                synData.Daten = new List<OrderedDictionary>();
                foreach (var keyValue in conv.Result)
                {
                    // Each table becomes its own one-entry OrderedDictionary, in the order the
                    // converter returned them.
                    synData.Daten.Add(new OrderedDictionary { { keyValue.Key, keyValue.Value } });
                }


                // The zip name placed in the payload matches the file name written above.
                if (checklisten)
                {
                    synData.DateiNameZipDatei = "Checklists.zip";
                }
                else
                {
                    synData.DateiNameZipDatei = "Logs.zip";
                }

                // The XML files and the zip are removed after reading, so the next call starts
                // with an empty folder.
                foreach (string xmlTable in Directory.GetFiles(dir))
                {
                    File.Delete(xmlTable);
                }

                taskResult.SetResult(synData);
            }

            return taskResult;
        }

        /// <summary>
        /// Passes cancelToken to Task.Run, so a token already cancelled before the start yields a
        /// cancelled task, and SyncServerToClient never runs.
        /// </summary>
        private Task<TaskResult<bool>> SyncServerToClientAsync(string name, string password, int maxIterations,
            string idFilialen, string existingPKsWidthDate, bool unbearbeiteteChecklistenSynchronisieren, bool vergangenheitDerFilialenImportieren, bool fullSync, CancellationToken cancelToken)
        {
            return Task.Run(() => this.SyncServerToClient(name, password, maxIterations, idFilialen, existingPKsWidthDate, unbearbeiteteChecklistenSynchronisieren, vergangenheitDerFilialenImportieren, fullSync, cancelToken), cancelToken);
        }

        /// <summary>
        /// Runs the download phases. It makes sure the local user has a Sync row and picks the
        /// since-date. Then, for each phase index below maxIterations, it opens the phase on the
        /// server, pages its JSON descriptor, fetches and extracts the zip, and either deletes rows
        /// by ID or parses and inserts tables. Errors are set on the shared taskResult, and most of
        /// them leave the phase loop. Logs are uploaded afterwards in every case, and a successful
        /// run also updates the languages, the password-reset option and LetzteSync.
        /// </summary>
        private async Task<TaskResult<bool>> SyncServerToClient(string name, string password, int maxIterations,
            string idFilialen, string existingPKsWidthDate, bool unbearbeiteteChecklistenSynchronisieren, bool vergangenheitDerFilialenImportieren, 
            bool fullSync, CancellationToken cancelToken)
        {
            this.taskResult = new TaskResult<bool>(); // a new sync starts without an earlier call's result
            Sync sync = null;
            // The user is looked up by name and password. When none matches, no Sync row is
            // touched, the default date is used, and the phases still run.
            var localUser = this.dbManager.GetLocalUserByName(name, password);
            var lastSyncDate = Constants.DefaultDate;

            var session = Mvx.IoCProvider.Resolve<ISessionService>();

            if (localUser != null)
            {
                if (localUser.IdSync > 0)
                {
                    sync = this.dbManager.GetSyncById(localUser.IdSync);
                }

                // A new Sync row is created when the user has none or the stored id no longer
                // finds a row.
                if (sync == null || localUser.IdSync <= 0)
                {
                    sync = new Sync();

                    if (session.CurrentLocalUser != null)
                    {
                        // When a user is already logged in, the database is reopened before the
                        // new Sync row is inserted, and the new id is stored on the local user.
                        this.dbManager.ReopenTortenixDatabase();
                    }
                    
                    // InsertEntry returns the new row id, which becomes both the Sync id and the
                    // user's IdSync.
                    sync.id = this.dbManager.InsertEntry(sync, typeof(Sync));
                    localUser.IdSync = sync.id;



                    // The session user is replaced by the looked-up user, and the user row is
                    // saved with the new IdSync.
                    session.CurrentLocalUser = localUser;
                    this.dbManager.UpdateLocalUser(localUser);

                }

                if (sync != null)
                {
                    // The Sync row records the user's current server URL and is saved on every
                    // run.
                    sync.ServerLink = localUser.ServerUrl;

                    // With no current user id (-1) or a full sync, the default date is sent, so
                    // the server returns everything instead of only changes since LetzteSync.
                    if (AppSettings.CurrentUserID == -1 || fullSync)
                    {
                        lastSyncDate = Constants.DefaultDate;
                    }
                    else
                    {
                        lastSyncDate = sync.LetzteSync;
                    }

                    this.dbManager.UpdateEntry(sync);
                }
            }

            var syncClient = Mvx.IoCProvider.Resolve<ISyncClientService>();

            TaskResult<int> syncClientResult = null;

            // The loop index is compared with AGConstants.SyncPhase values, so maxIterations
            // bounds which phases can run. An index without a matching case makes no server call.
            for (var i = 0; i < maxIterations; i++)
            {

                // alte Server ohne Loeschphase
                if (Constants.IsContainerApp && AppSettings.ServerVersion <= new Version("5.0.1.55") && i == (int)AGConstants.SyncPhase.Update)
                {
                    continue;
                }

                // Reset for each phase, so a result from the previous phase is never reused.
                syncClientResult = null;
                Trace.Info("Synchronisationsdurchlauf: " + i.ToString());
                // Each phase gets its own 3000-second token for the session-opening call, while
                // the page downloads below use the caller's token.
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
                {
                    try
                    {

                        switch (i)
                        {
                            case (int)AGConstants.SyncPhase.CreateDeleteInfo:
                                this.UpdateProgress("");
                                // The phase number sent to the server is 1 here, 2 for Create and
                                // 4 for CreateFi; the Update case does not call the server at all.
                                syncClientResult = await syncClient.OfflineDatenServiceInit(name, password, Mvx.IoCProvider.Resolve<ISessionService>().ClientName, 1, lastSyncDate, "", "", false, false, false, unbearbeiteteChecklistenSynchronisieren, cts.Token);
                                break;
                            case (int)AGConstants.SyncPhase.Create:
                                this.UpdateProgress("");
                                syncClientResult = await syncClient.OfflineDatenServiceInit(name, password, Mvx.IoCProvider.Resolve<ISessionService>().ClientName, 2, lastSyncDate, "", "", false, false, false, unbearbeiteteChecklistenSynchronisieren, cts.Token);
                                break;

                            case (int)AGConstants.SyncPhase.Update:
                                this.UpdateProgress("");

                                try
                                {
                                    // Nothing happens when the view-model instance is null. The
                                    // callback shows each deleted name under a caption prefix
                                    // without advancing the step count.
                                    Tortenix.Core.ViewModels.ChecklistDescriptionListViewModel.instance?.DeleteOldChecklists(
                                    (ChecklistName) => this.UpdateProgress(CaptionsManager.Instance.GetText("SyncDialog_DeleteCurrent_pre") + "\n" + ChecklistName, false));
                                }
                                catch (Exception ex)
                                {
                                    // The error is recorded, but the loop goes on to the next
                                    // phase.
                                    this.taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.Abort, ex);
                                }

                                break;



                            case (int)AGConstants.SyncPhase.CreateFi:
                                if (unbearbeiteteChecklistenSynchronisieren)
                                {
                                    // Entry 16 of the progress captions is shown as the state text
                                    // only when unprocessed checklists are synced.
                                    this.UpdateProgress("", true, CaptionsManager.Instance.GetText(DialogCaptions.Dialog_SyncProgress[16]));
                                }
                                else
                                {
                                    this.UpdateProgress("");
                                }

                                // Only this phase sends the existing Pk dates, the store list and
                                // the history flag; the other phases send empty strings and false.
                                syncClientResult = await syncClient.OfflineDatenServiceInit(name, password, Mvx.IoCProvider.Resolve<ISessionService>().ClientName, 4, lastSyncDate, existingPKsWidthDate, idFilialen, vergangenheitDerFilialenImportieren, false, false, unbearbeiteteChecklistenSynchronisieren, cts.Token);
                                break;

                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception, including the timeout, leaves syncClientResult null and
                        // records Abort.
                        this.taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.Abort, ex);
                    }
                }

                // die Loeschphase laedt keine Daten herunter
                if (i == (int)AGConstants.SyncPhase.Update)
                {
                    continue;
                }

                // A positive init result is the server id under which this phase's data is paged.
                if (syncClientResult != null && syncClientResult.Result > 0)
                {
                    var tooMuchData = false;
                    var resultString = "";
                    var iRetrieve = 0;

                    this.UpdateProgress("");

                    // 2 MB per Page
                    int pageBytes = 2000000;

                    do
                    {
                        this.UpdateProgress("", false);
                        try
                        {
                            // The offset iRetrieve starts at 0 and grows by pageBytes, so the
                            // requests ask for 0, 2000000, 4000000 and so on. Paging stops when
                            // the server marks the data as finished.
                            TaskResult<GetOfflineDatenRestServiceResult> offlineDataResult =
                                     await syncClient.GetOfflineDatenService(name, password, iRetrieve,
                                Mvx.IoCProvider.Resolve<ISessionService>().ClientName,
                                syncClientResult.Result, pageBytes,
                                cancelToken);

                            if (offlineDataResult.Success)
                            {
                                var dataString = offlineDataResult.Result.Data;

                                // tooMuchData takes the Fertig flag, and a true value ends the
                                // paging loop.
                                tooMuchData = offlineDataResult.Result.Fertig;
                                iRetrieve = iRetrieve + pageBytes;
                                // Pages are joined as plain text; only the complete string is
                                // parsed below.
                                resultString = resultString + dataString;
                            }
                            else
                            {
                                // An unsuccessful page ends paging with ConnectionError. The
                                // partial text still goes on to parsing below unless the token was
                                // cancelled.
                                this.taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ConnectionError);
                                tooMuchData = true;
                                break;
                            }
                        }
                        catch (OperationCanceledException ex)
                        {
                            // A cancellation while paging records Abort. The token check after the
                            // loop then sets Abort again and leaves the phase loop.
                            this.taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.Abort, ex);
                            break;
                        }
                        catch (Exception ex)
                        {
                            this.taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ConnectionError, ex);
                            break;
                        }
                    } while (!tooMuchData);

                    // The full concatenated JSON is written to the trace log in every phase.
                    Trace.Info("Daten: " + resultString);
                    Trace.Info("GetOfflineDatenService fertig");

                    // Checked once after paging, so a cancellation at any point during paging ends
                    // the run here with Abort.
                    if (!cancelToken.IsCancellationRequested)
                    {

                        SyncData serverData = null;

                        try
                        {
                            // The concatenated pages must form one complete JSON document. A parse
                            // error aborts all remaining phases.
                            serverData = JsonConvert.DeserializeObject<SyncData>(resultString);
                        }
                        catch (Exception ex)
                        {
                            this.taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ConnectionError, ex);
                            break;
                        }

                        if (serverData != null)
                        {
                            this.UpdateProgress("");

                            Trace.Info("Download Zip-Datei");

                            // The zip named in the descriptor is fetched and unpacked, and the
                            // result holds the extraction folder.
                            var zipFileResult = await this.DownloadZipFileAsyncAndroid(serverData, cancelToken);
                            if (zipFileResult.Success)
                            {
                                Trace.Info("Download Zip-Datei abgeschlossen");

                                // The delete-info phase downloads only row IDs. Rows with those
                                // IDs are removed locally, and nothing is inserted in that phase.
                                if (i == (int)AGConstants.SyncPhase.CreateDeleteInfo)
                                {
                                    this.UpdateProgress("");

                                    // LoadIDsFromXml reads each known table's ID column and
                                    // deletes the extraction folder. It ends by passing the shared
                                    // result to TaskResultHandling, which replaces it with a new
                                    // instance.
                                    var managerTablesIdTable = this.LoadIDsFromXml(zipFileResult.Result, true);

                                    // Checklisten mit alten Reihenfolgen löschen, falls von Manager gelöscht wurden
                                    for (var j = 0; j < managerTablesIdTable.Count; j++)
                                    {
                                        this.dbManager.DeleteObsoleteData(managerTablesIdTable[j]);
                                    }
                                }
                                else
                                {
                                    // Checklisten anpassen nach XML einlesen
                                    this.UpdateProgress("");
                                    // true deletes the extraction folder once all tables are read.
                                    var tablesResult = await this.LoadTablesFromXmlAsync(zipFileResult.Result, cancelToken, true);
                                    if (tablesResult.Success)
                                    {
                                    // In the store phase, checklists whose IdServer already exists
                                    // locally are dropped together with everything hanging off
                                    // them. This relies on the Pk table coming before Pl, and Pl
                                    // before PLAnhang and PL_TB, in the table order; otherwise the
                                    // removal lists are still empty when the child tables are
                                    // filtered.
                                    if (i == (int)AGConstants.SyncPhase.CreateFi)
                                        {

                                            // Server ids of incoming Pk rows that already exist
                                            // locally. The Pk branch fills this list, and the Pl
                                            // and PKZusatzfelder filters read it.
                                            var zuEntfernendeIdPks = new List<int>();
                                            // Server ids of the Pl rows that belong to those Pk
                                            // rows; the PLAnhang and PL_TB filters read this list.
                                            var zuEnfernendeIdPls = new List<int>();

                                            // filter out pks wich already exist = duplicated
                                            for (var j = 0; j < tablesResult.Result.Count; j++)
                                            {
                                                Table tableToInsert = new Table();

                                                var resultForSingleTable = tablesResult.Result[j].Entries as List<Pk>;
                                                if (resultForSingleTable != null)
                                                {
                                                    tableToInsert = new Table(new List<Pk>(), tablesResult.Result[j].Desciption);

                                                    foreach (var pk in resultForSingleTable)
                                                    {
                                                        // check if pk.idserver already exists
                                                        var possibleExistingPk = Mvx.IoCProvider.Resolve<IDatabaseService>().GetPkByIdServer(pk.IdServer);
                                                        // pk.IdServer holds the server's own id here,
                                                        // because ConvertXmlToTableAsync maps the XML id
                                                        // column into IdServer for Pk rows. Each incoming
                                                        // row costs one database lookup.
                                                        if (possibleExistingPk != null)
                                                        {
                                                            // The server id of each duplicate Pk is collected
                                                            // here. Pl rows are matched against it through IDPk,
                                                            // and PKZusatzfelder rows through IDPK.
                                                            zuEntfernendeIdPks.Add(pk.IdServer);
                                                        }
                                                        else
                                                        {
                                                            tableToInsert.Entries.Add(pk);
                                                        }
                                                    }
                                                }
                                                else if (tablesResult.Result[j].Entries as List<Pl> != null)
                                                {
                                                    // for pls, filter by missing idpk
                                                    tableToInsert = new Table(new List<Pl>(), tablesResult.Result[j].Desciption);
                                                    // Dropped Pl rows are collected first, so their
                                                    // server ids can be listed after the loop.
                                                    var pksForRemove = new List<Pl>();

                                                    foreach (var pl in (tablesResult.Result[j].Entries as List<Pl>))
                                                    {
                                                        if (zuEntfernendeIdPks.Contains(pl.IDPk))
                                                        {
                                                            pksForRemove.Add(pl);
                                                        }
                                                        else
                                                        {
                                                            tableToInsert.Entries.Add(pl);
                                                        }
                                                    }

                                                    foreach (var pl in pksForRemove)
                                                    {
                                                        // Pl ids are taken from the server data, and
                                                        // PLAnhang and PL_TB rows are filtered by them
                                                        // through IDPL. A table with no matching type keeps
                                                        // an empty Table and is skipped below.
                                                        zuEnfernendeIdPls.Add(pl.IdServer);
                                                    }
                                                }
                                                else if (tablesResult.Result[j].Entries as List<PLAnhang> != null)
                                                {
                                                    // for planhang also
                                                    tableToInsert = new Table(new List<PLAnhang>(), tablesResult.Result[j].Desciption);

                                                    // All over an empty removal list is true, so every
                                                    // PLAnhang row is kept when no Pl row was dropped.
                                                    // Otherwise a row is dropped only if its IDPL is in
                                                    // the list.
                                                    tableToInsert.Entries = (
                                                        (tablesResult.Result[j].Entries as List<PLAnhang>).Where(
                                                            (PLAnhang planhang) => { return zuEnfernendeIdPls.All((int idpl) => idpl != planhang.IDPL); }
                                                        ).ToList()
                                                    );
                                                }
                                                else if (tablesResult.Result[j].Entries as List<PL_TB> != null)
                                                {
                                                    // for pl_tb also
                                                    tableToInsert = new Table(new List<PL_TB>(), tablesResult.Result[j].Desciption);

                                                    tableToInsert.Entries = (
                                                        (tablesResult.Result[j].Entries as List<PL_TB>).Where(
                                                            (pltb) => { return zuEnfernendeIdPls.All((int idpl) => idpl != pltb.IDPL); }
                                                        ).ToList()
                                                    );
                                                }
                                                else if (tablesResult.Result[j].Entries as List<PKZusatzfelder> != null)
                                                {
                                                    // for pzf also
                                                    tableToInsert = new Table(new List<PKZusatzfelder>(), tablesResult.Result[j].Desciption);

                                                    tableToInsert.Entries = (
                                                        (tablesResult.Result[j].Entries as List<PKZusatzfelder>).Where(
                                                            (pkZusatzfelder) => { return zuEntfernendeIdPks.All((int idserver) => idserver != pkZusatzfelder.IDPK); }
                                                        ).ToList()
                                                    );
                                                }
                                                else if (tablesResult.Result[j].Entries as List<Risikowerte> != null)
                                                {
                                                    // for risikowerte nothing special
                                                    tableToInsert = tablesResult.Result[j];
                                                }
                                                else if (tablesResult.Result[j].Entries as List<RMRisikowert> != null)
                                                {
                                                    // for rmrisikowerte nothing special
                                                    tableToInsert = tablesResult.Result[j];
                                                }

                                                // Empty tables are skipped. This covers both types
                                                // without a branch and tables whose rows were all
                                                // filtered out.
                                                if (tableToInsert.Entries.Count > 0)
                                                {
                                                    if (!cancelToken.IsCancellationRequested)
                                                    {
                                                        // callback zum Aufrufen bei Progressupdate
                                                        this.dbManager.InsertOrUpdateEntries(tableToInsert, (index) => this.UpdateProgress(index ?? "", false));
                                                    }
                                                    else
                                                    {
                                                        this.taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ConnectionError);
                                                        // This break leaves only the table loop, and the
                                                        // phase loop then runs its next phase.
                                                        break;
                                                    }
                                                }
                                            }

                                            if (zuEntfernendeIdPks.Count > 0)
                                            {
                                                // This is set only when at least one duplicate was
                                                // found, so an earlier list stays in place when a
                                                // later sync finds none.
                                                Tortenix.Core.ViewModels.SyncViewModel.IdNonSyncedPks = zuEntfernendeIdPks;
                                            }

                                            this.UpdateProgress("");
                                        }
                                        else
                                        {
                                            this.UpdateProgress("");

                                            // Outside the store phase, every parsed table is
                                            // inserted as is, in the order LoadTablesFromXml
                                            // returned them.
                                            for (var j = 0; j < tablesResult.Result.Count; j++)
                                            {
                                                if (tablesResult.Result[j] != null)
                                                {
                                                    if (!cancelToken.IsCancellationRequested)
                                                    {
                                                        // callback zum Aufrufen bei Progressupdate
                                                        this.dbManager.InsertOrUpdateEntries(tablesResult.Result[j], (index) => this.UpdateProgress(index ?? "", false));
                                                    }
                                                    else
                                                    {
                                                        this.taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ConnectionError);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A failed table parse ends all remaining phases.
                                        this.taskResult.SetError(tablesResult.ErrorCode, tablesResult.Exception);
                                        break;
                                    }
                                }

                                // The concatenated JSON is released before the next phase starts
                                // its own paging.
                                resultString = null;
                            }
                            else
                            {
                                this.taskResult.SetError(zipFileResult.ErrorCode, zipFileResult.Exception);
                                break;
                            }
                        }
                        else
                        {
                            // DeserializeObject gives null for an empty string, for example when
                            // paging failed before any data arrived, and that ends the run here.
                            this.taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ConnectionError);
                            break;
                        }
                    }
                    else
                    {
                        this.taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.Abort);
                        break;
                    }
                }
                else
                {
                    // A non-positive result is a server status code that is mapped to an error. It
                    // is only applied if no exception was recorded earlier in this phase, so the
                    // first error wins.
                    if (this.taskResult.ErrorCode == Tortenix.Core.Utils.Enums.ErrorCode.NoError)
                    {
                        // Same status-code mapping as in SyncChecklistsToServer, except that an
                        // unknown code passes on the client's own error instead of becoming
                        // ConnectionError.
                        switch (syncClientResult.Result)
                        {
                            case (int)AGConstants.SyncServerOfflineAppDaten.UserLoginFailed:
                                this.taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.UserLoginFailed);
                                break;
                            case (int)AGConstants.SyncServerOfflineAppDaten.NoLicense:
                                this.taskResult.SetError(
                                    Tortenix.Core.Utils.Enums.ErrorCode.NoLicenceForThisAction);
                                break;
                            case (int)AGConstants.SyncServerOfflineAppDaten.ChecklistNotLoaded:
                                this.taskResult.SetError(
                                    Tortenix.Core.Utils.Enums.ErrorCode.ChecklistNotLoaded);
                                break;

                            case (int)AGConstants.SyncServerOfflineAppDaten.DataExistsForStoreIdServer:
                                this.taskResult.SetError(
                                    Tortenix.Core.Utils.Enums.ErrorCode.DataExistsForStoreIdServer);
                                break;

                            case (int)AGConstants.SyncServerOfflineAppDaten.SyncInProgress:
                                this.taskResult.SetError(
                                    Tortenix.Core.Utils.Enums.ErrorCode.SyncInProgress);
                                break;

                            default:

                                // An unknown non-positive code takes the client's own error code
                                // and exception.
                                this.taskResult.SetError(syncClientResult.ErrorCode, syncClientResult.Exception);
                                break;
                        }
                    }
                }
            }

            if (this.taskResult.Success)
            {
                this.UpdateProgress("");
                Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("Synchronisierung durch Benutzer: Synchronisierung erfolgreich abgeschlossen.", "", name);
            }
            else
            {
                Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("Synchronisierung durch Benutzer: Synchronisierung fehlgeschlagen.", this.taskResult.ErrorMessage, name);


            }


            // The log upload runs whether the sync succeeded or failed, and it uses the same
            // lastSyncDate that was used for the download.
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
            {
                // SendLog has no try block, so an exception in it propagates out of this method to
                // the entry point's catch, after the sync result has already been decided.
                await this.SendLog(name, password, lastSyncDate, unbearbeiteteChecklistenSynchronisieren, cts.Token);
            }

            if (this.taskResult.Success)
            {
                // Language ids come from the user's SyAnm row, and nothing changes when that row
                // is missing.
                var syAnm = this.dbManager.GetSyAnmById(localUser.IDSyAnm);
                if (syAnm != null)
                {

                    localUser.IDSK = syAnm.IDSprache;
                    // Both the looked-up user and the session's user get the mask language, so
                    // they agree until the row is saved below.
                    session.CurrentLocalUser.IDSK = syAnm.IDSprache;

                    session.IDMaskLanguage = syAnm.IDSprache;
                    // The content language falls back to the mask language when IDSpracheDaten is
                    // not positive.
                    if (syAnm.IDSpracheDaten > 0)
                    {
                        session.IDContentLanguage = syAnm.IDSpracheDaten;
                    }
                    else
                    {
                        session.IDContentLanguage = syAnm.IDSprache;
                    }

                    this.dbManager.UpdateLocalUser(localUser);
                }


                // The option's integer value is copied into AppSettings only when the row exists.
                var owpos = this.dbManager.GetOptionenWebPos("PasswortZuruecksetzenErlauben", (int)AGConstants.OptionenWebPosBereich.Anmeldung);
                if (owpos != null)
                {
                    AppSettings.PasswortZuruecksetzenErlauben = owpos.WertInt;
                }

                // LetzteSync advances only after a successful run, so the next incremental sync
                // restarts from the last good point.
                sync.LetzteSync = Extensions.ToUtc(DateTime.Now);
                // The saved value is what the next run reads as lastSyncDate, unless that run is a
                // full sync or no user id is set.
                this.dbManager.UpdateEntry(sync);
                // Captions are reloaded for the session's current culture key, so the languages
                // set above take effect.
                await UIManager.Instance.LoadCaptions(Mvx.IoCProvider.Resolve<ISessionService>().GetCurrentCultureKey());
            }

            return this.taskResult;
        }

        /// <summary>
        /// Uploads logs newer than lastSync. It opens a log session as phase 5, packs the logs the
        /// same way as a checklist upload, sends the pieces, ends the session and writes each
        /// returned server id onto its log. Failures are not reported: the method returns no
        /// result, and an unsuccessful step simply ends it.
        /// </summary>
        public async Task SendLog(string name, string password, DateTime lastSync, bool unbearbeiteteChecklistenSynchronisieren, CancellationToken cancelToken)
        {
            var syncClient = Mvx.IoCProvider.Resolve<ISyncClientService>();
            // This call uses the token passed in, which SyncServerToClient creates with the
            // 3000-second timeout.
            var syncClientResult = await syncClient.OfflineDatenServiceInit(name, password, Mvx.IoCProvider.Resolve<ISessionService>().ClientName, 5, lastSync, "", "", false, false, false, unbearbeiteteChecklistenSynchronisieren, cancelToken);

            // Logs are sent only when the server opens phase 5 with a positive id. Only logs newer
            // than lastSync are included, and the returned server ids are written back per log.
            if (syncClientResult.Success && syncClientResult.Result > 0)
            {



                //read in all logs

                var idLogs = Mvx.IoCProvider.Resolve<IDatabaseService>().GetLogsByDate(lastSync).Select(r => r.ID)
                    .ToList();
                //convert them to xml
                var converter = await this.CreateSympleSynchroinastionData(idLogs, false, false, cancelToken);

                if (!cancelToken.IsCancellationRequested)
                {
                    if (converter.Success)
                    {
                        // Same fixed version values as in the checklist upload.
                        converter.Result.Datenbankversion = new decimal(10, 0, 0, false, 1);
                        converter.Result.Programmversion = "1.0.0.0";

                        // Input in Zerlegte Servicekomponenten

                        string serializedData = JsonConvert.SerializeObject(converter.Result);
                        for (int i = 0; i < serializedData.Length; i += 500000)
                        {
                            string dataToSend = "";
                            if (serializedData.Length > (i + 500000))
                            {
                                dataToSend = serializedData.Substring(i, 500000);
                            }
                            else
                            {
                                dataToSend = serializedData.Substring(i, serializedData.Length - i);
                            }


                            // Unlike the checklist upload, the replies to these pieces are not
                            // inspected, so every piece is sent.
                            var asyncClientResultStringSend = await syncClient.WriteOfflineDatenServiceSendData(name,
                                password, Mvx.IoCProvider.Resolve<ISessionService>().ClientName,
                                dataToSend, syncClientResult.Result, cancelToken);
                        }

                        // Ends the session with WriteOfflineDatenServiceEnd, while the checklist
                        // upload uses WriteOfflineDatenServiceEndNew.
                        var asyncClientResultString = await syncClient.WriteOfflineDatenServiceEnd(name, password,
                            Mvx.IoCProvider.Resolve<ISessionService>().ClientName,
                            syncClientResult.Result, cancelToken);
                        if (asyncClientResultString.Success && asyncClientResultString.Result != null)
                        {
                            var finalizeResultInfo =
                                JsonConvert.DeserializeObject<AppSimpleSynchronisation>(asyncClientResultString
                                    .Result);
                            if (!cancelToken.IsCancellationRequested)
                            {
                                if (finalizeResultInfo.DatenApp != null && finalizeResultInfo.Fehlercode == 0)
                                {
                                    // Every key is treated as holding log ids; the table name is
                                    // not checked.
                                    foreach (var key in finalizeResultInfo.DatenApp.Keys)
                                    {
                                        var appData = finalizeResultInfo.DatenApp[key];

                                        foreach (var pair in appData)
                                        {
                                            var idServer = pair.Value;
                                            var IdClient = pair.Key;

                                            var log = this.dbManager.GetLogByID(IdClient);
                                            log.IdServer = idServer;
                                            this.dbManager.UpdateLog(log);

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes cancelToken to Task.Run, so an already-cancelled token yields a cancelled task
        /// and nothing is read.
        /// </summary>
        private Task<TaskResult<List<Table>>> LoadTablesFromXmlAsync(string xmlFolder, CancellationToken cancelToken, bool deleteFolder = true)
        {
            return Task.Run(() => this.LoadTablesFromXml(xmlFolder, cancelToken, deleteFolder), cancelToken);
        }

        /// <summary>
        /// Reads every exported table that exists as an XML file in the folder, in the fixed table
        /// order, and then deletes the folder if asked. Missing files are only traced, so the
        /// returned list contains just the tables that were present.
        /// </summary>
        private async Task<TaskResult<List<Table>>> LoadTablesFromXml(string xmlFolder, CancellationToken cancelToken, bool deleteFolder = true)
        {
            var result = new TaskResult<List<Table>>();

            var tables = new List<Table>();

            // The file name comes from TortenixTableOrderXML[i] and the table type from
            // TortenixTableOrder[i], so both lists must stay aligned index by index. The order of
            // the list is also the order in which tables are returned and later inserted.
            for (var i = 0; i < Constants.TortenixTableOrderXML.Count; i++)
            {
                // Index i selects both the file name here and the table type below.
                var xmlFile = Constants.TortenixTableOrderXML[i];

                var path = xmlFolder + "/" + xmlFile + ".xml";
                if (File.Exists(path))
                {
                    if (!cancelToken.IsCancellationRequested)
                    {
                        // here read from file -> on import -> pk where idserver already exists are duplicated
                        this.UpdateProgress(i + "/" + Constants.TortenixTableOrderXML.Count, false);

                        // Tables are converted one after another, each on its own pool task, and
                        // are added in table order.
                        tables.Add(await this.ConvertXmlToTableAsync((Constants.TortenixTableOrder[i]), xmlFolder, xmlFile));
                    }
                    else
                    {
                        // A cancellation between files returns Abort and leaves the folder in
                        // place.
                        result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.Abort);
                        return result;
                    }
                }
                else
                {
                    Trace.Info("XML nicht gefunden " + xmlFile);
                }
            }

            // The single & evaluates both operands, and the folder is deleted only when it exists
            // and deleteFolder is true.
            if (Directory.Exists(xmlFolder) & deleteFolder)
            {
                try
                {
                    foreach (string file in Directory.GetFiles(xmlFolder))
                    {
                        File.Delete(file);
                    }

                    // Directory.Delete without recursion needs an empty folder, so only top-level
                    // files are removed first. A failure here is reported as ConnectionError, and
                    // the parsed tables are not returned.
                    Directory.Delete(xmlFolder);
                }
                catch (Exception ex)
                {
                    result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ConnectionError, ex);
                    return result;
                }
            }
            result.SetResult(tables);

            return result;
        }

        /// <summary>
        /// Fetches the zip named in the sync descriptor from the server's sync folder and writes it
        /// into the local sync directory under a _Ziel name. It then extracts the zip into a folder
        /// of the same name and deletes the zip. On success the result holds the extraction folder
        /// path; every failure returns an error and no path.
        /// </summary>
        private async Task<TaskResult<string>> DownloadZipFileAsyncAndroid(SyncData syncData, CancellationToken cancelToken)
        {
            var result = new TaskResult<string>();

            var fileService = Mvx.IoCProvider.Resolve<IFileService>();

            // Only the file name of the server's path is used, because Path.GetFileName drops any
            // directory part, and it is fetched from the fixed sync folder on the server.
            var downloadUrl = AppSettings.ServerUrl + serverXmlDownloadFolderPath + Path.GetFileName(syncData.DateiNameZipDatei);


            // new Uri throws for a malformed address. Nothing here catches that, so it reaches the
            // caller.
            var zipUri = new Uri(downloadUrl);

            // For "Stamm.zip", this gives the local file "Stamm_Ziel.zip" and the extraction
            // folder "Stamm_Ziel" inside the sync directory.
            var zipTargetFileName = Path.GetFileNameWithoutExtension(syncData.DateiNameZipDatei) + "_Ziel.zip";
            var localZipFilePath = fileService.SyncDirectoryPath + "/" + zipTargetFileName;

            var folder = Path.GetFileNameWithoutExtension(syncData.DateiNameZipDatei) + "_Ziel";
            var localZipExtractDirectory = Path.Combine(fileService.SyncDirectoryPath, folder);

            byte[] downloadData = null;

            // An existing extraction folder is deleted with its contents, so files from an earlier
            // run cannot mix in; when none exists, one is created.
            if (Directory.Exists(localZipExtractDirectory))
            {
                Directory.Delete(localZipExtractDirectory, true);
            }
            else
            {
                Directory.CreateDirectory(localZipExtractDirectory);
            }

            if (!cancelToken.IsCancellationRequested)
            {
                try
                {
                    using (var webClient = new WebClient())
                    {
                        // DownloadDataTaskAsync takes no cancel token, so cancellation is checked
                        // only before and after the transfer.
                        downloadData = await webClient.DownloadDataTaskAsync(zipUri);
                        webClient.Dispose();
                    }
                }
                catch (System.OperationCanceledException exception)
                {
                    result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.Abort, exception);
                    return result;
                }
                catch (Exception)
                {
                    // Any failure other than cancellation gets exactly one retry with a new
                    // client. A second failure is reported as a connection error.
                    try
                    {
                        using (var webClient = new WebClient())
                        {
                            downloadData = await webClient.DownloadDataTaskAsync(zipUri);
                            webClient.Dispose();
                        }
                    }
                    catch (Exception exception)
                    {
                        result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ConnectionError, exception);
                        return result;
                    }
                }

                // A cancellation after the download, or missing data, ends with Abort, and any
                // local zip file is removed.
                if (!cancelToken.IsCancellationRequested && downloadData != null)
                {

                    using (var fileStream = new FileStream(localZipFilePath, FileMode.OpenOrCreate))
                    {
                        try
                        {
                            // Unlike the download, this write honours the cancel token, and any
                            // failure is reported as Abort.
                            await fileStream.WriteAsync(downloadData, 0, downloadData.Length, cancelToken);
                        }
                        catch (Exception ex)
                        {
                            fileStream.Close();
                            result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.Abort, ex);
                            return result;
                        }

                        fileStream.Close();
                    }

                    ZipArchive archiver = null;

                    try
                    {
                        // Extraction failures are reported as ConnectionError, and the finally
                        // block runs on both paths.
                        archiver = new ZipArchive(localZipFilePath, ArchiveOpenMode.OpenOrCreate);

                        archiver.ExtractAll(localZipExtractDirectory);

                        archiver.Close();
                    }
                    catch (Exception exception)
                    {
                        result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ConnectionError, exception);
                        return result;
                    }
                    finally
                    {
                        if (archiver != null)
                        {
                            archiver.Close();
                        }

                        // The downloaded zip is deleted whether extraction succeeds or fails; only
                        // the extracted folder is kept.
                        File.Delete(localZipFilePath);
                    }

                    result.SetResult(localZipExtractDirectory);
                }
                else
                {
                    result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.Abort);
                    if (File.Exists(localZipFilePath))
                    {
                        File.Delete(localZipFilePath);
                    }

                    return result;
                }
            }
            else
            {
                result.SetError(Tortenix.Core.Utils.Enums.ErrorCode.Abort);
            }

            return result;
            
        }

        /// <summary>
        /// Turns one XML export into a Table of the named type. The type is looked up by name in
        /// the core tables namespace, and one object is built per data element. Each child element
        /// is written by reflection to the property with the same name, with special rules for
        /// SyLiz, Pl and Pk exports. The work runs on a pool thread under en-US culture.
        /// </summary>
        private Task<Table> ConvertXmlToTableAsync(string tableName, string xmlFolderName, string xmlFileName)
        {
            return Task.Run(() =>
            {
                var convertTaskResult = new TaskResult<Table>();
                Table fiAsTable = null;

                // Type.GetType returns null for an unknown name, and MakeGenericType on the next
                // line then throws.
                var desc = new TableDesciption(tableName, Type.GetType("Tortenix.Core.Database.Tables." + tableName + ",Tortenix.Core"));

                // A List of the resolved type is created through reflection, so the Table holds
                // typed rows.
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(desc.Type));

                PropertyInfo columnProperty;
                var obj = new object();
                String xmlPath = xmlFolderName + "/" + xmlFileName + ".xml";

                // Under en-US the numeric parsers in SetColumnProperty read a point as the decimal
                // separator, so "2.5" gives 2.5. Under de-DE, decimal.TryParse would treat the
                // point as a group separator and give 25. The saved culture is put back before
                // returning.
                var currentCulture = Thread.CurrentThread.CurrentCulture;

                // Stellt das Dezimalzeichen auf einen Punkt um
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                XDocument xmlDoc = XDocument.Load(xmlPath);



                // The attributes of the first element inside the schema node are read. Their
                // MainDataTable value selects the special column handling below.
                var schema = (xmlDoc.FirstNode as XElement)?.Elements().FirstOrDefault()?.Elements().FirstOrDefault()?.Attributes().ToList();

                // mainDataTable is null when the schema lacks the attribute, and every column then
                // takes the default case.
                var mainDataTable =
                   schema?.FirstOrDefault(x => x.Name.LocalName == "MainDataTable")?.Value;



                if (xmlDoc.Root != null)
                {

                    // dataset element
                    foreach (var child1 in xmlDoc.Root.Nodes())
                    {
                        obj = Activator.CreateInstance(desc.Type);

                        if (child1 is XElement)
                        {
                            // data table element
                            var dataTable = (XElement)child1;

                            // Only elements that have children and are not the schema become rows,
                            // but a new object is created for every root node.
                            if (dataTable.HasElements && dataTable.Name.LocalName != "schema")
                            {
                                // jede Spalte durchparsen und setzen
                                foreach (var child4 in dataTable.Elements())
                                {
                                    // The lookup is case-sensitive, so an element fills a property
                                    // only when the names match exactly; unmatched elements are
                                    // ignored.
                                    columnProperty = desc.Type.GetProperty(child4.Name.LocalName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                                    if (columnProperty != null)
                                    {
                                        switch (mainDataTable)
                                        {
                                            case "SyLiz":
                                                // hack for version from client
                                                if (columnProperty.Name.ToLower().Equals("version"))
                                                {
                                                    // For SyLiz exports, a column named "version" in any
                                                    // casing gets the app's own database version instead
                                                    // of the server value.
                                                    columnProperty.SetValue(obj, AppSettings.DatabaseVersion);
                                                }
                                                else
                                                {
                                                    SetColumnProperty(columnProperty, obj, child4);
                                                }

                                                break;

                                            case "Pl":

                                                // The server's primary key goes into IdServer, and
                                                // the server's own idserver column is ignored.
                                                // SQLite assigns the local id, which avoids
                                                // unique-constraint clashes.
                                                if (columnProperty.Name.ToLower().Equals("id"))
                                                {
                                                    // pl.id vom Server -> pl.idserver, auf sqllite muss aber idserver gemapped werden und id von sqlite benutzt werden
                                                    columnProperty = desc.Type.GetProperty("IdServer");
                                                    SetColumnProperty(columnProperty, obj, child4);
                                                }
                                                else if (columnProperty.Name.ToLower().Equals("idserver"))
                                                {
                                                    // remove idserver to avoid unique constraint errors in Pl table
                                                    // onhe assigning it
                                                    continue;
                                                }
                                                else
                                                {
                                                    SetColumnProperty(columnProperty, obj, child4);
                                                }

                                                break;

                                            case "Pk":

                                                switch (columnProperty.Name.ToLower())
                                                {
                                                    // The import time is set to now (UTC) and the export
                                                    // date is cleared, so an imported checklist does not
                                                    // count as already exported.
                                                    case "datumimport":
                                                        columnProperty.SetValue(obj, Extensions.ToUtc(DateTime.Now));
                                                        break;

                                                    case "datumexport":
                                                        columnProperty.SetValue(obj, null);
                                                        break;

                                                    case "id":
                                                        // pk.id vom Server -> pk.idserver, auf sqllite muss aber idserver gemapped werden und id von sqlite benutzt werden
                                                        columnProperty = desc.Type.GetProperty("IdServer");
                                                        SetColumnProperty(columnProperty, obj, child4);
                                                        break;

                                                    case "idserver":
                                                        // ignore idserver (unique constraint errors)
                                                        break;

                                                    case "status":
                                                        short checklistState = -4; // in db

                                                        short checklistStateNew = 0; // app

                                                        // Int16.Parse throws on a non-numeric status. A
                                                        // status of -4 becomes 0, and valueStatus is updated
                                                        // so the second check sees 0 and writes 0 again. A
                                                        // status of -12 becomes -20, and any other value is
                                                        // stored unchanged.
                                                        short valueStatus = Int16.Parse(child4.Value);
                                                        
                                                        if (valueStatus == checklistState)
                                                        {
                                                            columnProperty.SetValue(obj, checklistStateNew);
                                                            valueStatus = checklistStateNew;
                                                        }

                                                        checklistState = -12; // in db
                                                        checklistStateNew = -20; // app

                                                        if (valueStatus == checklistState)
                                                        {
                                                            columnProperty.SetValue(obj, checklistStateNew);
                                                        }
                                                        else
                                                        {
                                                            columnProperty.SetValue(obj, valueStatus);
                                                        }
                                                        break;

                                                    default:
                                                        SetColumnProperty(columnProperty, obj, child4);
                                                        break;
                                                }

                                                break;

                                            default:
                                                SetColumnProperty(columnProperty, obj, child4);
                                                break;
                                        }
                                    }
                                }

                                // The object is added even when no element matched a property,
                                // which leaves a row of default values.
                                list.Add(obj);
                            }
                        }
                    }
                }

                fiAsTable = new Table(list, desc);

                // The trace line records the table name and row count of each converted export.
                Trace.Info("Tabelle erstellt: " + fiAsTable.Desciption.Name + " Einträge: " + fiAsTable.Entries.Count);

                // Stellt das Dezimalzeichen auf die alten Einstellungen um
                Thread.CurrentThread.CurrentCulture = currentCulture;

                return fiAsTable;
            });
        }

        /// <summary>
        /// Converts one element's text to the property's type and assigns it. DateTime, int, bool,
        /// byte arrays, decimal, float, short, double, Guid and long, with the nullable forms where
        /// the code checks them, are parsed; any other type receives the string.
        /// </summary>
        private static void SetColumnProperty(PropertyInfo columnProperty, object tableEntry, XElement subElement)
        {
            // An empty element sets null, which leaves the default value for non-nullable types.
            if (string.IsNullOrEmpty(subElement.Value))
            {
                columnProperty.SetValue(tableEntry, null);
            }
            else
            {
                if (columnProperty.PropertyType == typeof(DateTime))
                {
                    DateTime valueAsDateTime;
                    // Parsed dates are converted to UTC; an unparsable date becomes
                    // default(DateTime).
                    columnProperty.SetValue(tableEntry, (DateTime.TryParse(subElement.Value, out valueAsDateTime)) ? (Extensions.ToUtc(valueAsDateTime)) : default(DateTime));
                }

                else if (columnProperty.PropertyType == typeof(int) || columnProperty.PropertyType == typeof(int?))
                {
                    // Unparsable numbers become 0 instead of failing the row.
                    var isNumeric = int.TryParse(subElement.Value, out var value);

                    // The fallback 0 sits in the same conditional as the parsed int, so a boxed
                    // int is assigned either way.
                    columnProperty.SetValue(tableEntry, isNumeric ? value : 0);
                }
                else if (columnProperty.PropertyType == typeof(bool) || columnProperty.PropertyType == typeof(bool?))
                {
                    // Booleans accept "true"/"false" or a number, where any nonzero value is true.
                    // For example, "1" gives true and "0" or "abc" give false.
                    var isParsed = bool.TryParse(subElement.Value, out var value);
                    if (!isParsed)
                    {
                        // Wert kann auch als Zahl kommen
                        isParsed = int.TryParse(subElement.Value, out var valueFromInt);

                        if (isParsed)
                        {
                            // Convert.ToBoolean gives true for any nonzero int, including negative
                            // values.
                            value = Convert.ToBoolean(valueFromInt);
                        }
                    }

                    columnProperty.SetValue(tableEntry, isParsed && value);
                }
                else if (columnProperty.PropertyType == typeof(byte[]) || columnProperty.PropertyType == typeof(byte?[]))
                {
                    // Byte columns are expected to be Base64, and invalid text throws a
                    // FormatException.
                    columnProperty.SetValue(tableEntry, Convert.FromBase64String(subElement.Value));
                }
                else if (columnProperty.PropertyType == typeof(decimal) || columnProperty.PropertyType == typeof(decimal?))
                {
                    var isNumeric = decimal.TryParse(subElement.Value, out var value);

                    // The literal 0 converts to decimal inside the conditional, so this branch
                    // always passes a boxed decimal, which a decimal? property also accepts.
                    columnProperty.SetValue(tableEntry, isNumeric ? value : 0);
                }
                else if (columnProperty.PropertyType == typeof(float) || columnProperty.PropertyType == typeof(float?))
                {
                    var isNumeric = float.TryParse(subElement.Value, out var value);

                    columnProperty.SetValue(tableEntry, isNumeric ? value : (float)0);
                }
                else if (columnProperty.PropertyType == typeof(short) || columnProperty.PropertyType == typeof(short?))
                {
                    var isNumeric = short.TryParse(subElement.Value, out var value);

                    columnProperty.SetValue(tableEntry, isNumeric ? value : (short)0);
                }
                else if (columnProperty.PropertyType == typeof(double) || columnProperty.PropertyType == typeof(double?))
                {
                    var isNumeric = double.TryParse(subElement.Value, out var value);

                    columnProperty.SetValue(tableEntry, isNumeric ? value : (double)0);
                }
                else if (columnProperty.PropertyType == typeof(Guid) || columnProperty.PropertyType == typeof(Guid?))
                {
                    var isGuid = Guid.TryParse(subElement.Value, out var value);

                    // new Guid() equals Guid.Empty, which is what unparsable text gets.
                    columnProperty.SetValue(tableEntry, isGuid ? value : new Guid());
                }
                else if (columnProperty.PropertyType == typeof(long) || columnProperty.PropertyType == typeof(long?))
                {
                    var isNumeric = long.TryParse(subElement.Value, out var value);

                    // As with decimal, the literal 0 becomes a long in the conditional.
                    columnProperty.SetValue(tableEntry, isNumeric ? value : 0);
                }
                else
                {
                    // Any type not listed above is set as the raw string and must therefore be a
                    // string property.
                    columnProperty.SetValue(tableEntry, subElement.Value);
                }
            }
        }

        /// <summary>
        /// Collects the ID values of every table export in the folder. It walks the table-type
        /// list, not the XML file-name list used by LoadTablesFromXml, so a file is found here only
        /// when it is named after its type. The folder is deleted afterwards when deleteFolder is
        /// true.
        /// </summary>
        private List<TableIDs> LoadIDsFromXml(string xmlFolder, bool deleteFolder = true)
        {
            var tables = new List<TableIDs>();

            for (var i = 0; i < Constants.TortenixTableOrder.Count; i++)
            {
                var xmlFile = Constants.TortenixTableOrder[i];

                var path = xmlFolder + "/" + xmlFile + ".xml";
                if (File.Exists(path))
                {
                    var ids = this.ConvertXmlToIDs(xmlFolder, xmlFile);

                    // Type.GetType gives null for an unknown name; the TableIDs entry is still
                    // added with that null type.
                    var type = Type.GetType("Tortenix.Core.Database.Tables." + xmlFile + ",Tortenix.Core");

                    tables.Add(new TableIDs(ids, new TableDesciption(xmlFile, type)));
                }
            }

            if (Directory.Exists(xmlFolder) & deleteFolder)
            {
                try
                {
                    foreach (string file in Directory.GetFiles(xmlFolder))
                    {
                        File.Delete(file);
                    }

                    Directory.Delete(xmlFolder);
                }
                catch (Exception ex)
                {
                    // The delete error goes into the shared result, and TaskResultHandling below
                    // hands it to the exception handler.
                    this.taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.ErrorWhileDeletingFile, ex, $"Fehler beim Löschen von Verzeichnis: {xmlFolder}{'\n'}");
                }
            }

            // Runs on every call, so whatever the shared result held, including errors from the
            // current sync, is handed to the exception handler and replaced.
            this.TaskResultHandling();
            return tables;
        }

        /// <summary>
        /// This result is shared by the whole service and written by several methods. It is
        /// replaced with a fresh instance in TaskResultHandling and when a sync starts.
        /// </summary>
        private TaskResult<bool> taskResult = new TaskResult<bool>();

        /// <summary>
        /// This hands the shared result to the exception handler, which may show a message box, and
        /// then resets it. Anything set before this call is consumed here.
        /// </summary>
        private void TaskResultHandling(bool printException = false, bool showMessgeBox = true, bool confirm = false, Action okClicked = null, Action cancelClicked = null, bool rethrowException = false)
        {
            Mvx.IoCProvider.Resolve<IExceptionHandler>().TaskResultHandling((TaskResult<object>)this.taskResult, printException, showMessgeBox, confirm, okClicked, cancelClicked, rethrowException);
            // After this, later code sees a fresh result with no error.
            this.taskResult = new TaskResult<bool>();
        }

        /// <summary>
        /// Reads the ID child of each data element in one XML export and skips elements without
        /// one. XDocument.Load throws for a missing file, but LoadIDsFromXml calls this only after
        /// File.Exists.
        /// </summary>
        private List<long> ConvertXmlToIDs(string folderName, string tableName)
        {
            List<long> ids = null;

            var xmlPath = folderName + "/" + tableName + ".xml";

            XDocument xmlDoc = XDocument.Load(xmlPath);
            ids = new List<long>();

            if (xmlDoc.Root != null)
            {
                foreach (var d in xmlDoc.Root.Nodes())
                {
                    var dataTable = d as XElement;

                    if (dataTable != null && dataTable.HasElements)
                    {
                        // Only a child named exactly "ID" is read. long.Parse throws if its value
                        // is not an integer.
                        var id = dataTable.Elements().FirstOrDefault(x => x.Name == "ID");

                        if (id != null)
                        {
                            ids.Add(long.Parse(id.Value));
                        }
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// Each call publishes the same message instance. nextStep false updates the text without
        /// advancing the step count.
        /// </summary>
        private void UpdateProgress(string message = "", bool nextStep = true, string state = "")
        {
            // The message is changed and published as the same object each time, so a subscriber
            // that keeps a reference sees the later values.
            this.progressChangedMessage.IncreaseProgress(message, nextStep, state);
            this.messenger.Publish(this.progressChangedMessage);
        }

        /// <summary>
        /// Checks a two-factor code for the given site and user. The client's result replaces the
        /// local one, and exceptions such as the timeout become NoConnection with a null result.
        /// </summary>
        public async Task<TaskResult<GetCheckBenutzerResponse>> Check2FACode(string website,string username,string password,string fACode)
        {
            var taskResult = new TaskResult<GetCheckBenutzerResponse>();

            try
            {
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutDuration)))
                {
                    taskResult = await Mvx.IoCProvider.Resolve<ISyncClientService>().Check2FACode(
                        website,username, password,fACode, cts.Token);

                    // As with the login check, a transport success with LoginOk false becomes
                    // UserLoginFailed.
                    if (taskResult.Success && !taskResult.Result.LoginOk)
                    {
                        taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.UserLoginFailed);
                    }
                }
            }
            catch (Exception ex)
            {
                taskResult.SetError(Tortenix.Core.Utils.Enums.ErrorCode.NoConnection, ex);
                taskResult.SetResult(null, false, null);
            }

            return taskResult;
        }
    }
}
