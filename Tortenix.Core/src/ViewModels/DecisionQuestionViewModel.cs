/*
 * Runs a two-way decision question with three choices. The highest and lowest rating classes of
 * Model.Pk.Bk.Bl (ordered by Note1) are two of them; the third is a "not tested" default without a
 * Bl. UpdateData rebuilds the items, and SetDecisionItem restores the selection from Model.Pl.
 * OnUpdate calls SaveDecision, which writes Bewertung (100 or 0), the risk factor and
 * Durchgefuehrt. It then assigns the audit-track handler and due date, and saves. Text modules can
 * pick an answer while the default is selected. OnTryLeaveQuestion can block leaving when the
 * lowest answer lacks findings text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Commands;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Utils;
using Tortenix.Core.Services.Interfaces;
using MvvmCross;
using Acr.UserDialogs;

namespace Tortenix.Core.ViewModels
{
    public class DecisionQuestionViewModel : BaseQuestionViewModel
    {
        /// <summary>
        /// The list and the three item fields refer to the same objects; UpdateData replaces them
        /// together.
        /// </summary>
        private List<DecisionItem> decisionItems;
        private DecisionItem selectedItem;
        private MvxCommand updateDecisionItem;

        /// <summary>
        /// Identity of these items matters: SaveDecision compares against defaultItem by reference
        /// and against highestItem by Index.
        /// </summary>
        private DecisionItem highestItem;
        private DecisionItem lowestItem;
        private DecisionItem defaultItem;


        public List<DecisionItem> DecisionItems
        {
            get { return decisionItems; }
            set
            {
                decisionItems = value;
                RaisePropertyChanged(() => DecisionItems);
            }
        }

        public DecisionItem SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        public ICommand UpdateDecisionItem
        {
            get
            {
                // Created on first access and reused afterwards.
                updateDecisionItem = updateDecisionItem ?? new MvxCommand(OnUpdateDecisionItem);
                return updateDecisionItem;
            }
        }

        private void OnUpdateDecisionItem()
        {
            // If several items report Selected, the last one in the list wins; SaveDecision uses
            // the same rule.
            foreach (DecisionItem item in DecisionItems)
            {
                if (item.Selected)
                {
                    SelectedItem = item;
                }
            }
        }

        protected override void OnUpdate()
        {
            if (Model != null)
            {
                SaveDecision();
                // On Windows Phone the item flags are re-synced from Model.Pl after saving.
                if (Constants.IsWindowsPhone)
                {
                    SetDecisionItem();
                }

                base.OnUpdate();
            }
        }

        private void SaveDecision()
        {
            DecisionItem selectedDecisionItem = null;

            foreach (DecisionItem item in DecisionItems)
            {
                if (item.Selected)
                {
                    selectedDecisionItem = item;
                }
            }

            if (selectedDecisionItem != null)
            {
                // Picking either rated answer clears NotTestable; picking the default leaves it as
                // is.
                if (selectedDecisionItem != defaultItem)
                {
                    NotTestable = false;
                }

                // Model values are rewritten only when the selection differs from the last one
                // seen. The audit-track assignment and the save below run on every call.
                if (SelectedItem == null || SelectedItem != selectedDecisionItem)
                {
                    SelectedItem = selectedDecisionItem;

                    // The default item has no Bl, so the row becomes unperformed while Bewertung
                    // is left unchanged.
                    if (selectedDecisionItem.Bl == null)
                    {
                        Model.Pl.Durchgefuehrt = false;
                    }
                    else
                    {
                        // The rating is binary: 100 when the highest item (Index 0) is chosen,
                        // otherwise 0. When Entfaellt is set, the values are still written but
                        // Durchgefuehrt stays false.
                        Model.Pl.Bewertung = selectedDecisionItem.Index == highestItem.Index ? 100 : (float)0.0;
                        Model.Pl.DynamischerRisikofaktor = selectedDecisionItem.Bl.DynamischerRisikofaktor;

                        if (!Model.Pl.Entfaellt)
                        {
                            Model.Pl.Durchgefuehrt = true;
                        }
                    }
                }
            }

            StandardATBearbeiterUndPrüfterminZuordnen();

            SaveDataToDb();
        }

        public void SetDecisionItem()
        {
            // Bewertung is a float, so 100 is matched with a tolerance. Example: performed with
            // 100.0 selects the highest item; performed with 0 or 50 selects the lowest.
            if (!Model.Pl.Durchgefuehrt)
            {
                defaultItem.Selected = true;
                highestItem.Selected = false;
                lowestItem.Selected = false;
                // The backing field is set directly so that one change notification is raised at
                // the end.
                selectedItem = defaultItem;
            }
            else if (System.Math.Abs(Model.Pl.Bewertung - 100) < 0.000001)
            {
                defaultItem.Selected = false;
                highestItem.Selected = true;
                lowestItem.Selected = false;
                selectedItem = highestItem;
            }
            else
            {
                defaultItem.Selected = false;
                highestItem.Selected = false;
                lowestItem.Selected = true;
                selectedItem = lowestItem;
            }

            RaisePropertyChanged(() => SelectedItem);
        }

        public override void onNotTestable()
        {
            // Here the save comes before UpdateData, so the stored row has Bewertung 0 and the
            // rebuild then selects the default item.
            Model.Pl.Durchgefuehrt = false;
            Model.Pl.Bewertung = 0;
            SaveDataToDb();
            UpdateData();
        }

        public override void UpdateData()
        {
            // Fresh items are made on each call, so old references no longer match defaultItem in
            // SaveDecision.
            highestItem = new DecisionItem();
            lowestItem = new DecisionItem();
            defaultItem = new DecisionItem();

            if (Model.Pk.Bk != null && Model.Pk.Bk.Bl != null)
            {
                // The first entry has the highest Note1 and the last the lowest; with a single
                // class both items share it. Labels come from the first BL_Bez entry. Without
                // classes, neither rated item has a Bl or label.
                List<Bl> wertungsklassen = Model.Pk.Bk.Bl.OrderByDescending(entry => entry.Note1).ToList();

                if (wertungsklassen.Count > 0)
                {
                    highestItem.Bl = wertungsklassen[0];
                    highestItem.Label = highestItem.Bl.BL_Bez[0].Bezeichnung;

                    lowestItem.Bl = wertungsklassen[wertungsklassen.Count - 1];
                    lowestItem.Label = lowestItem.Bl.BL_Bez[0].Bezeichnung;
                    defaultItem.Label = GetText("Question_NotTested");
                }
            }

            List<DecisionItem> tempItems = new List<DecisionItem> { highestItem, lowestItem, defaultItem };

            // Indexes become 0 (highest), 1 (lowest), 2 (default), the order SaveDecision's Index
            // comparison relies on.
            for (int i = 0; i < tempItems.Count; i++)
            {
                tempItems[i].Index = i;
            }

            // The previous list is emptied before the new one is assigned.
            if (DecisionItems != null)
            {
                DecisionItems.Clear();
            }

            DecisionItems = tempItems;
            SetDecisionItem();

            base.UpdateData();
        }

        private void StandardATBearbeiterUndPrüfterminZuordnen()
        {
            // Proceeds only when the module flag of the licence row for this program is set and
            // both the PlTermin and AuditTrack options are on.
            if (!(Mvx.IoCProvider.Resolve<IDatabaseService>().GetSyLizByProgramm("Tortenix 4").ZModul17JN && Options.PlTermin && Options.AuditTrack))
            {
                return;
            }

            Ck ck = Mvx.IoCProvider.Resolve<IDatabaseService>().getCkbyBezeichnung(Model.Pk.CKBezeichnung);

            if (ck == null)
            {
                Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("CK = null EvaluationQuestionViewModel.StandardATBearbeiterUndPrüfterminZuordnen()", "CK = null DecisionQuestionViewModel.StandardATBearbeiterUndPrüfterminZuordnen() CKBezeichnung " + Model.Pk.CKBezeichnung);
                return;
            }

            // With no threshold configured, the current handler and appointment are left
            // untouched.
            if (!ck.AutomATUnterErfuellung.HasValue)
            {
                return;
            }

            // The threshold is compared with the chosen class's Note1, not with the binary
            // Bewertung.
            float bewertung = Model.Pl.Bewertung;

            DecisionItem selectedDescisionItem = null;

            foreach (DecisionItem item in DecisionItems)
            {
                if (item.Selected)
                {
                    selectedDescisionItem = item;
                }
            }

            if (selectedDescisionItem.Bl != null)
            {
                bewertung = selectedDescisionItem.Bl.Note1;
            }
            else
            {
                // The default answer clears the handler and appointment.
                Model.Pl.IDAuditTrackBearbeiter = 0;
                SelectedAuditTrackAgent = "";
                AppointmentValue = Constants.DefaultAppointmentDateTime;
                Model.Pl.Termin = Constants.DefaultAppointmentDateTime;
                Appointment = "";
                return;
            }

            // Example: with threshold 50, Note1 30 assigns the standard handler and a due date,
            // while Note1 80 clears them.
            if (ck.AutomATUnterErfuellung.Value > System.Convert.ToDecimal(bewertung))
            {
                for (int i = 0; Model.AuditTrackers != null && i < Model.AuditTrackers.Count; i++)
                {
                    // The display name comes from the SyAnm entry whose ID matches the standard
                    // handler.
                    if (Model.AuditTrackers[i] is SyAnm item && item.ID == Model.Pl.StandardIDATBearbeiter)
                    {
                        SelectedAuditTrackAgent = item.Anrede;
                    }
                }

                Model.Pl.IDAuditTrackBearbeiter = Model.Pl.StandardIDATBearbeiter;
                System.DateTime today = System.DateTime.Now;
                // The due date is StandardATTage days from now, including the current time of day;
                // only its date part is displayed.
                Model.Pl.Termin = today.AddDays(Model.Pl.StandardATTage);
                Appointment = Model.Pl.Termin.Date.ToDisplayString();
            }
            else 
            {
                Model.Pl.IDAuditTrackBearbeiter = 0;
                SelectedAuditTrackAgent = "";
                AppointmentValue = Constants.DefaultAppointmentDateTime;
                Model.Pl.Termin = Constants.DefaultAppointmentDateTime;
                Appointment = "";
            }
        }

        public override void AddTextModules(List<TextModuleViewModel> textModules)
        {
            if (textModules != null && textModules.Count > 0)
            {
                // Only the first module's Evaluation counts: "100" selects the highest answer and
                // anything else the lowest. An answer already chosen is not overridden.
                if (defaultItem.Selected)
                {
                    if (textModules[0].Evaluation.Equals("100"))
                    {
                        defaultItem.Selected = false;
                        highestItem.Selected = true;
                        lowestItem.Selected = false;
                        selectedItem = highestItem;
                        Model.Pl.Durchgefuehrt = true;
                        Model.Pl.Bewertung = 100;
                        if (highestItem.Bl != null)
                        {
                            Model.Pl.DynamischerRisikofaktor = highestItem.Bl.DynamischerRisikofaktor;
                        }
                        // selectedItem already holds the new item, so SaveDecision skips its
                        // change branch. That is why the rating, flag and risk factor are set
                        // directly before it. SaveDecision still assigns the audit track and
                        // saves.
                        SaveDecision();
                        RaisePropertyChanged(() => SelectedItem);
                    }
                    else
                    {
                        defaultItem.Selected = false;
                        highestItem.Selected = false;
                        lowestItem.Selected = true;
                        selectedItem = lowestItem;
                        Model.Pl.Durchgefuehrt = true;
                        Model.Pl.Bewertung = 0;
                        if (lowestItem.Bl != null)
                        {
                            Model.Pl.DynamischerRisikofaktor = lowestItem.Bl.DynamischerRisikofaktor;
                        }
                        SaveDecision();
                        RaisePropertyChanged(() => SelectedItem);
                    }
                }

                // The base class receives the modules only when the list is non-empty.
                base.AddTextModules(textModules);
            }
        }

        public override bool OnTryLeaveQuestion()
        {
            List<OptionenWebPos> Optionen = Mvx.IoCProvider.Resolve<IDatabaseService>().GetOptionenWebPosByOptionenWebId(Model.Pk.IdOptionenWebErfassung).FindAll(b => b.Bezeichnung == "FeststellungAlsPflichtfeldWennNichtOk");
            // The rule applies only when exactly one option row of this name exists and its value
            // is 1.
            if (Optionen.Count == 1 && Optionen[0].WertInt == 1)
            {
                // Choosing the lowest answer with no findings text shows an alert and returns
                // false to keep the user on the question.
                if (lowestItem.Selected)
                {
                    if (string.IsNullOrEmpty(Model.Pl.Beanstandungen))
                    {
                        UserDialogs.Instance.Alert(GetText("Dialog_Diagnosis_missing"));
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
