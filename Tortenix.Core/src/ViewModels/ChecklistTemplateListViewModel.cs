using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Tortenix.Core.Models;

namespace Tortenix.Core.ViewModels
{
    /// <summary>
    /// Template picker for a new checklist: the ticked templates go into the shared creation data,
    /// then the create screen opens.
    /// </summary>
    public class ChecklistTemplateListViewModel : BaseTortenixViewModel<ChecklistTemplateListModel, object>
    {
        private List<ChecklistTemplateViewModel> itemsSource;
        private MvxCommand checkPressed;
        private readonly IMvxNavigationService _navigationService;

        public string NavigationBarTitle => GetText("ChecklistTemplateListView_NavigationBarTitle");

        public List<ChecklistTemplateViewModel> ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                RaisePropertyChanged(() => ItemsSource);
            }
        }

        public ICommand CheckPressed
        {
            get
            {
                checkPressed = checkPressed ?? new MvxCommand(OnCheckPressed);
                return checkPressed;
            }
        }

        /// <summary>
        /// The cached list is used; RootViewModel clears its ticks before a new checklist is started.
        /// </summary>
        public ChecklistTemplateListViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
            LoadingCaption = GetText("ChecklistTemplateListView_Loading");
            SetCreateModelTask(DataService.CreateChecklistTemplateListModelAsync(), true);
        }

        public override void UpdateData()
        {
            ItemsSource = Model.ItemsSource;
        }

        /// <summary>
        /// Does nothing while no template is ticked.
        /// </summary>
        private void OnCheckPressed()
        {
            var templates = Model.ItemsSource.Where(t => t.IsSelected).Select(t => t.Model).ToList();
            if (templates.Count == 0)
            {
                return;
            }

            DataService.CreateChecklistData.Templates = templates;
            _navigationService.Navigate<CreateChecklistViewModel>();
        }

        protected override async void OnBackPressed()
        {
            base.OnBackPressed();
            await _navigationService.Close(this);
        }
    }
}
