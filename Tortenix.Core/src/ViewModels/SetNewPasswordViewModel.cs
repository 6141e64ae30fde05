/*
 * Lets a user replace their password. The new password is checked locally against the configured
 * length and complexity rules, then sent to the server together with the old one. On success it is
 * stored in the SyAnm row and in the session's local user, and the app navigates to the root
 * screen. Leaving the screen with a back press logs out and returns to login. The handler that
 * removes this view model from the stack is attached just before navigating and detaches itself
 * after it fires.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Network.Synchronization.ServerModels;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using Settings = Tortenix.Core.Utils.Settings.AppSettings;

namespace Tortenix.Core.ViewModels
{
	public class SetNewPasswordViewModel : BaseSyncViewModel<SetNewPasswordModel>
	{
        #region Properties

        public string NavigationBarTitle => GetText("SetNewPassword_Title");

        public string Username => Model.syAnm.Aname;

        public string OldPasswordHintText => GetText("SetNewPassword_OldPasswordHintText");

        public string NewPasswordHintText => GetText("SetNewPassword_NewPasswordHintText");

        public string ConfirmButtonText => GetText("SetNewPassword_ConfirmButtonText");

        
        private string newPassword;

        public string NewPassword
        {
            get => newPassword;
            set
            {
                if ((newPassword == null) || (!newPassword.Equals(value)))
                {
                    newPassword = value;
                    // Copies every new value into the SyAnm model immediately, not only after
                    // validation or a server reply.
                    Model.syAnm.Passwort = newPassword;
                    RaisePropertyChanged(() => NewPassword);
                }
            }
        }

        private string oldPassword;

        public string OldPassword
        {
            get => oldPassword;
            set
            {
                if ((oldPassword == null) || (!oldPassword.Equals(value)))
                {
                    oldPassword = value;
                    RaisePropertyChanged(() => OldPassword);
                }
            }
        }

        private MvxCommand accept;

        public ICommand Accept
        {
            get
            {
                accept = accept ?? new MvxCommand(onAccept);
                return accept;
            }
        } 

		#endregion
		readonly IMvxNavigationService _navigationService;
		/// <summary>
		/// Set to true only after a successful change and to false when the server rejects it. It
		/// stays unchanged when local validation fails.
		/// </summary>
		public bool bIsFinished = false;
       

        public SetNewPasswordViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
            Model = DataService.CreateSetNewPasswordModel();
		}
        

        #region Methods

        public async void onAccept()
        {
            await SetNewPassword(Model.syAnm.Aname);

            // Runs after SetNewPassword completes, whatever its outcome, and assigns the ID of the
            // User property as it stands at that point.
            Settings.CurrentUserID = User.ID;
        }

        private async Task SetNewPassword(string username)
        {
            var DbManager = Mvx.IoCProvider.Resolve<IDatabaseService>();
            bool isPasswortValid = await ValidatePassword();
            if (isPasswortValid)
            {
                var response = await Mvx.IoCProvider.Resolve<ISyncManagerService>().SetNewPassword(username, oldPassword, newPassword);
                // A Result of 0 is the only reply treated as success. Any other value is reported
                // as a wrong old password.
                if (response.Result == 0)
                {
                    Model.syAnm.FirstLoginStatus = (int)SyAnm.FirstLoginStates.PasswordChanged;
                    Model.syAnm.DatePWChanged = System.DateTime.Now;
                    DbManager.UpdateEntry(Model.syAnm);
                    await UserDialogs.Instance.AlertAsync(GetText("SetNewPassword_Succeeded"));

					// The session's current local user also receives the new password, which is
					// saved through UpdateLocalUser.
					User = Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser;
					User.Password = newPassword;
					DbManager.UpdateLocalUser(User);

                    bIsFinished = true;
                    await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<RootViewModel>();
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync(GetText("SetNewPassword_ErrorInvalidOldPassword"));
                    bIsFinished = false;
                }
            }
        }
        /// <summary>
        /// Überprüft die eingegebenen Passwörter
        /// </summary>
        /// <returns></returns>
        private async Task<bool> ValidatePassword() 
        {
            var Sql = Mvx.IoCProvider.Resolve<IDatabaseService>();
            // Both options are read from OptionenWebPos. WertInt of the first is the minimum
            // length, and WertInt of the second is the complexity level, 0 to 3.
            OptionenWebPos len = Sql.GetOptionenWebPos("PasswortLaenge", 3);
            OptionenWebPos comp = Sql.GetOptionenWebPos("PasswortKomplexitaet", 3);

            
            if(oldPassword == null)
            {
                await UserDialogs.Instance.AlertAsync(GetText("SetNewPassword_ErrorMissingOldPassword"));
                return false;
            }

            if (newPassword == null)
            {
				await UserDialogs.Instance.AlertAsync(GetText("SetNewPassword_ErrorMissingNewPassword"));
				return false;
            }

            // The comparison ignores leading and trailing whitespace, so " Abc1" and "Abc1" count
            // as the same password.
            if (newPassword.Trim() == oldPassword.Trim())
			{
				await UserDialogs.Instance.AlertAsync(GetText("SetNewPassword_ErrorSamePasswords"));
				return false;
            }

            int pwlen = len.WertInt;
			// The minimum is the configured length but never below 4. With option 6, a 5-character
			// password reports 6. With option 2, a 3-character password reports 4.
			if (newPassword.Length < pwlen || newPassword.Length < 4)
			{
                if (pwlen < 4)
                {
                    pwlen = 4;
                }
				await UserDialogs.Instance.AlertAsync(GetText("SetNewPassword_ErrorPasswordTooShort1")+ " " + pwlen.ToString() + " " + GetText("SetNewPassword_ErrorPasswordTooShort2"));
				return false;
			}

			// Level 0 accepts any password that passed the length check.
			if (comp.WertInt == 0)
			{
                if (this.newPassword.Length >= 4)
                {
                    return true;
                }
                else
                {
					await UserDialogs.Instance.AlertAsync(GetText("SetNewPassword_ErrorPasswordTooShort1") + len.WertInt.ToString() + GetText("SetNewPassword_ErrorPasswordTooShort2"));
					return false;
                }
			}

			if (1 == comp.WertInt) //Mindestens 1 Buchstabe, 1 Großbuchstabe
			{
                Regex rx = new Regex(@"(?=.*[a-z])(?=.*[A-Z])",
                    RegexOptions.ECMAScript);
                // Levels 1 to 3 also require at least 8 characters, whatever the configured
                // length. With length option 6, "Abcdefg" (7 characters) fails here with the
                // complexity message.
                if(rx.Match(newPassword).Success && newPassword.Length >= 8)
                {
                    return true;
                }
                else
                {
					await UserDialogs.Instance.AlertAsync(GetText("SetNewPassword_ErrorComplexity2"));
					return false;
                }
			}

			if (2 == comp.WertInt) //Mindestens 1 Buchstabe, 1 Großbuchstabe, 1 Ziffer
			{
				// The digit lookahead accepts only 1 through 9, so "Abcdefg0" fails level 2.
				Regex rx = new Regex(@"(?=.*[a-z])(?=.*[A-Z])(?=.*[1-9])",
					RegexOptions.ECMAScript);
                if (rx.Match(this.newPassword).Success && newPassword.Length >= 8)
				{
					return true;
				}
				else
				{
					await UserDialogs.Instance.AlertAsync(GetText("SetNewPassword_ErrorComplexity3"));
					return false;
				}
			}

			if (3 == comp.WertInt) //Mindestens 1 Buchstabe, 1 Großbuchstabe, 1 Ziffer, 1 Sonderzeichen
			{
                // Adds a lookahead that requires one character from the listed set, on top of the
                // level 2 rules.
                Regex rx = new Regex(@"(?=.*[a-z])(?=.*[A-Z])(?=.*[1-9])(?=.*[!,@,#,$,%,^,&,*,?,_,~,-,£,(,)])",
					RegexOptions.ECMAScript);
                if (rx.Match(this.newPassword).Success && newPassword.Length >= 8)
				{
					return true;
				}
				else
				{
					await UserDialogs.Instance.AlertAsync(GetText("SetNewPassword_ErrorComplexity4"));
					return false;
				}
			}
            // Any other complexity value, such as 4 or -1, rejects the password and shows the
            // value in the message.
            await UserDialogs.Instance.AlertAsync(GetText("SetNewPassword_ErrorWert1")+ comp.WertInt.ToString() + GetText("SetNewPassword_ErrorWert2"));
            return false;
		}

        public async void Logout()
        {
            ISessionService sessionService = Mvx.IoCProvider.Resolve<ISessionService>();

            DataService.ClearModelCache();
            DataService.CloseTortenixDatabase();
            Settings.CurrentUserID = -1;
            sessionService.CurrentLocalUser = null;
            // Attaching the handler before Navigate lets it close this view model once the login
            // screen has been shown.
            _navigationService.AfterNavigate += removeViewModelFromStack;
            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<LoginViewModel>();
        }

        /// <summary>
        /// Clears the same state as Logout, but closes this view model directly instead of
        /// navigating to login.
        /// </summary>
        public async void LogoutFromSetPassword()
        {
			ISessionService sessionService = Mvx.IoCProvider.Resolve<ISessionService>();

			DataService.ClearModelCache();
			DataService.CloseTortenixDatabase();
			Settings.CurrentUserID = -1;
			sessionService.CurrentLocalUser = null;

            await _navigationService.Close(this);
		}

		/// <summary>
		/// Detaches itself after the first call, so later navigations close nothing.
		/// </summary>
		private void removeViewModelFromStack(object sender, MvvmCross.Navigation.EventArguments.IMvxNavigateEventArgs e)
        {
            _navigationService.Close(this);
            _navigationService.AfterNavigate -= removeViewModelFromStack;
        }

        protected override void OnBackPressed()
        {
            base.OnBackPressed();
            // A back press is handled as a full logout.
            Logout();
        }

        #endregion
    }
}
