/*
 * Backs an information screen that shows the app name and version, the server version and the
 * error log folder. It also offers three actions: send the collected error logs, open the privacy
 * notice, and throw a division-by-zero exception. The constructor builds the model and decides
 * which buttons are visible. It also keeps the send-logs button in step with the exception
 * handler's log collection. UpdateData later copies the display values into bindable properties
 * from the model, AppSettings and resolved services. Commands are created lazily and forward to
 * the handler methods, and a back press closes the view through the navigation service.
 */
using System;
using System.Windows.Input;
using MvvmCross.Commands;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using MvvmCross.Navigation;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Settings;
using MvvmCross;

namespace Tortenix.Core.ViewModels
{
    public class InfoViewModel : BaseTortenixViewModel<InfoModel, object>
    {
        #region Fields
        string appVersion;
        string appName;
        string serverVersion;
        string errorLogDirectory;
        bool isBtnSendErrorLogsVisible;
        bool isBtnCreateErrorVisible;

        MvxCommand createError;
        MvxCommand sendErrorLogs;
        MvxCommand showPrivacyNotice;

        readonly IMvxNavigationService _navigationService;
        #endregion

        #region Properties
        #region Text Properties
        public String NavigationBarTitle => GetText("InfoView_NavigationBarTitle");

        public string AppVersion
        {
            get => appVersion;
            set
            {
                // Notifies only when the value actually differs; the null check lets the first
                // assignment through without calling Equals on a null field, so assigning the same
                // string twice raises one notification.
                if (appVersion == null || !appVersion.Equals(value))
                {
                    appVersion = value;
                    RaisePropertyChanged(() => AppVersion);
                }
            }
        }
        public string AppName
        {
            get => appName;
            set
            {
                if (appName == null || !appName.Equals(value))
                {
                    appName = value;
                    RaisePropertyChanged(() => AppName);
                }
            }
        }
        public string ServerVersion
        {
            get => serverVersion;
            set
            {
                if (serverVersion == null || !serverVersion.Equals(value))
                {
                    serverVersion = value;
                    RaisePropertyChanged(() => ServerVersion);
                }
            }
        }
        public string ErrorLogDirectory
        {
            get => errorLogDirectory;
            set
            {
                if (errorLogDirectory == null || !errorLogDirectory.Equals(value))
                {
                    errorLogDirectory = value;
                    RaisePropertyChanged(() => ErrorLogDirectory);
                }
            }
        }

        public string AppVersionTitle => GetText("InfoView_AppVersionLabel");
        public string AppNameTitle => GetText("InfoView_AppNameLabel");
        public string ServerVersionTitle => GetText("InfoView_ServerVersionLabel");
        public string ErrorLogDirectoryTitle => GetText("InfoView_ErrorLogDirectoryLabel");
        public string ErrorLogTitle => GetText("InfoView_ErrorLogLabel");
        public string CreateErrorTitle => GetText("InfoView_CreateErrorLabel");
        public string PrivacyNoticeBtnTitle=> GetText("LoginView_PrivacyNoticeBtnTitle");
        #endregion

        public bool IsBtnSendErrorLogsVisible
        {
            get { return isBtnSendErrorLogsVisible; }
            // Unchanged values are ignored, so the CollectionChanged handler in the constructor
            // can assign on every change without flooding the view with notifications.
            set { if (isBtnSendErrorLogsVisible != value) { isBtnSendErrorLogsVisible = value; RaisePropertyChanged(() => IsBtnSendErrorLogsVisible);} }
        }
        public bool IsBtnCreateErrorVisible
        {
            get { return isBtnCreateErrorVisible; }
            set { if (isBtnCreateErrorVisible != value) { isBtnCreateErrorVisible = value; RaisePropertyChanged(() => IsBtnCreateErrorVisible);} }
        }

        #region Commands

        public ICommand CreateError
        {
            get
            {
                // Created on first access and cached, so every binding reads the same command
                // instance.
                createError = createError ?? new MvxCommand(OnCreateError);
                return createError;
            }
        }

        public ICommand SendErrorLogs
        {
            get
            {
                sendErrorLogs = sendErrorLogs ?? new MvxCommand(OnSendErrorLogs);
                return sendErrorLogs;
            }
        }

        public ICommand ShowPrivacyNotice
        {
            get
            {
                showPrivacyNotice = showPrivacyNotice ?? new MvxCommand(OnShowPrivacyNotice);
                return showPrivacyNotice;
            }
        }
        #endregion
        #endregion

        public InfoViewModel(IMvxNavigationService navigationService)
        {
            this._navigationService = navigationService; 
            // The model is built once here; UpdateData reads AppVersion from it later.
            Model = DataService.CreateInfoModel();

            // Looks up the SyAnm record referenced by the current local user; its Aname decides
            // whether the error-creating button is offered.
            var currentOrganisation = Mvx.IoCProvider.Resolve<IDatabaseService>().GetSyAnmById(Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.IDSyAnm);
            if (currentOrganisation == null)
            {
                Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("User ist null in InfoViewModel InfoViewModel() InitialSyncComplete = " + Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.InitialSyncComplete, "", Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.Name);
                // The backing field is written directly, so no change notification is raised
                // during construction.
                isBtnCreateErrorVisible = false;
            }
            else
            {
                // Lowercasing makes the match case-insensitive, so "System" or "SYSTEM" also show
                // the button, while any other name hides it.
                isBtnCreateErrorVisible = currentOrganisation.Aname.ToLower() == "system";
            }


            IsBtnSendErrorLogsVisible = Mvx.IoCProvider.Resolve<IExceptionHandler>().ErrorLogs.Count > 0;
            // Re-evaluated on every change to the log collection, so the button appears when the
            // first log arrives and disappears once the collection is emptied.
            Mvx.IoCProvider.Resolve<IExceptionHandler>().ErrorLogs.CollectionChanged += (sender, args) =>
            {
                IsBtnSendErrorLogsVisible = Mvx.IoCProvider.Resolve<IExceptionHandler>().ErrorLogs.Count > 0;
            };
        }

        #region Events

        #region UpdateData
        /// <summary>
        /// Updates the Data in the View
        /// </summary>
        public override void UpdateData()
        {
            AppVersion = Model.AppVersion;
            ServerVersion = AppSettings.ServerVersion.ToString();
            AppName = Mvx.IoCProvider.Resolve<IAppService>().AppTitle;
            ErrorLogDirectory = Mvx.IoCProvider.Resolve<IFileService>().LoggingDirectoryPath;
        }
        #endregion

        #region Send(Send error logs)
        public void OnSendErrorLogs()
        {
            // Sending is left entirely to the exception handler; this view model only forwards the
            // command.
            Mvx.IoCProvider.Resolve<IExceptionHandler>().OnSendErrorLogs();
        }
        #endregion

        #region Create Error (nur bei 'system' user)
        void OnCreateError()
        {
            // Integer division by zero throws DivideByZeroException at runtime, so the assignment
            // never completes; the button bound to this is visible only for the "system"
            // organisation.
            var value = 0;
            value = 1/value;
        }
        #endregion

        public void OnShowPrivacyNotice() 
        {
            // Opens the privacy notice on top of this screen; this view model stays open
            // underneath.
            _navigationService.Navigate<PrivacyNoticeViewModel>();
        }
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
