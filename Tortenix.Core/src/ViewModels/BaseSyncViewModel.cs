/*
 * Base view model for screens that run a server synchronisation. The constructor resolves the
 * file, database and sync services and subscribes to SyncProgressChanged messages. While IsSyncing
 * is true, SyncStatusChanged turns each message into a status line and a percentage. Cancelling
 * works through CancellationSource, which derived classes must create before CancelSynchronisation
 * can have any effect. Checkuser validates credentials and stores the server URL.
 * CreateTempDatabase and ChangeDatabase form a pair: the first copies the user's live database to
 * the backup path, and the second copies the backup back over the live file, switches DbManager to
 * it and removes the backup.
 */
using MvvmCross;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Captions;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Network.Synchronization.ServerModels;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Settings;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Tortenix.Core.ViewModels
{
    public class BaseSyncViewModel<TModel> : BaseTortenixViewModel<TModel, object>
        where TModel : class
    {
        #region Variables

        private bool isValidatingUserData = false;
        protected bool isSyncing = false;
        protected string syncStatus;
        protected int syncProgress = 0;
        private MvxCommand cancleSync;
        protected IDatabaseService DbManager;
        protected CancellationTokenSource CancellationSource;
        protected ISyncManagerService SyncService;
        /// <summary>
        /// Kept in a field because the MvvmCross messenger drops a subscription once its token is
        /// garbage collected.
        /// </summary>
        protected readonly MvxSubscriptionToken MvxSubscription;
        protected IFileService fileService;

        #endregion Variables

        #region Properties

        public bool IsValidatingUserData
        {
            get { return isValidatingUserData; }
            set
            {
                if (isValidatingUserData != value)
                {
                    isValidatingUserData = value;
                    RaisePropertyChanged(() => IsValidatingUserData);
                }
            }
        }

        public bool IsSyncing
        {
            get { return isSyncing; }
            set
            {
                if (isSyncing != value)
                {
                    isSyncing = value;
                    // Clearing the status and progress when a sync ends means the next sync starts
                    // from an empty text and 0 %. Both clearing notifications are raised before
                    // the one for IsSyncing.
                    if (!isSyncing)
                    {
                        SyncStatus = "";
                        SyncProgress = 0;
                    }
                    RaisePropertyChanged(() => IsSyncing);
                }
            }
        }

        public string SyncStatus
        {
            get { return syncStatus; }
            set
            {
                // While the current value is null, any assignment raises a change, including
                // assigning null again.
                if (syncStatus == null || !(syncStatus.Equals(value)))
                {
                    syncStatus = value;
                    RaisePropertyChanged(() => SyncStatus);
                }
            }
        }

        public string SyncPopUpTitle
        {
            get { return this.GetText("SyncView_PopUpTitle"); }
        }

        public string SyncCancledText
        {
            get { return this.GetText("Error_SyncCanceled"); }
        }

        public int SyncProgress
        {
            get
            {
                return syncProgress;
            }
            set
            {
                if (syncProgress != value)
                {
                    syncProgress = value;
                    RaisePropertyChanged(() => SyncProgress);
                }
            }
        }

        public ICommand CancleSync
        {
            get
            {
                // Created lazily on first access, then the same instance is reused.
                cancleSync = cancleSync ?? new MvxCommand(CancelSynchronisation);
                return cancleSync;
            }
        }

        public LocalUser User { get; protected set; }

        #endregion Properties

        public BaseSyncViewModel() : base()
        {
            fileService = Mvx.IoCProvider.Resolve<IFileService>();
            User = new LocalUser();
            DbManager = Mvx.IoCProvider.Resolve<IDatabaseService>();
            SyncService = Mvx.IoCProvider.Resolve<ISyncManagerService>();
            // Messages are received for the whole lifetime of the view model. SyncStatusChanged
            // ignores them unless IsSyncing is true.
            MvxSubscription = this.Subscribe<SyncProgressChanged>(SyncStatusChanged);
        }

        #region Methods

        public virtual void CancelSynchronisation()
        {
            // Does nothing when no sync is running or when no CancellationSource has been created
            // yet.
            if (isSyncing && CancellationSource != null)
            {
                CancellationSource.Cancel();
            }
        }

        protected void SyncStatusChanged(SyncProgressChanged message)
        {
            if (IsSyncing)
            {
                string step = "";
                // Only steps from 1 to the caption array length get a caption. Outside that range
                // the step text stays empty, but the status line is still built.
                if (message.Step >= 1 && message.Step <= DialogCaptions.Dialog_SyncProgress.Length)
                {
                    // For a container app talking to a server at or below this version, steps
                    // above 10 index the captions by Step rather than Step - 1. For example, with
                    // 12 captions, Step 11 uses index 11, and Step 12 would be out of range, so it
                    // yields an empty text.
                    if (message.Step > 10 && Constants.IsContainerApp && AppSettings.ServerVersion <= new Version("5.0.1.55"))
                    {
                        step = !string.IsNullOrEmpty(message.State) ? message.State : (message.Step < DialogCaptions.Dialog_SyncProgress.Length ? GetText(DialogCaptions.Dialog_SyncProgress[(int)message.Step]) : "");
                    }
                    else
                    {
                        // The normal mapping is Step 1 to index 0. A non-empty State from the
                        // message always takes priority over the caption.
                        step = !string.IsNullOrEmpty(message.State) ? message.State : GetText(DialogCaptions.Dialog_SyncProgress[(int)message.Step - 1]);
                    }
                }
                // Example: Step 3, MaxSteps 12, step text "A" and Message "B" give "3/12: A", a
                // line break, then "B".
                SyncStatus = message.Step.ToString() + "/" + message.MaxSteps.ToString() + ": " + step + "\n" + message.Message;
                // Progress is divided by MaxProgress before scaling to 100, then converted to an
                // int for the progress bar.
                var per = (message.Progress / message.MaxProgress) * 100;
                SyncProgress = Convert.ToInt32(per);
            }
        }

        protected override void OnBackPressed()
        {
            if (isSyncing)
            {
                // While syncing, a back press never navigates. After a Yes in the confirmation
                // dialog it only requests cancellation; a No leaves the sync running.
                Task.Run(async () =>
                    {
                        var confirmed = await UserDialogs.Instance.ConfirmAsync(
                            message: GetText("DialogSyncCancelQuestion"),
                            title: GetText("SyncCancleQuestionTitle"),
                            okText: GetText("Button_Yes"),
                            cancelText: GetText("Button_No"));

                        if (confirmed)
                        {
                            CancelSynchronisation();
                        }
                    });
            }
            else
            {
                base.OnBackPressed();
            }
        }

        protected async Task<TaskResult<GetCheckBenutzerResponse>> Checkuser(string serverUrl, string userName, string password)
        {
            // The result is stored in the shared taskResult so that TaskResultHandling can report
            // a failure afterwards.
            var taskResultRespurces = await SyncService.ValidateUserDataAsync(serverUrl, userName, password);
            taskResult = (TaskResult<object>)taskResultRespurces;
            // A null Result covers a failed call. Only a response with LoginOk set counts as a
            // successful login.
            if (taskResult.Result != null && ((GetCheckBenutzerResponse)taskResult.Result).LoginOk)
            {
                User.ServerUrl = serverUrl;
                // The URL is persisted both in the app settings and in the local user row.
                AppSettings.ServerUrl = User.ServerUrl;
                DbManager.UpdateLocalUser(User);
                // The forced password change option is written only outside the container app, or
                // when the server is newer than this version.
                if (!Constants.IsContainerApp || AppSettings.ServerVersion > new Version("5.0.1.14"))
                {
                    DbManager.SetOptionenWebPos("PasswortAenderungsZwang", ((GetCheckBenutzerResponse)taskResult.Result).PasswortAenderungsZwang, (int)Enumerables.OptionenWebPosTypen.Systemeinstellung);
                }
            }
            else
            {
                // On failure the validating flag is reset and the loading dialog hidden. On
                // success both are left for the caller to end.
                IsValidatingUserData = false;
                UserDialogs.Instance.HideLoading();
            }
            return (TaskResult<GetCheckBenutzerResponse>)taskResult;
        }

        protected string CreateTempDatabase()
        {
            // On Windows Phone any old backup is not deleted before copying.
            if (!Constants.IsWindowsPhone)
            {
                fileService.DeleteFile(fileService.GetCurrentUserBackupTortenixDatabasePath(User.ID));
            }

            // Returns the backup path so the caller can open the copy.
            var destination = fileService.GetCurrentUserBackupTortenixDatabasePath(User.ID);

            fileService.CopyFile(fileService.GetCurrentUserTortenixDatabasePath(User.ID), destination);

            return destination;
        }

        protected void ChangeDatabase()
        {
            var source = fileService.GetCurrentUserBackupTortenixDatabasePath(User.ID);
            var destiantion = fileService.GetCurrentUserTortenixDatabasePath(User.ID);
            // The live file is replaced by the backup, DbManager is switched to it, and then the
            // backup is removed. The deletes are skipped on Windows Phone.
            if (!Constants.IsWindowsPhone)
            {
                fileService.DeleteFile(destiantion);
            }
            fileService.CopyFile(source, destiantion);
            DbManager.SwitchDatabase(destiantion);
            if (!Constants.IsWindowsPhone)
            {
                fileService.DeleteFile(source);
            }
        }

        protected void DeleteDbAndCreateNew()
        {
            // Removes the user's live database file and lets DbManager create a new one for the
            // same user ID.
            fileService.DeleteFile(fileService.GetCurrentUserTortenixDatabasePath(User.ID));
            DbManager.InitLocalTortenixDatabase(User.ID, User);
        }
        #endregion
    }
}
