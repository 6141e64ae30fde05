/*
 * Requests a server-side password reset for the typed user name. On success it opens that user's
 * local database and marks the SyAnm record with the PasswordReset first-login state.
 * OnResetPassword starts the request, and GetNewPassword stores the server reply in taskResult. On
 * refusal GetNewPassword shows the server's message, and it passes the result to
 * TaskResultHandling at the end. Cancel and the back button both close this view model through the
 * navigation service.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Network.Synchronization.ServerModels;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using Settings = Tortenix.Core.Utils.Settings.AppSettings;

namespace Tortenix.Core.ViewModels
{
    public class ResetPasswordViewModel : BaseTortenixViewModel<ResetPasswordModel, object>
    {
        #region Properties
        public string NavigationBarTitle => GetText("ResetPasswordView_Title");

        public string UsernameHintText => GetText("ResetPasswordView_UsernameHintText");

        public string ResetPasswordText => GetText("ResetPasswordView_ResetPasswordButton");

        public string CancelText => GetText("ResetPasswordView_CancelButton");

        /// <summary>
        /// Starts empty rather than null, so a reset triggered before any input sends an empty
        /// name.
        /// </summary>
        private string username = string.Empty;

        public string UserName
        {
            get => username;
            set
            {
                if ((username == null) || (!username.Equals(value)))
                {
                    username = value;
                    RaisePropertyChanged(() => UserName);
                }
            }
        }

        private MvxCommand resetPassword;

        public ICommand ResetPassword
        {
            get
            {
                // Created on first access and reused afterwards, so bindings keep the same command
                // instance.
                resetPassword = resetPassword ?? new MvxCommand(OnResetPassword);
                return resetPassword;
            }
        }

        private MvxCommand cancel;

        public ICommand Cancel
        {
            get
            {
                cancel = cancel ?? new MvxCommand(OnCancel);
                return cancel;
            }
        }
        
        #endregion

        readonly IMvxNavigationService _navigationService;
        public ResetPasswordViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
            Model = DataService.CreateResetPasswordModel();
        }

        #region Methods
        /// <summary>
        /// Declared async void to match the parameterless action that MvxCommand takes.
        /// </summary>
        public async void OnResetPassword()
        {
            await GetNewPassword(username);
        }

        private async Task GetNewPassword(string username)
        {
            GenerateNewTaskResult<GetPasswortResetResponse>();
            var session = Mvx.IoCProvider.Resolve<ISessionService>();
	        this.taskResult = await Mvx.IoCProvider.Resolve<ISyncManagerService>().ResetPassword(username);

            if (((GetPasswortResetResponse)taskResult.Result).Ok)
            {
                var dbManager = Mvx.IoCProvider.Resolve<IDatabaseService>();
                var localUser = dbManager.GetLocalUserByName(username, null);

				// The local database is opened for the local user found by name. If that fails, an
				// error alert is shown and the method returns before the record is changed or
				// TaskResultHandling runs.
				if(!await dbManager.InitLocalTortenixDatabase(localUser.ID, localUser))
				{
					await UserDialogs.Instance.AlertAsync(GetText("Error_DbUpdate_Message"), GetText("Error_Fehler"));
					return;
				}

				Model.syAnm = dbManager.GetSyAnmByName(username);
                // Flags the SyAnm row with the PasswordReset first-login state and saves it while
                // the database is still open.
                Model.syAnm.FirstLoginStatus = (int) SyAnm.FirstLoginStates.PasswordReset;
                Mvx.IoCProvider.Resolve<IDatabaseService>().UpdateEntry(Model.syAnm);
                dbManager.CloseTortenixDatabase();
            }
            else
            {
				// On refusal the server's message is both shown to the user and logged as info.
				await UserDialogs.Instance.AlertAsync(((GetPasswortResetResponse)taskResult.Result).Message);
				Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo(((GetPasswortResetResponse)taskResult.Result).Message, "Fehler beim Passwort Reset");
            }
            TaskResultHandling(false, true);
        }

        protected override async void OnBackPressed()
        {
            // Base handling runs first, then this view model is closed.
            base.OnBackPressed();
            await _navigationService.Close(this);
        }

        public async void OnCancel()
        {
            await _navigationService.Close(this);
        }
        
        #endregion
    }
}
