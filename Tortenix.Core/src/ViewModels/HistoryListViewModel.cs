/*
 * Shows the check history of one question for one checklist. Prepare must run first: it keeps the
 * parameters that Title and UpdateData read, and it starts the model load by question type and the
 * Fi, Fr and Pl ids. UpdateData sorts the loaded entries newest check date first and builds the
 * navigation bar title from the checklist number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Navigation;
using Tortenix.Core.Models;
using Tortenix.Core.Utils;

namespace Tortenix.Core.ViewModels
{
    public class HistoryListViewModel : BaseTortenixViewModel<HistoryListModel, HistoryListParameters>
    {
        private List<HistoryViewModel> _histories;
        public List<HistoryViewModel> Histories
        {
            get { return _histories; }
            set
            {
                _histories = value;
                RaisePropertyChanged(() => Histories);
            }
        }

        public string NavigationBarTitle { get; set; }

        private readonly IMvxNavigationService _navigationService;

        public HistoryListViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Stays null until Prepare runs, so reading Title or calling UpdateData earlier throws.
        /// </summary>
        HistoryListParameters parameter;

        public override void Prepare(HistoryListParameters parameter)
        {
            this.parameter = parameter;

            LoadingCaption = GetText("HistoryView_Loading");

            SetCreateModelTask(DataService.CreateHistoryListModelAsync(parameter.QuestionType, parameter.IdFi, parameter.IdFr, parameter.IdPl), true);
        }

        public string Title
        {
            get
            {
                // For question "Q1" and store "S1" this gives the first text, then 'Q1', then the
                // second text, then 'S1' and a full stop.
                return GetText("HistoryView_Title_01") + " '" + parameter.QuestionName + "' " + GetText("HistoryView_Title_02") + " '" + parameter.StoreDescription + "'.";
            }
        }

        public override void UpdateData()
        {
            // A later Pruefdatum comes first. Entries with the same date are ordered by ascending
            // Pk ID, so IDs 7 and 3 appear as 3, then 7.
            Histories = Model.Histories.OrderByDescending(entry => entry.Model.Pl.Pk.Pruefdatum).ThenBy(entry => entry.Model.Pl.Pk.ID).ToList();

            // For checklist number 42 this is the localized text, a space and 42. The property
            // raises no change notification of its own.
            NavigationBarTitle = GetText("HistoryView_NavigationBarTitle") + " " + parameter.ChecklistNumber.ToString();


            base.UpdateData();
        }

        protected override async void OnBackPressed()
        {
            base.OnBackPressed();
            await _navigationService.Close(this);
        }
    }
    /// <summary>
    /// Filled by the page that opens the history. IdPk is not passed to the model load in Prepare.
    /// </summary>
    public class HistoryListParameters
    {
        public int IdPk { get; set; }
        public int IdPl { get; set; }
        public int IdFi { get; set; }
        public int IdFr { get; set; }
        public string StoreDescription { get; set; }
        public string QuestionName { get; set; }
        public int ChecklistNumber { get; set; }

        public Utils.Enums.FragenTyp QuestionType { get; set; }
    }
}
