/*
 * List-item view model for one checklist. UpdateData keeps only active states, sorts them by
 * Nummer, builds StateDescriptions index-aligned with Model.States, selects the index of the
 * current status and composes three display rows. A state picked in the dialog arrives through
 * SelectedStateIndex, which also closes the selection. The SetState command then checks
 * completeness rules, writes the new status, marks it for server comparison, optionally stamps the
 * test time, persists it and publishes ChecklistChangedMessage. GetSearchKey builds a search key
 * from the trimmed, non-empty model fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Input;
using MvvmCross;
using Acr.UserDialogs;
using MvvmCross.Commands;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.Utils;

namespace Tortenix.Core.ViewModels
{
    public class ChecklistDescriptionViewModel : BaseListItemViewModel<ChecklistDescriptionModel>
    {
        #region Variables

        private string firstRow;
        private string secondRow;
        private string checklistState;
        private Color stateColor;
        private int checkListInfoImage;
        private string thirdRow;
        private bool isSelected;
        private int selectedStateIndex;
        private MvxCommand statusDialogDismissedCommand;
        private MvxCommand setState;

        #endregion Variables

        #region Properties

        public string FirstRow
        {
            get { return firstRow; }
            set
            {
                if (firstRow == null || !(firstRow.Equals(value)))
                {
                    firstRow = value;
                    RaisePropertyChanged(() => FirstRow);
                }
            }
        }

        public string SecondRow
        {
            get { return secondRow; }
            set
            {
                if (secondRow == null || !(secondRow.Equals(value)))
                {
                    secondRow = value;
                    RaisePropertyChanged(() => SecondRow);
                }
            }
        }

        public string ChecklistState
        {
            get { return checklistState; }
            set
            {
                if (checklistState == null || !(checklistState.Equals(value)))
                {
                    checklistState = value;
                    var green = Color.FromArgb(33, 170, 11);
                    var red = Color.FromArgb(208, 29, 27);
                    // The colour follows the model's numeric status, not the assigned text: green
                    // when the status is above 0, red otherwise. Model must already be set.
                    StateColor = Model.Pk.Status > 0 ? green : red;
                    RaisePropertyChanged(() => ChecklistState);
                }
            }
        }

        public Color StateColor
        {
            get { return stateColor; }
            set
            {
                // Unlike the other setters, this always raises a change, even when the colour is
                // unchanged.
                stateColor = value;
                RaisePropertyChanged(() => StateColor);
            }
        }

        public int CheckListInfoImage
        {
            get { return checkListInfoImage; }
            set
            {
                if (!checkListInfoImage.Equals(value))
                {
                    checkListInfoImage = value;
                    RaisePropertyChanged(() => CheckListInfoImage);
                }
            }
        }

        public string ThirdRow
        {
            get { return thirdRow; }
            set
            {
                if (thirdRow == null || !(thirdRow.Equals(value)))
                {
                    thirdRow = value;
                    RaisePropertyChanged(() => ThirdRow);
                }
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    // SelectionChanged fires only when there are subscribers and the value really
                    // changes. The field is assigned first, so handlers already see the new value.
                    if (SelectionChanged != null)
                    {
                        if (value != isSelected)
                        {
                            isSelected = value;
                            SelectionChanged(this, EventArgs.Empty);
                        }
                    }

                    isSelected = value;
                    RaisePropertyChanged(() => IsSelected);
                }
            }
        }

        public int SelectedStateIndex
        {
            get { return selectedStateIndex; }
            set
            {
                if (selectedStateIndex != value)
                {
                    // An index outside the state list is ignored. Example: with 3 states, a value
                    // of 5 keeps the old index, but IsSelected is still reset and a change is
                    // still raised.
                    if (Model != null && value >= 0 && value < Model.States.Count)
                    {
                        selectedStateIndex = value;
                    }
                    IsSelected = false;
                    RaisePropertyChanged(() => SelectedStateIndex);
                }
            }
        }

        public bool IsHistory
        {
            get { return Model != null && Model.Pk.Status == (int)Enumerables.StatusDb.StatusHistory; }
        }

        public bool IsWriteProtected
        {
            get
            {
                if (Model == null)
                {
                    return false;
                }
                // Looked up in the database on every read, from the entry for the current status.
                return Mvx.IoCProvider.Resolve<IDatabaseService>().GetStByState(Model.Pk.Status).Schreibschutz;
            }
        }

        public List<string> StateDescriptions { get; set; }

        public ICommand StatusDialogDismissedCommand
        {
            get
            {
                statusDialogDismissedCommand = statusDialogDismissedCommand ?? new MvxCommand(OnStatusDialogDismissed);
                return statusDialogDismissedCommand;
            }
        }

        public ICommand SetState
        {
            get
            {
                setState = setState ?? new MvxCommand(OnSetState);
                return setState;
            }
        }

        #endregion Properties

        #region EventHandler

        public event EventHandler SelectionChanged;

        #endregion EventHandler

        #region Methods

        public void SetPkIdServer(int idServer)
        {
            Model.IdServer = idServer;
            SetRows();
        }

        public override string GetSearchKey()
        {
            // Null text fields become empty strings so they can be filtered out below. The date
            // uses the short "d" format of the current culture.
            var KeyList = new List<string>{
                Model.ChecklistID.ToString(),
                Model.StoreID != null?Model.StoreID.Trim():"",
                Model.StoreDescription != null?Model.StoreDescription.Trim():"",
                Model.StoreCity != null?Model.StoreCity.Trim():"",
                Model.StoreStreet != null?Model.StoreStreet.Trim():"",
                Model.Template != null?Model.Template.Trim():"",
                Model.ChecklistTestDate.ToString("d"),
                Model.TestType != null?Model.TestType.Trim():"",
                Model.CheckListState != null?Model.CheckListState.Trim():"",
                Model.IdServer.ToString()
            };
            var keys = KeyList.Where(r => !string.IsNullOrEmpty(r)).ToArray();

            return SearchService.CreateSearchKey(keys);
        }

        public override void UpdateData()
        {
            base.UpdateData();
            // Passive states are removed before any description is built. This keeps
            // StateDescriptions and Model.States the same length and order, which OnSetState
            // relies on when it uses one index for both.
            Model.States = Model.States.Where(x => !x.StatusPassiv).ToList();
            ChecklistState = Model.CheckListState;
            CheckListInfoImage = Model.CheckListInfoImage;

            StateDescriptions = new List<string>();

            // Sorting by Nummer sets the order shown in the state dialog and the meaning of each
            // index.
            Model.States = Model.States.OrderBy(x => x.Nummer).ToList();

            var index = 0;
            foreach (var state in Model.States)
            {
                // If several states match the status, the last one wins. If none matches,
                // SelectedStateIndex keeps its previous value.
                if (Model.Pk.Status == state.Status)
                {
                    SelectedStateIndex = index;
                }
                if (!state.StatusPassiv)
                {
                    if (state.ST_Bez.Count > 0)
                    {
                        StateDescriptions.Add(state.ST_Bez[0].Bezeichnung);
                    }
                    else
                    {
                        Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("ChecklistDescriptionViewModel state.ST_Bez[0].Bezeichnung fehlt. Status Nummer: " + state.Nummer, "ChecklistDescriptionViewModel state.ST_Bez[0].Bezeichnung fehlerhaft");
                        // A placeholder keeps the lists aligned. Example: a state with Nummer 7
                        // and no caption shows "7 missing Translation".
                        StateDescriptions.Add(state.Nummer.ToString() + " missing Translation");
                    }
                }
                index++;
            }
            SetRows();
        }

        private void SetRows()
        {
            FirstRow = Model.StoreID + ", "
                + Model.StoreDescription + ", "
                + Model.StoreCity + ", "
                + Model.StoreStreet;
            // The text ends with a trailing ", " after the date.
            SecondRow = Model.IdServer + ", "
                + Model.ChecklistTestDate.ToString("d") + ", ";
            ThirdRow = Model.Template + ", "
                + Model.TestType;
        }

        private void OnStatusDialogDismissed()
        {
            IsSelected = false;
        }

        private void OnSetState()
        {
            // Only target states flagged KomplettErfasst run these checks; any other state is
            // applied directly.
            if (Model.States[SelectedStateIndex].KomplettErfasst)
            {
                var databaseService = Mvx.IoCProvider.Resolve<IDatabaseService>();
                // Any count above 0 from the database blocks the change, and the user is shown the
                // chosen state in an alert.
                if ((databaseService.checkPkKomplettErfasst(Model.Pk.ID) > 0))
                {
                    UserDialogs.Instance.Alert(GetText("ChecklistDescriptionListView_ErrorStateKomplettErfasst") + System.Environment.NewLine + StateDescriptions[SelectedStateIndex], GetText("Error_Fehler"), "OK");
                    return;
                }
                // A missing option gives null, which is not 1, so the check is skipped. With the
                // option set to 1, any question still lacking a finding blocks the change.
                int? FestellungAlsPflichtFeld = databaseService.GetOptionenWebPosByIdOptionenWebAndBez(Model.Pk.IdOptionenWebErfassung, "FeststellungAlsPflichtfeldWennNichtOk")?.WertInt;
                if (FestellungAlsPflichtFeld == 1 && Mvx.IoCProvider.Resolve<IDatabaseService>().getQuestionIdsWithMissingFeststellung(Model.Pk.ID).Count != 0)
                {
                    UserDialogs.Instance.Alert(GetText("ChecklistDescriptionListView_ErrorStateKomplettErfasst") + System.Environment.NewLine + StateDescriptions[SelectedStateIndex], GetText("Error_Fehler"), "OK");
                    return;
                }
            }

            // The new status is applied in memory, shown in the caption and rows, and then
            // persisted.
            Model.Pk.Status = Model.States[SelectedStateIndex].Status;
            ChecklistState = StateDescriptions[SelectedStateIndex];
            SetRows();

            Mvx.IoCProvider.Resolve<IDatabaseService>().UpdatePkState(Model.Pk);

            // Prüfungsstatus lokal merken für Abgleich mit Server
            if (Model.Pk.AufServerAktuell == 1)
            {
                // Only the value 1 moves to 2; any other value is left as it is.
                Model.Pk.AufServerAktuell = 2;
                Mvx.IoCProvider.Resolve<IDatabaseService>().UpdatePkAufServerAktuell(Model.Pk);
            }

            if (DataService.GetQuestionOptionenById(Model.Pk.IdOptionenWebErfassung).PruefuhrzeitAutomatisch)
            {
                // The date and time are stamped only while Pruefuhrzeit still equals the
                // 1899-12-30 value. The time of day is kept on that same base date. Example: at
                // 14:05:09 it becomes 1899-12-30 14:05:09, converted with ToUtc.
                if (Model.Pk.Pruefuhrzeit == new DateTime(1899, 12, 30).Date.ToUtc())
                {
                    Model.Pk.Pruefdatum = DateTime.Now.Date.ToUtc();
                    Model.Pk.Pruefuhrzeit = new DateTime(1899, 12, 30, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second).ToUtc();
                }
            }

            // Written on every state change, whether or not the time was stamped.
            Mvx.IoCProvider.Resolve<IDatabaseService>().UpdatePkPruefuhrzeit(Model.Pk);

            // Published so that other subscribers can react to the changed checklist.
            FireMessage(new ChecklistChangedMessage(this, Model.Pk.ID));
        }

        #endregion Methods
    }
}
