using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.Plugin.Visibility;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.Fingerprint;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Network.Synchronization.ServerModels;
using Tortenix.Core.Presenter;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.UI;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using Tortenix.Core.Utils.Settings;
using System;
using System.Collections.Specialized;
using System.Dynamic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Tortenix.Core.ViewModels
{
    /// <summary>
    /// Login screen: it checks credentials against the local user store and the server, asks for a
    /// Google Authenticator code when the server requires it, runs the first sync, checks whether
    /// the password must be changed, and offers biometric login.
    /// </summary>
    public class LoginViewModel : BaseSyncViewModel<LoginModel>
    {
        bool websiteInputEnabled;
        bool isServerUrlVisible;
        bool isResetPasswordVisible;
        bool isBtnSendErrorLogsVisible;
        bool syncOfflineChecklisten;
        bool userDataValid;
        Version serverVersion;
        bool buttonsEnabled;
        MvxCommand validateUser;
        MvxCommand resetPassword;
        MvxCommand sendErrorLogs;
        MvxCommand showPrivacyNotice;
        bool redirectToRoot;
        bool biometricCancelled;

        private readonly IMvxNavigationService _navigationService;
        bool redirectToSetNewPWD;

        public bool WebsiteInputEnabled
        {
            get => websiteInputEnabled;
            set
            {
                if (websiteInputEnabled != value)
                {
                    websiteInputEnabled = value;
                    RaisePropertyChanged(() => WebsiteInputEnabled);
                }
            }
        }

        public string AppVersion => Model.AppVersion;

        public string AppTitle => Model.AppTitle;

        public string Title => GetText("LoginView_Title");

        public string AppClosingDialogText => GetText("Dialog_AppClosingHint");

        public string LoginButtonText => GetText("LoginView_LoginButton");

        public string UsernameHintText => GetText("LoginView_UsernameHint");

        public string PasswordHintText => GetText("LoginView_PasswordHint");

        public string ServerUrlHintText => GetText("LoginView_ServerUrlHint");

        public string ResetPasswordText => GetText("LoginView_PasswordResetButton");

        public string ErrorLogTitle => GetText("LoginView_ErrorLogLabel");

        public string PrivacyNoticeBtnTitle => GetText("LoginView_PrivacyNoticeBtnTitle");

        public string CancleButtonText => GetText("Button_Cancle");

        public string ConfirmButtonText => GetText("Button_Confirm");

        public bool IsServerUrlVisible
        {
            get => isServerUrlVisible;
            set
            {
                if (isServerUrlVisible != value)
                {
                    isServerUrlVisible = value;
                    RaisePropertyChanged(() => IsServerUrlVisible);
                }
            }
        }
        public bool IsResetPasswordVisible
        {
            get => isResetPasswordVisible;
            set
            {
                if (isResetPasswordVisible != value)
                {
                    isResetPasswordVisible = value;
                    RaisePropertyChanged(() => IsResetPasswordVisible);
                }
            }
        }

        public bool IsBtnSendErrorLogsVisible
        {
            get => isBtnSendErrorLogsVisible;
            set
            {
                if (isBtnSendErrorLogsVisible != value)
                {
                    isBtnSendErrorLogsVisible = value;
                    RaisePropertyChanged(() => IsBtnSendErrorLogsVisible);
                }
            }
        }

        public bool SyncOfflineChecklisten
        {
            get => syncOfflineChecklisten;
            set
            {
                if (syncOfflineChecklisten != value)
                {
                    syncOfflineChecklisten = value;
                    RaisePropertyChanged(() => SyncOfflineChecklisten);
                }
            }
        }

        public string ServerUrl
        {
            get => User.ServerUrl;
            set
            {
                // A null current value always counts as changed, so the setter assigns and raises
                // even when the new value is also null.
                if ((User.ServerUrl == null) || (!User.ServerUrl.Equals(value)))
                {
                    User.ServerUrl = value;
                    RaisePropertyChanged(() => ServerUrl);
                }
            }
        }

        public string Password
        {
            get => User.Password;
            set
            {
                if ((User.Password == null) || (!User.Password.Equals(value)))
                {
                    User.Password = value;
                    RaisePropertyChanged(() => Password);
                }
            }
        }

        public string UserName
        {
            get => User.Name;
            set
            {
                if ((User.Name == null) || (!User.Name.Equals(value)))
                {
                    User.Name = value;
                    RaisePropertyChanged(() => UserName);
                }
            }
        }

        public bool UserDataValid
        {
            get => userDataValid;
            set
            {
                if (userDataValid != value)
                {
                    userDataValid = value;
                    RaisePropertyChanged(() => UserDataValid);
                }
            }
        }

        public Version ServerVersion
        { 
            get => serverVersion;
            set
            {
                serverVersion = value;
                isResetPasswordVisible = !string.IsNullOrEmpty(AppSettings.ServerUrl) && AppSettings.PasswortZuruecksetzenErlauben == 1 && serverVersion >= new Version("5.0.1.4");

               RaisePropertyChanged(() => ServerVersion);
            }
        }

        public bool ButtonsEnabled
        {
            get => buttonsEnabled;
            set
            {
                if (buttonsEnabled != value)
                {
                    buttonsEnabled = value;
                    RaisePropertyChanged(() => ButtonsEnabled);
                }
            }
        }

        public ICommand ValidateUser
        {
            get
            {
                validateUser = validateUser ?? new MvxCommand(OnValidateUser);
                return validateUser;
            }
        }

        public ICommand ResetPassword
        {
            get
            {
                resetPassword = resetPassword ?? new MvxCommand(OnResetPassword);
                return resetPassword;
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

        /// <summary>
        /// Every read sends a blocking GET to GetServerInfo. No connection, a body that is not
        /// JSON, or a missing "Google2FA" key all give false.
        /// </summary>
        public bool Aktiv2FA
        {
            get
            {
                try
                {
                    var response =  new HttpClient().GetAsync(ServerUrl + "/api/server/GetServerInfo").Result;
                    var Result = response.Content.ReadAsStringAsync().Result;

                    if (((JObject)JsonConvert.DeserializeObject(Result)).TryGetValue("Google2FA", out var aktiv2FA))
                        return aktiv2FA.Value<bool>();
                    else return false;
                }
                catch
                {
                    return false;
                }                
            }
        }

        /// <summary>
        /// Trims the stored name and password before checking. With no connection it returns null
        /// rather than a task, so callers must test for null.
        /// </summary>
        public Task<TaskResult<GetCheckBenutzerResponse>> CheckNutzer()
        {
            GenerateNewTaskResult<GetCheckBenutzerResponse>();

            User.Name = User.Name.Trim();
            User.Password = User.Password.Trim();

            if (CrossConnectivity.Current.IsConnected)
            {
                var task = Task.Run(async () =>
                {
                    return await Checkuser(User.ServerUrl, UserName, Password);
                });

                return task;
            }

            return null;
        }
        public LoginViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
            Model = DataService.CreateLoginModel(false);
            ServerVersion = AppSettings.ServerVersion;
            SyncOfflineChecklisten = false;

            ButtonsEnabled = true;

            // With no saved server URL the URL field is shown and the reset button stays hidden.
            if (string.IsNullOrEmpty(AppSettings.ServerUrl))
            {
                isServerUrlVisible = true;
            }
            else
            {
                isServerUrlVisible = false;

                if (AppSettings.PasswortZuruecksetzenErlauben == 1 && ServerVersion >= new Version("5.0.1.4"))
                {
                    isResetPasswordVisible = true;
                }
                else
                {
                    isResetPasswordVisible = false;
                }
            }
            IsBtnSendErrorLogsVisible = Mvx.IoCProvider.Resolve<IExceptionHandler>().ErrorLogs.Count > 0;
            // Keeps the send-logs button visible exactly while error logs exist.
            Mvx.IoCProvider.Resolve<IExceptionHandler>().ErrorLogs.CollectionChanged += (object sender, NotifyCollectionChangedEventArgs args) =>
            {
                IsBtnSendErrorLogsVisible = Mvx.IoCProvider.Resolve<IExceptionHandler>().ErrorLogs.Count > 0;
            };
        }

        public async void OnValidateUser()
        {
            if (!ButtonsEnabled)
                return;

            bool syncOK = false;
            GenerateNewTaskResult<GetCheckBenutzerResponse>();

            try
            {
                if ((User.Name != null) && (User.Password != null))
                {
                    // IsValidatingUserData keeps a second tap from starting another check while
                    // one is running.
                    if (!IsValidatingUserData)
                    {
                        User.Name = User.Name.Trim();
                        User.Password = User.Password.Trim();

                        UserDialogs.Instance.ShowLoading(GetText("Dialog_ValidateUserData"));

                        UserDataValid = true;
                        IsValidatingUserData = true;

                        if (!IsServerUrlVisible)
                        {
                            // While the URL field is hidden, the saved URL replaces whatever is in
                            // User.ServerUrl.
                            ServerUrl = AppSettings.ServerUrl;
                        }
                        else if (User.ServerUrl != null)
                        {
                            User.ServerUrl = User.ServerUrl.Trim();
                        }

                        TaskResult<Version> checkVersionResult = await Mvx.IoCProvider.Resolve<ISyncManagerService>().CheckServerVersion(User.ServerUrl);

                        // If the version check fails, the earlier ServerVersion stays in use.
                        if (checkVersionResult.Success)
                        {
                            ServerVersion = checkVersionResult.Result;
                            AppSettings.ServerVersion = ServerVersion;
                        }


                        // Looked up by name and password. Null means the user is unknown on this
                        // device or the password differs from the stored one, so the server has to
                        // decide.
                        LocalUser tempUser = DbManager.GetLocalUserByName(User.Name, User.Password);

                        // When the server requires 2FA, even a known local user is checked online.
                        if (tempUser == null || Aktiv2FA)
                        {
                            if (CrossConnectivity.Current.IsConnected)
                            {

                                var checkUserResult = await Checkuser(User.ServerUrl, UserName, Password);
                                taskResult = checkUserResult;
                                if (checkUserResult.Result.LoginOk == true)
                                {
                                    if (Aktiv2FA)
                                    {
                                        string promt = "";
                                        bool wrongCode;

                                        // The code is asked for until the server accepts it. The
                                        // first prompt has no message, and later prompts show the
                                        // wrong-code text. Cancelling throws, and the catch below
                                        // ends the login with OTHER_ERROR.
                                        do
                                        {
                                            PromptResult result = await UserDialogs.Instance.PromptAsync(promt, "", GetText("Button_Next"), "", "Google Authenticator Code", InputType.Number);
                                            if(!result.Ok)
                                            {
                                                IsValidatingUserData = false;
                                                throw new Exception(GetText("Error_2FAAborted"));
                                            }
                                            checkUserResult = await Check2FACode(result.Text);
                                            taskResult = checkUserResult;
                                            wrongCode = checkUserResult.Result.LoginOk == false;
                                            promt = GetText("Error_Wrong2FACode");
                                        }
                                        while(wrongCode);
                                        
                                    }
                                    // A known local user who passed 2FA opens the local database.
                                    // The first sync runs only if it never completed.
                                    if (Aktiv2FA && tempUser != null) 
                                    {
                                        User = DbManager.GetLocalUserByName(User.Name, User.Password);
                                        if (!await DbManager.InitLocalTortenixDatabase(User.ID, User))
                                        {
                                            UserDialogs.Instance.HideLoading();
                                            await UserDialogs.Instance.AlertAsync(GetText("Error_DbUpdate_Message"), GetText("Error_Fehler"));
                                            ButtonsEnabled = true;
                                            IsValidatingUserData = false;
                                            return;
                                        }
                                        SetGlobalCurrentUser();
                                        await _navigationService.ChangePresentation(new ClearHistoryPresentationHint());

                                        if (!tempUser.InitialSyncComplete)
                                        {
                                            UserDialogs.Instance.HideLoading();
                                            syncOK = await StartSync();
                                        }
                                        else
                                        {
                                            syncOK = true;
                                        }

                                        redirectToRoot = true;
                                    }
                                    else
                                    {
                                        // A result of -1 is handled as an already stored user,
                                        // which is read back and opened without a sync. Any other
                                        // id is a new user, who needs the first sync.
                                        User.IDSK = 1;
                                        int id = DbManager.InsertLocalUserIfNotExist(User);
                                        if (id == -1)
                                        {
                                            User = DbManager.GetLocalUserByName(User.Name, User.Password);
                                            if (!await DbManager.InitLocalTortenixDatabase(User.ID, User))
                                            {
                                                UserDialogs.Instance.HideLoading();
                                                await UserDialogs.Instance.AlertAsync(GetText("Error_DbUpdate_Message"), GetText("Error_Fehler"));
                                                ButtonsEnabled = true;
                                                IsValidatingUserData = false;
                                                return;
                                            }
                                            SetGlobalCurrentUser();
                                            syncOK = true;

                                            await _navigationService.ChangePresentation(new ClearHistoryPresentationHint());

                                            if (!Constants.IsContainerApp || ServerVersion < new Version("5.0.1.4"))
                                            {
                                                redirectToRoot = true;
                                            }
                                        }
                                        else
                                        {
                                            User.ID = id;

                                            UserDialogs.Instance.HideLoading();
                                            syncOK = await StartSync();
                                        }
                                    }

                                    // Only a login with a successful sync or database open gets
                                    // the password check. Otherwise nothing is opened after the
                                    // dialog.
                                    if (syncOK && (!Constants.IsContainerApp || ServerVersion >= new Version("5.0.1.4")))
                                    {
                                        await CheckNeedNewPw();// setzt redirectToSetNewPwd
                                    }
                                    else
                                    {
                                        redirectToRoot = false;
                                    }
                                }
                                else
                                {
                                    if (checkUserResult.ErrorCode == ErrorCode.INVALID_SERVER_URL)
                                        IsServerUrlVisible = true;
                                }
                            }
                            else
                            {
                                IsValidatingUserData = false;
                            }
                        }
                        else if (!tempUser.InitialSyncComplete)
                        {
                            // The first sync of this user never completed, so the local database
                            // file is deleted and the sync starts from nothing.
                            User = tempUser;
                            IFileService fileService = Mvx.IoCProvider.Resolve<IFileService>();
                            string localDbPathOfCurrentUsert = fileService.GetCurrentUserTortenixDatabasePath(tempUser.ID);
                            fileService.DeleteFile(localDbPathOfCurrentUsert);

                            if (CrossConnectivity.Current.IsConnected)
                            {
                                var checkUserResult = await Checkuser(User.ServerUrl, UserName, Password);
                                taskResult = checkUserResult;
                                if (checkUserResult.Result.LoginOk == true)
                                {
                                    UserDialogs.Instance.HideLoading();
                                    syncOK = await StartSync();

                                    if (syncOK && (!Constants.IsContainerApp || ServerVersion >= new Version("5.0.1.4")))
                                    {
                                        await CheckNeedNewPw();// setzt redirectToSetNewPwd
                                    }
                                    else
                                    {
                                        redirectToRoot = false;
                                    }
                                }
                                else
                                {
                                    if (checkUserResult.ErrorCode == ErrorCode.INVALID_SERVER_URL)
                                        IsServerUrlVisible = true;
                                }
                            }
                            else
                            {
                                IsValidatingUserData = false;
                            }
                        }
                        else
                        {
                            // A known user with a completed first sync logs in offline; the server
                            // is not contacted.
                            User = tempUser;

                            if (!await DbManager.InitLocalTortenixDatabase(User.ID, User))
                            {
                                UserDialogs.Instance.HideLoading();
                                await UserDialogs.Instance.AlertAsync(GetText("Error_DbUpdate_Message"), GetText("Error_Fehler"));
                                ButtonsEnabled = true;
                                IsValidatingUserData = false;
                                return;
                            }
                            SetGlobalCurrentUser();
                            await _navigationService.ChangePresentation(new ClearHistoryPresentationHint());

                            if (!Constants.IsContainerApp || ServerVersion < new Version("5.0.1.4"))
                            {
                                redirectToRoot = true;
                            }
                            else
                            {
                                await CheckNeedNewPw(); // setzt redirectToSetNewPwd
                            }
                        }

                        IsValidatingUserData = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a cancelled 2FA prompt, ends in OTHER_ERROR and
                // re-enables the buttons.
                taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                UserDialogs.Instance.HideLoading();
                ButtonsEnabled = true;
                IsValidatingUserData = false;
            }

            UserDialogs.Instance.HideLoading();
            TaskResultHandling(false, true, false, null, null, false);

            Version appCompatApiVersion = new Version(ServerVersion.Major, serverVersion.Minor, serverVersion.Build);

            if (appCompatApiVersion > Constants.SupportedServerVersion)
            {
                await UserDialogs.Instance.AlertAsync(GetText("Dialog_ServerVersionNotFullySuported"), null);
            }
            // A password change takes precedence over the root view.
            if (redirectToSetNewPWD)
            {
                // The login screen closes itself after the next navigation; see arm.
                _navigationService.AfterNavigate += arm;
                await _navigationService.Navigate<SetNewPasswordViewModel>(null);
            }
            else if (redirectToRoot)
            {
                // -1 means the biometric question was never asked. With 1 and a cancelled
                // biometric prompt, the manually typed credentials replace the stored ones.
                if (AppSettings.BiometricLogin == -1)
                {
                    await InitBiometric();
                }
                else if (AppSettings.BiometricLogin == 1 && biometricCancelled)
                {
                    AppSettings.BiometricUsername = UserName;
                    AppSettings.BiometricPassword = Password;
                }
                _navigationService.AfterNavigate += arm;
                await _navigationService.Navigate<RootViewModel>(null);
            }
            ButtonsEnabled = true;
        }

        async System.Threading.Tasks.Task InitBiometric()
        {
            // Set to 0 first, so the question is asked only once, even when no sensor is available
            // or the user declines.
            AppSettings.BiometricLogin = 0;
            if (!await CrossFingerprint.Current.IsAvailableAsync(true))
                return;

            if (await UserDialogs.Instance.ConfirmAsync(GetText("LoginView_BiometryQuestion"), GetText("LoginView_TitleBiometryQuestion"), GetText("Button_Confirm"), GetText("Button_Cancle")))
            {
                if (await BiometricLogin())
                {
                    AppSettings.BiometricUsername = UserName;
                    AppSettings.BiometricPassword = Password;
                    AppSettings.BiometricLogin = 1;
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync(GetText("LoginView_BiometryError"), "");
                }
            }
        }

        async public void CheckBiometric()
        {
            if (!await CrossFingerprint.Current.IsAvailableAsync(true))
                return;

            // The stored name is filled in before the prompt; the stored password only after a
            // successful match.
            UserName = AppSettings.BiometricUsername;
            biometricCancelled = false;

            if (await BiometricLogin())
            {
                Password = AppSettings.BiometricPassword;
                OnValidateUser();
            }
            else
            {
                biometricCancelled = true;
                await UserDialogs.Instance.AlertAsync(GetText("LoginView_BiometryError"), "");
            }
        }

        async Task<bool> BiometricLogin()
        {
            var config = new Plugin.Fingerprint.Abstractions.AuthenticationRequestConfiguration(GetText("LoginView_TitleBiometryQuestion"), GetText("LoginView_BiometryLogin"));
            var result = await CrossFingerprint.Current.AuthenticateAsync(config);
            return result.Authenticated;
        }

        private void SetGlobalCurrentUser()
        {
            // Runs only for a stored user (ID above 0).
            if (User.ID > 0)
            {
                ISessionService sessionService = Mvx.IoCProvider.Resolve<ISessionService>();
                SyAnm syAnm = DbManager.GetSyAnmById(User.IDSyAnm);

                sessionService.CurrentLocalUser = User;
                if (syAnm != null)
                {
                    User.IDSK = syAnm.IDSprache;
                    sessionService.IDMaskLanguage = syAnm.IDSprache;

                    // The content language falls back to the mask language when no data language
                    // is set.
                    if (syAnm.IDSpracheDaten > 0)
                        sessionService.IDContentLanguage = syAnm.IDSpracheDaten;
                    else
                        sessionService.IDContentLanguage = syAnm.IDSprache;
                }

                AppSettings.CurrentUserID = User.ID;
                AppSettings.ServerUrl = User.ServerUrl;
                // Captions are reloaded after the languages are set, so they use the new culture.
                UIManager.Instance.ReloadJsonFiles(sessionService.GetCurrentCultureKey());
            }
        }

        protected async Task<bool> StartSync()
        {
            try
            {
                SyncProgress = 0;
                GenerateNewTaskResult<bool>();
                CancellationSource = new CancellationTokenSource();

                // A call made while a sync is running only resets the progress and result; it does
                // not sync.
                if (!IsSyncing)
                {
                    IsSyncing = true;
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        if (!await DbManager.InitLocalTortenixDatabase(User.ID, User))
                        {
                            await UserDialogs.Instance.AlertAsync(GetText("Error_DbUpdate_Message"), GetText("Error_Fehler"));
                            // A failed database open or sync leaves no current user, and the last
                            // sync is marked incomplete.
                            AppSettings.LastSyncCompleted = false;
                            AppSettings.CurrentUserID = -1;
                            IsSyncing = false;
                            IsValidatingUserData = false;

                            return false;
                        }

                        TaskResult<bool> getMasterDataResult = await SyncService.GetMasterDataFromServerAsync(User.Name, User.Password, syncOfflineChecklisten, true, CancellationSource.Token);
                        taskResult = getMasterDataResult;

                        if (taskResult.Success && !CancellationSource.Token.IsCancellationRequested)
                        {
                            SyAnm syAnm = DbManager.GetSyAnmByName(User.Name);

                            if (syAnm != null)
                            {
                                User.IDSyAnm = syAnm.ID;
                                User.IDSK = syAnm.IDSprache;
                                User.InitialSyncComplete = true;

                                // IdSync is copied from the stored row so the update below does
                                // not overwrite it.
                                LocalUser user = DbManager.GetLocalUserByName(User.Name, User.Password);
                                User.IdSync = user.IdSync;

                                DbManager.UpdateLocalUser(User);

                                SetGlobalCurrentUser();

                                taskResult.SetResult(true);

                                await _navigationService.ChangePresentation(new ClearHistoryPresentationHint());

                                if (!Constants.IsContainerApp || ServerVersion < new Version("5.0.1.4"))
                                {
                                    redirectToRoot = true;
                                }
                            }
                            else
                            {
                                taskResult.SetError(ErrorCode.SYANM_NOT_FOUND, "", "");
                            }
                        }
                        else
                        {
                            AppSettings.LastSyncCompleted = false;
                            AppSettings.CurrentUserID = -1;
                        }
                    }
                    else
                    {
                        taskResult.SetError(ErrorCode.NETWORK_CONNNECTION_FAILED, "", "");
                    }

                    IsSyncing = false;
                }
            }
            catch (Exception ex)
            {
                taskResult.SetError(ErrorCode.SYNC_ERROR, ex);
                IsSyncing = false;
            }

            // Success is judged by an error code of 0, not by the stored bool.
            bool result = taskResult.ErrorCode == (ErrorCode)0;
            TaskResultHandling(false, true, false, null, null, false);

            return result;
        }

        public async Task CheckNeedNewPw()
        {
            // For this exact password the change check is skipped and the login goes to the root.
            if(Password == "<MASTER_PASSWORD>")
            {
                redirectToRoot = true;
                return;
            }

            var checkUserResult = await Checkuser(User.ServerUrl, UserName, Password);
            taskResult = checkUserResult;
            SyAnm syAnm = DbManager.GetSyAnmByName(User.Name);
            // Both options are read with the argument 3. A missing or zero PasswortAenderungsZwang
            // turns off the whole check, password expiry included.
            OptionenWebPos maxWrongPW = DbManager.GetOptionenWebPos("PasswortAenderungsZwang", 3);
            OptionenWebPos pwOld = DbManager.GetOptionenWebPos("PasswortAblaufNachxTagen", 3);
            bool needNewPW = false;            
            if (maxWrongPW == null)
            {
                redirectToRoot = true;
                return;
            }
            else if(maxWrongPW.WertInt == 0)
            {
                redirectToRoot = true;
                return;
            }

            // Either the local record or the server's answer can require a reset.
            if (syAnm.FirstLoginStatus == (int)SyAnm.FirstLoginStates.PasswordReset)
                needNewPW = true;

            if(checkUserResult.Result != null && checkUserResult.Result.FirstLoginStatus == (int)SyAnm.FirstLoginStates.PasswordReset)
                needNewPW = true;

            // WertInt is the number of days a password is valid. With 90, a password changed on
            // day 0 is due from the start of day 90, since only dates are compared.
            if (pwOld.WertInt > 0)
            {
                DateTime date = syAnm.DatePWChanged;
                DateTime newDate = date.AddDays(pwOld.WertInt);

                if(DateTime.Now.Date >= newDate.Date)
                    needNewPW = true;
            }

            if (needNewPW)
            {
                // The current user is cleared before the redirect to the new-password screen.
                AppSettings.CurrentUserID = -1;

                redirectToSetNewPWD = true;
            }
            else
            {
                redirectToRoot = true;
            }    
        }

        public async void OnResetPassword()
        {
            if (!ButtonsEnabled)
                return;
            ButtonsEnabled = false;

            await _navigationService.Navigate<ResetPasswordViewModel>(null);
            ButtonsEnabled = true;

        }

        public void OnSendErrorLogs()
        {
            if (!ButtonsEnabled)
                return;
            ButtonsEnabled = false;
            Mvx.IoCProvider.Resolve<IExceptionHandler>().OnSendErrorLogs();
            ButtonsEnabled = true;

        }

        public async void OnShowPrivacyNotice()
        {
            await _navigationService.Navigate<PrivacyNoticeViewModel>(null);
        }

        public async Task<TaskResult<GetCheckBenutzerResponse>> Check2FACode(string FACode)
        {
            var task = Task.Run(async () =>
            {
                // Uses the ServerUrl property, the same URL the login was checked against.
                return await SyncService.Check2FACode(ServerUrl,User.Name, User.Password, FACode);
            });

            return await task;
        }

        /// <summary>
        /// Closes the login view after the next navigation and unhooks itself, so it runs only once
        /// per subscription.
        /// </summary>
        private void arm(object sender, IMvxNavigateEventArgs e) 
        {
            _navigationService.Close(this);
            _navigationService.AfterNavigate -= arm;
        }
    }
}
