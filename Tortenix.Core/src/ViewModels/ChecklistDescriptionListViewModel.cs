/*
 * Shows the device's checklists as a list that can be searched, sorted and filtered, and runs
 * toolbar actions on the ticked rows. Once the model is loaded, UpdateData attaches a
 * SelectionChanged handler to every row and calls ShowItems. ShowItems filters the rows through
 * SearchService, hides history rows unless they are switched on, sorts them, publishes the result
 * and recomputes which menu items are active. The commands send, report, delete or load history
 * for SelectedChecklists, or open a screen for a single row. Messenger subscriptions refresh one
 * row or the whole model, and the static fields are shared with the sync code.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.UI.Captions;
using Tortenix.Core.Utils;

namespace Tortenix.Core.ViewModels
{
    /// <summary>
    /// The checklist overview inside the root view: search, sort, history filter, and the toolbar
    /// actions on the selected checklists.
    /// </summary>
    public class ChecklistDescriptionListViewModel : BaseTortenixViewModel<ChecklistDescriptionListModel, object>
    {
        /// <summary>
        /// The overview last created; the sync deletes the old checklists through it.
        /// </summary>
        public static ChecklistDescriptionListViewModel instance;

        /// <summary>
        /// Server ids of checklists a sync left out because they already exist here; shown once
        /// the sync (sync screen or history load) is done.
        /// </summary>
        public static List<int> IdNonSyncedPks = null;

        /// <summary>
        /// Resolved from the IoC container in the constructor rather than injected.
        /// </summary>
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// The subscription tokens are kept in fields for the view model's lifetime; nothing in
        /// this class releases them.
        /// </summary>
        private readonly MvxSubscriptionToken mvxChecklistChangedToken;
        private readonly MvxSubscriptionToken mvxModelChangedToken;
        private readonly MvxSubscriptionToken mvxSyncExecutedToken;

        /// <summary>
        /// itemsSource holds only the filtered and sorted rows on screen, while subscribedItems
        /// holds every row of the current model. Search always starts from subscribedItems, so rows
        /// hidden by a search or the history filter can reappear.
        /// </summary>
        private List<ChecklistDescriptionViewModel> itemsSource;
        private List<ChecklistDescriptionViewModel> subscribedItems;
        private string searchText;
        /// <summary>
        /// Null means no sort has been picked, and ShowItems then keeps the order SearchService
        /// returned.
        /// </summary>
        private SortItem.SortTypes? sortType;
        /// <summary>
        /// Starts false, so history rows stay hidden until ToggleHistoryCommand runs.
        /// </summary>
        private bool showHistory;

        private MvxCommand<ChecklistDescriptionViewModel> itemClicked;
        private MvxCommand<int> sortChecklistCommand;
        private MvxCommand sendChecklistsCommand;
        private MvxCommand getReportCommand;
        private MvxCommand deleteChecklistsCommand;
        private MvxCommand additionalFieldsCommand;
        private MvxCommand signatureCommand;
        private MvxCommand detailCommand;
        private MvxCommand commentCommand;
        private MvxCommand startSyncHistoryCommand;
        private MvxCommand toggleHistoryCommand;

        /// <summary>
        /// Raised with the local PDF path of a report that loaded, just before the report screen
        /// opens.
        /// </summary>
        public event EventHandler<string> ReportCreated;

        public List<ChecklistDescriptionViewModel> ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                RaisePropertyChanged(() => ItemsSource);
            }
        }

        /// <summary>
        /// The ticked rows among the ones shown.
        /// </summary>
        public List<ChecklistDescriptionViewModel> SelectedChecklists => ItemsSource?.Where(c => c.IsSelected).ToList() ?? new List<ChecklistDescriptionViewModel>();

        /// <summary>
        /// Built once in the constructor; afterwards only each item's Active flag changes.
        /// </summary>
        public ObservableCollection<MenuItemModel> NavigationBarMenuItems { get; }

        /// <summary>
        /// Each command is created on first access and then reused for every later get.
        /// </summary>
        public ICommand ItemClicked => itemClicked = itemClicked ?? new MvxCommand<ChecklistDescriptionViewModel>(OnItemClicked);

        /// <summary>
        /// Takes the index of the picked entry of Model.SortItems.
        /// </summary>
        public ICommand SortChecklistCommand => sortChecklistCommand = sortChecklistCommand ?? new MvxCommand<int>(OnSortChecklist);

        /// <summary>
        /// The sort picker's entries (the captions of Model.SortItems) and the entry the list is sorted by (-1: none).
        /// </summary>
        public List<string> SortDescriptions => Model.SortItems.Select(s => s.Description).ToList();

        /// <summary>
        /// FindIndex returns -1 when no entry's SortType equals the current sortType, for example
        /// before anything has been picked.
        /// </summary>
        public int SelectedSortIndex => Model.SortItems.FindIndex(s => s.SortType == sortType);

        public IMvxCommand SendChecklistsCommand => sendChecklistsCommand = sendChecklistsCommand ?? new MvxCommand(OnSendChecklists);

        public IMvxCommand GetReportCommand => getReportCommand = getReportCommand ?? new MvxCommand(OnGetReport);

        public IMvxCommand DeleteChecklistsCommand => deleteChecklistsCommand = deleteChecklistsCommand ?? new MvxCommand(OnDeleteChecklists);

        /// <summary>
        /// Reads only the first selected row. The FIELDS item is single-select only, so it is
        /// active only when exactly one row is ticked.
        /// </summary>
        public IMvxCommand AdditionalFieldsCommand => additionalFieldsCommand = additionalFieldsCommand ?? new MvxCommand(() =>
            _navigationService.Navigate<AdditionalFieldListViewModel, AdditionalFieldListViewModelParameters>(new AdditionalFieldListViewModelParameters { IdFi = SelectedChecklists[0].Model.Pk.IDFi, IdPk = SelectedChecklists[0].Model.Pk.ID }));

        /// <summary>
        /// Signature, details and comment follow the same single-row rule and pass the first
        /// selected row's ids.
        /// </summary>
        public IMvxCommand SignatureCommand => signatureCommand = signatureCommand ?? new MvxCommand(() =>
            _navigationService.Navigate<SignatureListViewModel, SignatureListParameter>(new SignatureListParameter { IdFi = SelectedChecklists[0].Model.Pk.IDFi, IdPk = SelectedChecklists[0].Model.Pk.ID }));

        public IMvxCommand DetailCommand => detailCommand = detailCommand ?? new MvxCommand(() =>
            _navigationService.Navigate<DetailsViewModel, DetailsParameters>(new DetailsParameters { idPk = SelectedChecklists[0].Model.Pk.ID }));

        public IMvxCommand CommentCommand => commentCommand = commentCommand ?? new MvxCommand(() =>
            _navigationService.Navigate<CommentViewModel, CommentViewModel.CommentParameters>(new CommentViewModel.CommentParameters { idPk = SelectedChecklists[0].Model.Pk.ID }));

        public IMvxCommand StartSyncHistoryCommand => startSyncHistoryCommand = startSyncHistoryCommand ?? new MvxCommand(OnStartSyncHistory);

        /// <summary>
        /// After flipping the flag, ShowItems re-filters the rows, and UpdateNavigationBarMenuItems
        /// sets the SHOW_HISTORY item to match the new state.
        /// </summary>
        public IMvxCommand ToggleHistoryCommand => toggleHistoryCommand = toggleHistoryCommand ?? new MvxCommand(async () =>
        {
            showHistory = !showHistory;
            await ShowItems();
        });

        /// <summary>
        /// Each new instance overwrites the static instance, so the sync always reaches the
        /// overview created last.
        /// </summary>
        public ChecklistDescriptionListViewModel()
        {
            _navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            instance = this;
            LoadingCaption = GetText(ViewCaptions.ChecklistDescriptionListView_Loading);

            // Flags: offered for one row, for several rows, with history rows, with write-protected
            // rows. An item for neither one nor several rows is offered when nothing is selected.
            NavigationBarMenuItems = new ObservableCollection<MenuItemModel>
            {
                CreateMenuItem(MenuItemModel.OptionType.SEND, ViewCaptions.ChecklistDescriptionListView_Send, true, true, false, true),
                CreateMenuItem(MenuItemModel.OptionType.REPORT, ViewCaptions.ChecklistDescriptionListView_Report, true, true, true, true),
                CreateMenuItem(MenuItemModel.OptionType.DELETE, ViewCaptions.ChecklistDescriptionListView_Delete, true, true, true, true),
                CreateMenuItem(MenuItemModel.OptionType.STATE, ViewCaptions.ChecklistDescriptionListView_State, true, false, false, false),
                CreateMenuItem(MenuItemModel.OptionType.FIELDS, ViewCaptions.ChecklistDescriptionListView_AdditionalFields, true, false, false, false),
                CreateMenuItem(MenuItemModel.OptionType.SIGNATURE, ViewCaptions.ChecklistDescriptionListView_Signature, true, false, false, false),
                CreateMenuItem(MenuItemModel.OptionType.DETAIL, ViewCaptions.ChecklistDescriptionListView_Details, true, false, false, false),
                CreateMenuItem(MenuItemModel.OptionType.COMMENT, ViewCaptions.ChecklistDescriptionListView_ShowComment, true, false, false, false),
                CreateMenuItem(MenuItemModel.OptionType.LOAD_HISTORY, ViewCaptions.ChecklistDescriptionListView_LoadHistory, true, true, false, true),
                CreateMenuItem(MenuItemModel.OptionType.SHOW_HISTORY, ViewCaptions.ChecklistDescriptionListView_ShowHistory, false, false, false, false),
                CreateMenuItem(MenuItemModel.OptionType.SORT, ViewCaptions.ChecklistDescriptionListView_Sort, false, false, false, false)
            };

            // Each subscription keeps the shown data current without waiting for the user to
            // reload.
            mvxChecklistChangedToken = Subscribe<ChecklistChangedMessage>(OnChecklistChanged);
            mvxModelChangedToken = Subscribe<ModelChangedMessage>(OnModelChanged);
            mvxSyncExecutedToken = Subscribe<SyncExecutedMessage>(message =>
            {
                // Rebuilds the model after a sync. ShowNonSyncedPks runs right after the reload
                // task is handed over, without waiting for it to finish.
                SetCreateModelTask(DataService.CreateChecklistDescriptionListModelAsync(true), false);
                ShowNonSyncedPks();
            });
        }

        /// <summary>
        /// The caption is a text key that GetText translates into the menu title.
        /// </summary>
        private MenuItemModel CreateMenuItem(MenuItemModel.OptionType type, string caption, bool singleSelect, bool multiSelect, bool historySelect, bool writeProtectSelect)
        {
            return new MenuItemModel
            {
                Type = type,
                Title = GetText(caption),
                SingleSelect = singleSelect,
                MultiSelect = multiSelect,
                HistorySelect = historySelect,
                WriteProtectSelect = writeProtectSelect
            };
        }

        /// <summary>
        /// Detaching from the previous rows first means a replaced model's rows can no longer
        /// trigger menu updates. It also stops a row that stays in the list from being subscribed
        /// twice. A null row list becomes an empty one.
        /// </summary>
        public override void UpdateData()
        {
            if (subscribedItems != null)
            {
                foreach (var item in subscribedItems)
                {
                    item.SelectionChanged -= Checklist_SelectionChanged;
                }
            }

            subscribedItems = Model.ItemsSource ?? new List<ChecklistDescriptionViewModel>();
            foreach (var item in subscribedItems)
            {
                item.SelectionChanged += Checklist_SelectionChanged;
            }

            // ShowItems is started without being awaited, so base.UpdateData may run before the
            // rows on screen are updated.
            ShowItems();
            base.UpdateData();
        }

        /// <summary>
        /// The text is stored so that later sort and history changes reapply the same search.
        /// </summary>
        public async Task OnSearchTextChanged(string input)
        {
            searchText = input;
            await ShowItems();
        }

        /// <summary>
        /// Shows the model's rows that match the search, without history rows unless they are
        /// switched on, in the chosen order.
        /// </summary>
        private async Task ShowItems()
        {
            // The history filter runs after the search, so a matching history row still stays
            // hidden while showHistory is false.
            var items = (await SearchService.GetItems(searchText, subscribedItems, Model.SearchKeys, Model.SearchDictionary))
                .Where(c => showHistory || !c.IsHistory);

            // A null sortType, or any type without a case, matches no branch and leaves the search
            // order unchanged.
            switch (sortType)
            {
                case SortItem.SortTypes.CHECKLIST_NUMBER: items = items.OrderBy(c => c.Model.IdServer); break;
                case SortItem.SortTypes.STORE_NUMBER: items = items.OrderBy(c => c.Model.StoreID); break;
                case SortItem.SortTypes.STORE_DESCRIPTION: items = items.OrderBy(c => c.Model.StoreDescription); break;
                case SortItem.SortTypes.STORE_CITY: items = items.OrderBy(c => c.Model.StoreCity); break;
                case SortItem.SortTypes.STORE_STREET: items = items.OrderBy(c => c.Model.StoreStreet); break;
                case SortItem.SortTypes.TEMPLATE: items = items.OrderBy(c => c.Model.Template); break;
                case SortItem.SortTypes.DATETIME: items = items.OrderBy(c => c.Model.ChecklistTestDate); break;
                case SortItem.SortTypes.TESTTYPE: items = items.OrderBy(c => c.Model.TestType); break;
            }

            // Materialising the list and assigning it through the property raises PropertyChanged,
            // so the view rebinds.
            ItemsSource = items.ToList();
            UpdateNavigationBarMenuItems();
        }

        private void Checklist_SelectionChanged(object sender, EventArgs e)
        {
            UpdateNavigationBarMenuItems();
        }

        /// <summary>
        /// An item is active when it fits the number of selected rows and allows the history and
        /// write-protected rows among them. The history item shows whether history rows are shown.
        /// </summary>
        private void UpdateNavigationBarMenuItems()
        {
            // Example: two rows are ticked and one of them is history. SEND needs no history rows,
            // so it is inactive; REPORT allows several rows and history rows, so it is active.
            // With nothing ticked, only SORT qualifies among the ordinary items, because it is
            // neither single- nor multi-select. The write-protect test ignores history rows.
            var selected = SelectedChecklists;
            var history = selected.Any(c => c.IsHistory);
            foreach (var item in NavigationBarMenuItems)
            {
                if (item.Type == MenuItemModel.OptionType.SHOW_HISTORY)
                    item.Active = showHistory;
                else if (selected.Count == 0)
                    item.Active = !item.SingleSelect && !item.MultiSelect;
                else
                    item.Active = (selected.Count == 1 ? item.SingleSelect : item.MultiSelect)
                        && (item.HistorySelect || !history)
                        && (item.WriteProtectSelect || !selected.Any(c => !c.IsHistory && c.IsWriteProtected));
            }
            // The collection itself stays the same object, so a change notification is raised for
            // the view to re-read the Active flags.
            RaisePropertyChanged(() => NavigationBarMenuItems);
        }

        /// <summary>
        /// The index refers to Model.SortItems, the same list SortDescriptions is built from.
        /// </summary>
        private async void OnSortChecklist(int index)
        {
            sortType = Model.SortItems[index].SortType;
            await ShowItems();
        }

        private void OnItemClicked(ChecklistDescriptionViewModel item)
        {
            // The question list gets the local id, the server id and the template name of the
            // clicked row.
            _navigationService.Navigate<QuestionListViewModel, QuestionListModelParameter>(new QuestionListModelParameter
            {
                IdPk = item.Model.Pk.ID,
                PkIdServer = item.Model.IdServer,
                ChecklistTemplateName = item.Model.Template
            });
        }

        /// <summary>
        /// Sends the selected checklists and shows the server numbers they got.
        /// </summary>
        private async void OnSendChecklists()
        {
            // The selection is captured before the await, so only the rows that were sent are
            // updated later, even if the ticks change meanwhile.
            var selected = SelectedChecklists;
            var sessionService = Mvx.IoCProvider.Resolve<ISessionService>();
            ShowLoading();
            // Local checklist ids are sent together with the current user's credentials and the
            // client name from the session.
            var result = await Mvx.IoCProvider.Resolve<ISyncManagerService>().SyncChecklistsToServerAsync(selected.Select(c => c.Model.Pk.ID).ToList(),
                sessionService.CurrentLocalUser.Name, sessionService.CurrentLocalUser.Password, sessionService.ClientName, CancellationToken.None);
            HideLoading();

            // Result maps a local Pk.ID to the server number it was given, and only rows found in
            // the map are updated. A success with a null Result updates nothing and sets no error.
            if (result.Success && result.Result != null)
            {
                foreach (var checklist in selected.Where(c => result.Result.ContainsKey(c.Model.Pk.ID)))
                {
                    checklist.SetPkIdServer(result.Result[checklist.Model.Pk.ID]);
                }
            }
            else if (!result.Success)
            {
                taskResult.SetError(result);
            }
            // Called on every path, whether the send succeeded or failed.
            TaskResultHandling();
        }

        private async void OnGetReport()
        {
            var sessionService = Mvx.IoCProvider.Resolve<ISessionService>();
            // The first selected row is remembered for the report screen, while the request asks
            // for the server ids of every selected row.
            var checklist = SelectedChecklists[0].Model;
            ShowLoading(GetText(ViewCaptions.ChecklistDescriptionListView_LoadReport));
            var result = await Mvx.IoCProvider.Resolve<ISyncManagerService>().GetReportAsync(sessionService.CurrentLocalUser.Name,
                sessionService.CurrentLocalUser.Password, SelectedChecklists.Select(c => c.Model.IdServer).ToList(), CancellationToken.None);
            HideLoading();

            if (result.Success)
            {
                ReportCreated?.Invoke(this, result.Result.PDFLocalPath);
                // The report screen (share, mail) gets the report of the first selected checklist.
                await _navigationService.Navigate<ReportViewModel, ReportViewModelParameters>(new ReportViewModelParameters { ReportWebUrl = result.Result.PDFWebUrl,
                    ReportLocalPath = result.Result.PDFLocalPath, IdServer = checklist.IdServer, ChecklistTitle = checklist.Template });
                // Returning here skips the error handling below.
                return;
            }
            taskResult.SetError(result);
            TaskResultHandling();
        }

        /// <summary>
        /// While history rows are hidden, a deleted checklist takes the history checklists of its
        /// template along; while they are shown, each row is deleted on its own.
        /// </summary>
        private async void OnDeleteChecklists()
        {
            // If the user cancels, nothing is deleted and no loading indicator appears.
            if (!await UserDialogs.Instance.ConfirmAsync(GetText("Dialog_DeleteChecklist"), "", GetText("Button_Confirm"), GetText("Button_Cancle")))
            {
                return;
            }

            ShowLoading(GetText(ViewCaptions.ChecklistDescriptionListView_Deleting));
            var databaseService = Mvx.IoCProvider.Resolve<IDatabaseService>();
            // Rows are deleted one at a time, and each delete call returns before the next row is
            // handled.
            foreach (var checklist in SelectedChecklists)
            {
                if (showHistory)
                    databaseService.DeletePk(checklist.Model.Pk.ID);
                else
                    databaseService.DeletePkWithHistory(checklist.Model.Pk.ID);
            }

            // The model is rebuilt from the database so that deleted rows, and history rows
            // removed with them, disappear from the list.
            Model = await DataService.CreateChecklistDescriptionListModelAsync(true);
            HideLoading();
        }

        /// <summary>
        /// Loads the history of the stores of the selected checklists from the server.
        /// </summary>
        private async void OnStartSyncHistory()
        {
            var sessionService = Mvx.IoCProvider.Resolve<ISessionService>();
            // Store ids are de-duplicated. For example, three rows from stores 7, 7 and 9 give the
            // list [7, 9] and the string "7,9".
            var storeIds = SelectedChecklists.Select(c => c.Model.Pk.IDFi).Distinct().ToList();
            ShowLoading();
            var result = await Mvx.IoCProvider.Resolve<ISyncManagerService>().GetHistoryFromServerAsync(sessionService.CurrentLocalUser.Name,
                sessionService.CurrentLocalUser.Password, storeIds, string.Join(",", storeIds), CancellationToken.None);

            // The model is reloaded whether or not the request succeeded, before the result is
            // checked.
            Model = await DataService.CreateChecklistDescriptionListModelAsync(true);
            HideLoading();

            if (!result.Success)
            {
                taskResult.SetError(result);
                TaskResultHandling();
            }
            else
            {
                ShowNonSyncedPks();
            }
        }

        private void ShowNonSyncedPks()
        {
            // The list is cleared after the alert, so the same ids are reported once. For example,
            // [12, 15] is shown as "12,15" between the two texts.
            if (IdNonSyncedPks != null)
            {
                UserDialogs.Instance.Alert(GetText("DialogSyncOfflineAlreadyExists1") + " " + string.Join(",", IdNonSyncedPks) + " " + GetText("DialogSyncOfflineAlreadyExists2"), GetText("Dialog_Info"));
                IdNonSyncedPks = null;
            }
        }

        /// <summary>
        /// Deletes the history checklists (status -20) before the sync loads them anew; reports the
        /// server number of each.
        /// </summary>
        public void DeleteOldChecklists(Action<string> progress)
        {
            var databaseService = Mvx.IoCProvider.Resolve<IDatabaseService>();
            // Each history checklist's server number is passed to progress before that checklist
            // is deleted.
            foreach (var pk in databaseService.GetAllPk().Where(p => p.Status == Constants.ChecklistStatusHistory))
            {
                progress(pk.IdServer.ToString());
                databaseService.DeletePk(pk.ID);
            }
        }

        private void OnChecklistChanged(ChecklistChangedMessage message)
        {
            // Only a row already in the current model is refreshed; the shown list is not filtered
            // or sorted again.
            var checklist = Model?.ItemsSource?.FirstOrDefault(c => c.Model.Pk.ID == message.IdPk);
            if (checklist != null)
            {
                checklist.Model = DataService.CreateChecklistDescriptionModel(message.IdPk);
            }
        }

        private void OnModelChanged(ModelChangedMessage message)
        {
            // The type check ignores model messages meant for other view models.
            if (message.ViewModelType == GetType() && message.Model is ChecklistDescriptionListModel model)
            {
                Model = model;
            }
        }
    }
}
