/*
 * Backs the sync screen that downloads master data from the server for the current local user. The
 * start command first checks and stores the server version. SyncMasterData then verifies the
 * credentials, switches to a temporary database and runs the download. On success it adopts the
 * new database; otherwise it switches back to the user's existing one.
 * AppSettings.LastSyncCompleted is cleared before the download and set again only on success.
 * IsSyncing and ButtonsEnabled bracket each run, which then broadcasts SyncExecutedMessage on
 * success and raises SyncFinished in every case, while an UpdateLanguageMessage subscription
 * refreshes the data until OnClose removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Plugin.Connectivity;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Network.Synchronization.ServerModels;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using Tortenix.Core.Utils.Settings;

namespace Tortenix.Core.ViewModels
{
    public class SyncViewModel : BaseSyncViewModel<SyncModel>
    {
        #region Fields
        /// <summary>
        /// Whether the offline-checklist option may be offered; computed in the constructor from
        /// the app type and the server version.
        /// </summary>
        bool activateSyncOfflineChecklisten = false;
        /// <summary>
        /// Server address used by the sync; it starts as the user's stored ServerUrl, and a
        /// differing value makes the next sync a full one.
        /// </summary>
        string serverUrl;
        bool syncOfflineChecklisten;
        bool buttonsEnabled;
        DateTime lastSync;

        MvxCommand startSyncMasterDataCommand;

        /// <summary>
        /// Held so OnClose can remove the language subscription made in the constructor.
        /// </summary>
        readonly MvxSubscriptionToken mvxUpdateDataToken;

        readonly IMvxNavigationService _navigationService;
        #endregion

        #region Properties

        #region Texts
        public String NavigationBarTitle => GetText("SyncView_NavigationBarTitle");
        public String ChkBoxSyncOfflinePlTitle => GetText("SyncView_ChkBoxSyncOfflinePlTitle");
        public String AppClosingText => GetText("Dialog_AppClosingHint");
        public String LastSyncText => GetText("LastSyncText");
        public String SyncCancleQuestionText => GetText("DialogSyncCancelQuestion");
        public String SyncCancleQuestionTitle => GetText("SyncCancleQuestionTitle");

        public bool ActivateSyncOfflineChecklisten
        {
            get => activateSyncOfflineChecklisten;
            set { if (activateSyncOfflineChecklisten != value) { activateSyncOfflineChecklisten = value; RaisePropertyChanged(() => ActivateSyncOfflineChecklisten); } }
        }
        public string ServerUrl
        {
            get => serverUrl; 
            set { if (serverUrl == null || !serverUrl.Equals(value)) { serverUrl = value; RaisePropertyChanged(() => ServerUrl); } } 
        }

        public bool SyncOfflineChecklisten { get { return syncOfflineChecklisten; } set { if (syncOfflineChecklisten != value) { syncOfflineChecklisten = value; RaisePropertyChanged(() => SyncOfflineChecklisten); } } }
        public String SyncButtonText => GetText("SyncView_SyncButton");

        public bool ButtonsEnabled { get { return buttonsEnabled; } set { if (buttonsEnabled != value) { buttonsEnabled = value; RaisePropertyChanged(() => ButtonsEnabled); } } }

        public DateTime LastSync
        { 
            get {
                // The getter reads LetzteSync from the current user's sync record on every access,
                // so raising LastSync after a sync makes the view show the newly written time.
                var databaseService = Mvx.IoCProvider.Resolve<IDatabaseService>();
                var currentUser = Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser;
                return databaseService.GetSyncById(currentUser.IdSync).LetzteSync ; }
            set { lastSync = value; RaisePropertyChanged(() => LastSync); }
        }
        #endregion
        #region Events

        public event EventHandler SyncFinished;
        #endregion

        #region Commands

        public ICommand StartSyncMasterDataCommand                        
        {
            get
            {
                startSyncMasterDataCommand = startSyncMasterDataCommand ?? new MvxCommand(OnStartSyncMasterData);
                return startSyncMasterDataCommand;
            }
        }
        
        #endregion

        public String NoText => GetText("Button_No");
        public String YesText => GetText("Button_Yes");
        #endregion


        #region Constructor
        public SyncViewModel(IMvxNavigationService navigationService)
        {
            
            this._navigationService = navigationService;
            // Language changes rerun UpdateData so the texts follow the new captions.
            mvxUpdateDataToken = Subscribe<UpdateLanguageMessage>(OnUpdateData);
            User = Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser;
            // Copied from the user, so fullSync stays false until ServerUrl is changed to another
            // address.
            serverUrl = User.ServerUrl;
            
            syncOfflineChecklisten = false;
            ButtonsEnabled = true;

            // Version comparison is component by component; outside the container app the option
            // is allowed regardless of the server version.
            activateSyncOfflineChecklisten = !Constants.IsContainerApp || AppSettings.ServerVersion >= new Version("5.0.1.9");
        }
        #endregion

        #region Events 

        void OnUpdateData(UpdateLanguageMessage message)
        {
            UpdateData();
        }
        #region OnClose
        public override void OnClose()
        {
            Unsubscribe<UpdateLanguageMessage>(mvxUpdateDataToken);
            base.OnClose();
        }
        #endregion
        #endregion

        #region Voids

        #region SyncMasterData
        protected async Task<bool> SyncMasterData()
        {
            // Progress and task result are reset at the start of each run, including runs started
            // by the retry delegate below.
            SyncProgress = 0;
            GenerateNewTaskResult<bool>();

            // A fresh cancellation source for each run; its token is passed to the download and
            // checked again afterwards.
            CancellationSource = new CancellationTokenSource();
            if (CrossConnectivity.Current.IsConnected)
            {
                // A URL other than the user's stored one means a full sync: the temporary database
                // is recreated and fullSync is passed to the download.
                var fullSync = (serverUrl.Equals(User.ServerUrl) == false);

                // Credentials are checked against the chosen URL before any database is switched.
                taskResult = await Checkuser(serverUrl, User.Name, User.Password);

                if (taskResult.Result != null && ((GetCheckBenutzerResponse)taskResult.Result).LoginOk)
                {
                    // The download is written into a temporary database; the user's own database
                    // is replaced only through ChangeDatabase on success.
                    var tempPath = CreateTempDatabase();
                    DbManager.SwitchDatabase(tempPath);
                    if (fullSync)
                    {
                        DeleteDbAndCreateNew();
                    }

                    // Cleared before downloading so an interrupted run leaves the flag false.
                    AppSettings.LastSyncCompleted = false;

                    taskResult = await SyncService.GetMasterDataFromServerAsync(User.Name, User.Password, syncOfflineChecklisten, fullSync, CancellationSource.Token);

                    // Success needs both a successful download and no cancellation; a cancel that
                    // arrives after a finished download still discards the result.
                    if (taskResult.Success && !CancellationSource.Token.IsCancellationRequested)
                    {
                        AppSettings.LastSyncCompleted = true;
                        taskResult.SetResult(true);
                        ChangeDatabase();
                    }
                    else
                    {
                        AppSettings.LastSyncCompleted = false;

                        // Switches back to the current user's own database path, so the temporary
                        // database is no longer used.
                        DbManager.SwitchDatabase(Mvx.IoCProvider.Resolve<IFileService>().GetCurrentUserTortenixDatabasePath(Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.ID));

                        if (CancellationSource.IsCancellationRequested)
                        {
                            taskResult.SetError(ErrorCode.SYNC_CANCELED, "", "");
                        }
                    }
                }
                else if (taskResult != null && taskResult.ErrorCode != ErrorCode.INVALID_USER && taskResult.ErrorCode != ErrorCode.METHOD_NOT_FOUND && taskResult.ErrorCode != ErrorCode.SERVER_COMMUNICATION_ERROR && taskResult.ErrorCode != ErrorCode.TASK_TIMEOUT)
                {
                    // Reached when the login check fails with an error other than INVALID_USER,
                    // METHOD_NOT_FOUND, SERVER_COMMUNICATION_ERROR or TASK_TIMEOUT; those four
                    // keep their own code and anything else is reported as an invalid server URL.
                    taskResult.SetError(ErrorCode.INVALID_SERVER_URL, "", "");
                }
            }
            else
            {
                taskResult.SetError(ErrorCode.NETWORK_CONNNECTION_FAILED, "", "");
            }

            // Read before TaskResultHandling, so the return value reflects this run and not a
            // later one started by the retry delegate.
            var success = taskResult.Success;

            // The third argument is true only for SYNC_ERROR, and the delegate reruns the whole
            // SyncMasterData sequence.
            TaskResultHandling(false, true, taskResult != null && taskResult.ErrorCode == ErrorCode.SYNC_ERROR, async () => { await SyncMasterData(); }, null, false);
            return success;
        }
        #endregion

        #region OnStartSyncMasterData
        protected async void OnStartSyncMasterData()
        {
            var flagNewVersion = false;
            // A second start while a sync is running returns immediately without touching the
            // buttons.
            if (IsSyncing)
            {
                return;
            }

            ButtonsEnabled = false;
            IsSyncing = true;

            // The version is checked against the screen's current serverUrl, which may differ from
            // the user's stored address.
            var taskResultCheckServerVersion = await Mvx.IoCProvider.Resolve<ISyncManagerService>().CheckServerVersion(serverUrl);
            if (taskResultCheckServerVersion.Success)
            {
                if (AppSettings.ServerVersion != taskResultCheckServerVersion.Result)
                {
                    // Remembered so that the unsupported-version alert below appears only when the
                    // version changed in this run.
                    flagNewVersion = true;
                }
                AppSettings.ServerVersion = taskResultCheckServerVersion.Result;
            }
            else
            {
                Exception ex = new Exception("Couldn't connect to Server");
                ex.Data.Add("Server URL", serverUrl);
                // A failed version check is only logged together with the URL; the sync still
                // proceeds.
                Mvx.IoCProvider.Resolve<IExceptionHandler>().LogException(ex);
            }

            if (await SyncMasterData())
            {
                // The overview reloads and shows the checklists the sync left out.
                FireMessage(new SyncExecutedMessage(this));
                // Because the getter reads the database, this notification shows the time the sync
                // just recorded.
                RaisePropertyChanged(() => LastSync);
            }

            // Raised after every attempt, successful or not.
            SyncFinished?.Invoke(this, EventArgs.Empty);

            ButtonsEnabled = true;
            IsSyncing = false;
            
            if (flagNewVersion && new Version(AppSettings.ServerVersion.Major, AppSettings.ServerVersion.Minor, AppSettings.ServerVersion.Build) > Constants.SupportedServerVersion)
            {
                UserDialogs.Instance.Alert(GetText("Dialog_ServerVersionNotFullySuported"));
            }
        }
        #endregion

        #region Overrides
        protected async override void OnBackPressed()
        {
            // Base back handling runs first, then the view is closed through the navigation
            // service.
            base.OnBackPressed();
            await _navigationService.Close(this);
        }
        #endregion

        #endregion
    }
}
