/*
 * Shows a list of audit-track entries and hands the picked entry back to the page that opened it.
 * Prepare must run first: it stores the return type from the parameter and starts the model load
 * for that type. UpdateData shows the model's full list, and OnSearchTextChanged replaces it with
 * a filtered list sorted by Aname. A tap fires either an audit-track message or a mail message,
 * depending on the stored return type, and then the page closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services.Messages;
using static Tortenix.Core.Utils.Enums;

namespace Tortenix.Core.ViewModels
{
    public class AuditTrackListViewModel : BaseTortenixViewModel<AuditTrackListModel, AuditTrackListViewModel.AudittrackListParameters>
    {
        /// <summary>
        /// Carries the UserReturnType that decides which message a tap fires.
        /// </summary>
        public class AudittrackListParameters
        {
            public UserReturnType _userReturnType
            {
                get;
                set;
            }
        }

        private List<AuditTrackViewModel> itemsSource;
        public string NavigationBarTitle => GetText("Question_AudiTracker");
        public List<AuditTrackViewModel> ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                // The list instance is replaced rather than edited, so this notification is what
                // refreshes the bound list after loading or searching.
                RaisePropertyChanged(() => ItemsSource);
            }
        }

        private UserReturnType usrReturnType;
        /// <summary>
        /// Written only in Prepare, so it raises no change notification.
        /// </summary>
        public UserReturnType UsrReturnType
        {
            get { return usrReturnType; }
            set { usrReturnType = value; }
        }

        private MvxCommand<AuditTrackViewModel> itemClicked;
        public ICommand ItemClicked
        {
            get
            {
                // Created on first read, so every later binding read gets the same command
                // instance.
                itemClicked = itemClicked ?? new MvxCommand<AuditTrackViewModel>(OnItemClicked);
                return itemClicked;
            }
        }

        private readonly IMvxNavigationService _navigationService;

        public AuditTrackListViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public override void Prepare(AudittrackListParameters parameter)
        {
            UsrReturnType = parameter._userReturnType;
            // The model is loaded for this return type, so the list can differ per purpose.
            // UpdateData reads Model and so depends on this task having produced it.
            SetCreateModelTask(DataService.CreateAuditTrackListModelAsync(UsrReturnType), true);
        }

        public override void UpdateData()
        {
            // Shows the model's entries unfiltered and in model order.
            ItemsSource = Model.ItemsSource;
        }

        public async Task OnSearchTextChanged(string input)
        {
            // The search always runs over the full model list, not the list currently shown, so
            // each new search text starts again from all entries.
            var list = await Mvx.IoCProvider.Resolve<ISearchService>().GetItems<AuditTrackViewModel>(input, Model.ItemsSource, Model.SearchKeys, Model.SearchDictionary);
            // Sorted by Aname with the default string comparer. For example, "Meyer" and "Adler"
            // come back as "Adler", "Meyer".
            ItemsSource = list.OrderBy(entry => entry.Model.Syanm.Aname).ToList();
        }
        protected override async void OnBackPressed()
        {
            base.OnBackPressed();
            await _navigationService.Close(this);
        }

        private async void OnItemClicked(AuditTrackViewModel item)
        {
            // A null item, for example when the command runs without a parameter, fires no message
            // but still closes the page.
            if (item != null)
            {
                // To, CC and BCC all send the same mail message and differ only in the type passed
                // along; Audittrack adds an audit-track entry instead.
                if (UsrReturnType == UserReturnType.Audittrack)
                {
                    FireMessage(new AddAudittrackMessage(this, item));
                }
                else if (UsrReturnType == UserReturnType.To)
                {
                    FireMessage(new AddMailToMessage(this, item, UsrReturnType));
                }
                else if (UsrReturnType == UserReturnType.CC)
                {
                    FireMessage(new AddMailToMessage(this, item, UsrReturnType));
                }
                else if (UsrReturnType == UserReturnType.BCC)
                {
                    FireMessage(new AddMailToMessage(this, item, UsrReturnType));
                }
            }

            // Reached on every tap, including a null item or an unmatched return type, so a tap
            // always closes the page.
            base.OnBackPressed();
            await _navigationService.Close(this);
        }
    }
}
