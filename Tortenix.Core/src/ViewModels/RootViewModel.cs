/*
 * Drives the main screen: it builds the localized main menu, shows the logged-in user's name and
 * mail, and starts loading the root model when constructed. UpdateData rebuilds the menu from
 * resource texts and runs again whenever an UpdateLanguageMessage arrives, so the titles follow
 * the current language. Selecting a menu item goes through ItemSelectedCommand to the item's
 * Action, which hides the main menu and navigates. The logout item also clears the session and
 * closes this view model. The language subscription taken in the constructor is released in
 * OnClose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.Models;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Settings;

namespace Tortenix.Core.ViewModels
{
	public class RootViewModel : BaseTortenixViewModel<RootModel, object>
	{
	    readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Token from the language subscription, needed by OnClose to unsubscribe.
        /// </summary>
        MvxSubscriptionToken mvxUpdateLanguageToken;

        #region Properties

        public string NavigationBarTitle => GetText("RootView_NavigationBarTitle");

        /// <summary>
        /// Falls back to an empty string when GetText returns null.
        /// </summary>
        public string MoreOptionsTitle => GetText("RootView_MoreOptions") ?? "";

        private ObservableCollection<MenuItemModel> mainMenuItems;
        public ObservableCollection<MenuItemModel> MainMenuItems
        {
            get => mainMenuItems;
            // Unlike the string properties, this setter and the other collection and flag setters
            // here notify on every assignment, equal values included.
            set
            {
                mainMenuItems = value;
                RaisePropertyChanged(() => MainMenuItems);
            }
        }

        private bool languageChanged;
        public bool LanguageChanged
        {
            get => languageChanged;
            set
            {
                if (languageChanged != value)
                {
                    languageChanged = value;
                    RaisePropertyChanged(() => LanguageChanged);
                }
            }
        }

        private bool showMainMenu = true;
        public bool ShowMainMenu
        {
            get => showMainMenu;
            set
            {
                showMainMenu = value;
                RaisePropertyChanged(() => ShowMainMenu);
            }

        }

        private List<ChecklistDescriptionViewModel> itemsSource;
        public List<ChecklistDescriptionViewModel> ItemsSource
        {
            get => itemsSource;
            set
            {
                itemsSource = value;
                RaisePropertyChanged(() => ItemsSource);
            }
        }


        private string userName;
        public string UserName
        {
            get => userName;
            set
            {
                if ((userName == null) || (!userName.Equals(value)))
                {
                    userName = value;
                    RaisePropertyChanged(() => UserName);
                }
            }
        }

        private string userMail;
        public string UserMail
        {
            get => userMail;
            set
            {
                if ((userMail == null) || (!userMail.Equals(value)))
                {
                    userMail = value;
                    RaisePropertyChanged(() => UserMail);
                }
            }
        }

        public bool bListloaded = false;
        public event EventHandler ListLoaded;
        private ISyncManagerService syncManager;
        private ISessionService sessionService;

        private bool serverDataChecked;

        public static bool UILocked = false;

        #endregion

        #region Methods
        public RootViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
            mvxUpdateLanguageToken = Subscribe<UpdateLanguageMessage>(OnLanguageUpdate);

            LoadingCaption = GetText("RootView_Loading");
            syncManager = Mvx.IoCProvider.Resolve<ISyncManagerService>();
            sessionService = Mvx.IoCProvider.Resolve<ISessionService>();

            // Hands the asynchronous creation of the root model to the base class instead of
            // awaiting it in the constructor.
            SetCreateModelTask(DataService.CreateRootModelAsync());

        }

        public override void OnClose()
        {
            Unsubscribe<UpdateLanguageMessage>(mvxUpdateLanguageToken);

            base.OnClose();
        }

        private void OnLanguageUpdate(UpdateLanguageMessage message)
        {
            // Rebuilding the menu regenerates every title in the new language, then
            // LanguageChanged is set so a bound view can react.
            UpdateData();
            LanguageChanged = true;
        }

		private MvxCommand<MenuItemModel> itemSelectedCommand;
	    public IMvxCommand ItemSelectedCommand
	    {
		    get
		    {
			    itemSelectedCommand = itemSelectedCommand ?? new MvxCommand<MenuItemModel>(MainMenuAction);
			    return itemSelectedCommand;
		    }
	    }

		public override void UpdateData()
        {
	        Trace.Info("CHECKLIST KEY " + GetText("RootView_CreateChecklistButton"));
			// A new collection is filled and assigned in one step, so the view gets a single
			// MainMenuItems change instead of one per item.
			var tempCollection = new ObservableCollection<MenuItemModel>();
			// Every item except logout only hides the main menu and navigates. The checklist item
			// first calls ResetChecklistTemplateListModel.
			tempCollection.Add(new MenuItemModel()
			{
				Title = GetText("RootView_CreateChecklistButton"),
				Action = () =>
				{
                    ShowMainMenu = false;
                    DataService.ResetChecklistTemplateListModel();
					_navigationService.Navigate<StoreListViewModel>();
				}
			});

            tempCollection.Add(new MenuItemModel
            {
                Title = GetText("RootView_SyncButton"),
                Action = () =>
                {
                    ShowMainMenu = false;
                    _navigationService.Navigate<SyncViewModel>();
                }
            });

            tempCollection.Add(new MenuItemModel()
            {
                Title = GetText("RootView_InfoButton"),
                Action = () =>
                {
                    ShowMainMenu = false;
                    _navigationService.Navigate<InfoViewModel>();
                }
            });

            tempCollection.Add(new MenuItemModel
            {
                Title = GetText("RootView_SettingsButton"),
                Action = () =>
                {
                    ShowMainMenu = false;
                    _navigationService.Navigate<SettingsViewModel>();
                }
            });

            tempCollection.Add(new MenuItemModel
            {
                Title = GetText("RootView_LogoutButton"),
                Action = () =>
                {
                    // Logout clears cached models, closes the database, sets CurrentUserID to -1
                    // and the session user to null, then opens the login screen and closes this
                    // root view model.
                    DataService.ClearModelCache();
                    DataService.CloseTortenixDatabase();
                    AppSettings.CurrentUserID = -1;
                    sessionService.CurrentLocalUser = null;
                    ShowMainMenu = false;
                    _navigationService.Navigate<LoginViewModel>();
                    _navigationService.Close(this);
                }
            });

			MainMenuItems = tempCollection;
            
            // Expects a current local user in the session, because its IDSyAnm is read
            // unconditionally after the menu is built.
            var user = Mvx.IoCProvider.Resolve<IDatabaseService>().GetSyAnmById(Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.IDSyAnm);
            // If no SyAnm row matches, UserName and UserMail keep their previous values. Otherwise
            // UserName is taken from the row's Anrede.
            if (user != null)
            {
                UserName = user.Anrede;
                UserMail = user.Email;
            }
            base.UpdateData();
            // Subscribers to ListLoaded run before bListloaded becomes true, so a handler that
            // reads the flag on the first load still sees false.
            ListLoaded?.Invoke(this, EventArgs.Empty);
            bListloaded = true;
		}

        private void MainMenuAction(MenuItemModel item)
        {
            // Items without an Action are ignored.
            if (item.Action != null)
            {
                item.Action.Invoke();
            }
        }

		/// <summary>
		/// Opens the report view with the given parameters. Because it is async void, nothing
		/// awaits its completion.
		/// </summary>
		public async void ShowReportView(ReportViewModelParameters parameters)
		{
			await _navigationService.Navigate<ReportViewModel, ReportViewModelParameters>(parameters);
		}
        #endregion
    }
}
