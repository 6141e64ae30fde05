/*
 * Shows the questions of one checklist and controls how the page is left. Prepare keeps the
 * parameter and starts the model load by IdPk. UpdateData then swaps in the model's question view
 * models, subscribes to their events, builds the shared detail container and raises ListLoaded.
 * OnErfasst validates the checklist, sets its recorded status, stores it and fires
 * ChecklistChangedMessage before closing. A back press first clamps and saves evaluation inputs,
 * then may ask about missing findings, and may flag the affected questions instead of closing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Settings;

namespace Tortenix.Core.ViewModels
{
    public class QuestionListViewModel : BaseTortenixViewModel<QuestionListModel, QuestionListModelParameter>
    {
        private List<BaseQuestionViewModel> itemsSource;
        public List<BaseQuestionViewModel> ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                RaisePropertyChanged(() => ItemsSource);
            }
        }

        private string title;
        public string Title
        {
            get
            {
                // Each read rebuilds the text from Parameter through the setter, which notifies
                // only when the text changed. PkIdServer 17 with template "Basic" gives "17
                // Basic". Reading before Prepare throws.
                Title = Parameter.PkIdServer.ToString() + " " + Parameter.ChecklistTemplateName;
                return title;
            }
            set
            {
                if (title == null || !title.Equals(value))
                {
                    title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        public override void Prepare(QuestionListModelParameter parameter)
        {
            Parameter = parameter;
            // Cleared again at the end of UpdateData, once the list is in place.
            Bussy = true;
            LoadingCaption = GetText("Question_Loading");
            SetCreateModelTask(DataService.CreateQuestionListModelAsync(Parameter.IdPk, true), true);
        }

        private readonly IMvxNavigationService _navigationService;

        public QuestionListViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public QuestionListModelParameter Parameter { get; set; }

        MvxCommand erfasstCommand;

        public ICommand ErfasstCommand
        {
            get
            {
                erfasstCommand = erfasstCommand ?? new MvxCommand(OnErfasst);
                return erfasstCommand;
            }
        }

        bool _erfasstButtonAktiv;

        /// <summary>
        /// Btn Erfasst anzeigen wenn Parameter == 1
        /// </summary>
        public bool ErfasstButtonAktiv
        {
            // Recomputed on every read from the database; the setter's field is not read here. A
            // missing option counts as enabled, because opt?.WertInt is then null, not 0.
            get
            {
                if (Model == null)
                    return false;
                var db = Mvx.IoCProvider.Resolve<IDatabaseService>();
                var opt = db.GetOptionenWebPosByIdOptionenWebAndBez(Model.Pk.IdOptionenWebErfassung, "AktionErfasst");
                if (opt?.WertInt == 0)
                    return false;

                var status = db.GetStByState(Model.Pk.Status);
                // An already recorded status hides the button, so a checklist cannot be marked
                // twice this way.
                if (status.Erfasst)
                    return false;

                return true;
            }
            set
            {
                _erfasstButtonAktiv = value;
                RaisePropertyChanged(() => ErfasstButtonAktiv);
            }
        }

        /// <summary>
        /// Status Erfasst is set
        /// </summary>
        private async void OnErfasst()
        {
            var db = Mvx.IoCProvider.Resolve<IDatabaseService>();
            // The target status. Without one, the user gets an alert and the checklist stays
            // unchanged.
            var st = db.getStateErfasst();
            if (st == null)
            {
                UserDialogs.Instance.Alert(GetText("Error_No_State_with_KomplettErfasst2"), GetText("Error_Fehler"), GetText("Button_Confirm"));
                return;
            }

            // The extra checks apply only when the target status is KomplettErfasst.
            if (st.KomplettErfasst)
            {
                // Any count above zero blocks the change. The alert appends the state's first
                // label when it has one.
                if (db.checkPkKomplettErfasst(Model.Pk.ID) > 0)
                {
                    UserDialogs.Instance.Alert(GetText("ChecklistDescriptionListView_ErrorStateKomplettErfasst") + Environment.NewLine + (st.ST_Bez?.Count > 0 ? st.ST_Bez[0].Bezeichnung : ""), GetText("Error_Fehler"), GetText("Button_Confirm"));
                    return;
                }

                //Optionswerte prüfen ob bei NichtOk eine Feststellung vorhanden sein muss
                if (db.GetOptionenWebPosByIdOptionenWebAndBez(Model.Pk.IdOptionenWebErfassung, "FeststellungAlsPflichtfeldWennNichtOk")?.WertInt == 1)
                {
                    if (Mvx.IoCProvider.Resolve<IDatabaseService>().getQuestionIdsWithMissingFeststellung(Model.Pk.ID).Count > 0)
                    {
                        UserDialogs.Instance.Alert(GetText("ChecklistDescriptionListView_ErrorStateKomplettErfasst") + Environment.NewLine + (st.ST_Bez?.Count > 0 ? st.ST_Bez[0].Bezeichnung : ""), GetText("Error_Fehler"), GetText("Button_Confirm"));
                        return;
                    }
                }
            }

            // The status is stored before the message fires and the page closes.
            Model.Pk.Status = st.Status;
            Mvx.IoCProvider.Resolve<IDatabaseService>().UpdatePkState(Model.Pk);

            // Only the value 1 is moved to 2; any other value is left as it is.
            if (Model.Pk.AufServerAktuell == 1)
            {
                Model.Pk.AufServerAktuell = 2;
                Mvx.IoCProvider.Resolve<IDatabaseService>().UpdatePkAufServerAktuell(Model.Pk);
            }

            FireMessage(new ChecklistChangedMessage(this, Model.Pk.ID));
            await _navigationService.Close(this);
        }
        

        /// <summary>
        /// Raised last in UpdateData, after the list and the detail container are set.
        /// </summary>
        public event EventHandler ListLoaded;

        public Task SaveLastSelectedQuestion()
        {
            // Runs on a worker thread. OnBackPressed awaits the returned task, while SaveData does
            // not.
            return Task.Run(() => {
                int i = 0;
                if (ItemsSource != null)
                {
                    while (i < ItemsSource.Count)
                    {
                        // The exact type is compared, so subclasses of EvaluationQuestionViewModel
                        // are skipped.
                        if (ItemsSource[i].GetType() == typeof(EvaluationQuestionViewModel))
                        {
                            var vm = ItemsSource[i] as EvaluationQuestionViewModel;
                            if (vm.EvaluationInput == "" || vm.EvaluationInput == null)
                            {
                                i++;
                                continue;
                            }
                            try
                            {
                                // Parsed with the current culture. "150" becomes "100" and Update
                                // runs. "abc" throws and is cleared to "" without Update. Values
                                // up to 100, including negatives, stay unchanged.
                                decimal evaluationNumber = Convert.ToDecimal(vm.EvaluationInput);
                                if (evaluationNumber > 100)
                                {
                                    vm.EvaluationInput = "100";
                                    vm.Update.Execute(null);
                                }
                                
                            }
                            catch (Exception)
                            {
                                vm.EvaluationInput = "";
                            }
                        }
                        i++;
                    }
                }

                return;
            });
            
        }

        public override void UpdateData()
        {
            if (this.ItemsSource != null)
            {
                foreach (var item in this.ItemsSource)
                {
                    // Old items are unsubscribed and closed so they stop writing
                    // ShowViewModelCalled after being replaced.
                    item.ShowViewModelCalledEvent -= Item_ShowViewModelCalledEvent;
                    item.OnClose();
                }
                this.ItemsSource.Clear();
            }


            ItemsSource = Model.ItemsSource;

            foreach (var item in ItemsSource)
            {
                item.ShowViewModelCalledEvent += Item_ShowViewModelCalledEvent;
            }

            // Built from the newly assigned list, so it has to follow the assignment above.
            DataService.QuestionDetailContainerModel = DataService.CreateQuestionDetailContainerModel(ItemsSource);

			base.UpdateData();

			Trace.Info("Anzahl Elemente " + ItemsSource.Count.ToString());

            Bussy = false;

            // A pending show-question request is consumed once a list has loaded with a selected
            // id other than -1.
            if (AppSettings.SelectedQuestionId != -1 && AppSettings.ShowQuestion)
            {
                AppSettings.ShowQuestion = false;
            }
            
            // Raised last, so handlers see the filled list, the container and Bussy already false.
            ListLoaded?.Invoke(this, EventArgs.Empty);
        }

        public override void SaveData()
        {
            // Starts the clamp-and-save task and returns without waiting for it.
            SaveLastSelectedQuestion();
        }

        private void Item_ShowViewModelCalledEvent(object sender, Utils.EventArgs<bool> e)
        {
            ShowViewModelCalled = e.Value;
        }

        public async Task OnSearchTextChanged(string input)
        {
            // Filters the model's full list and keeps the order the search service returns,
            // without sorting.
            ItemsSource = await Mvx.IoCProvider.Resolve<ISearchService>().GetItems(input, Model.ItemsSource, Model.SearchKeys, Model.SearchDictionary);
        }

        protected override async void OnBackPressed()
        {
            // The loading overlay covers the save, which runs only when a checklist is loaded.
            ShowLoading("Speichere Frage");
            if(Model?.Pk != null)
            await SaveLastSelectedQuestion();

            HideLoading();

            // Without a model or checklist there is no option to read, so the page closes.
            var option = Model?.Pk == null ? null : DataService.GetQuestionOptionenById(Model.Pk.IdOptionenWebErfassung);

            if (option == null)
            {
                base.OnBackPressed();
                await _navigationService.Close(this);
                return;
            }

            //Optionswerte prüfen ob bei NichtOk eine Feststellung vorhanden sein muss
            if (option.FeststellungAlsPflichtfeldWennNichtOk && Model.ItemsSource.Count > 0)
            {

                List<Pl> questionsWithMissingFeststellung = Mvx.IoCProvider.Resolve<IDatabaseService>().getQuestionIdsWithMissingFeststellung(Model.Pk.ID);
                // With no missing findings the page closes without a prompt.
                if(questionsWithMissingFeststellung.Count == 0)
                {
                    base.OnBackPressed();
                    await _navigationService.Close(this);
                    return;
                }
                else if(questionsWithMissingFeststellung.Count == 1)
                {
                    // With exactly one missing finding on an evaluation question whose input is
                    // "", the page also closes without a prompt. The type is matched by its full
                    // name.
                    BaseQuestionViewModel questionModel = Model.ItemsSource.Find(tmp => tmp.Model.Pl.IDFr == questionsWithMissingFeststellung[0].IDFr);
                    if (questionModel.GetType().FullName == "Tortenix.Core.ViewModels.EvaluationQuestionViewModel" && (questionModel as EvaluationQuestionViewModel).EvaluationInput == "")
                    {
                        base.OnBackPressed();
                        await _navigationService.Close(this);
                        return;
                    }
                }
                // Yes closes despite the missing findings. No keeps the page open and flags the
                // questions.
                if (await UserDialogs.Instance.ConfirmAsync(GetText("QuestionList_FeststellungMissing"), null, GetText("Button_Yes"), GetText("Button_No")))
                {
                    base.OnBackPressed();
                    await _navigationService.Close(this);
                }
                else
                {
                    // Walks the displayed list, which may be a search result, so questions hidden
                    // by a search are not flagged. Every shown item gets Fehler set or reset.
                    foreach (var viewModel in itemsSource)
                    {
                        if (questionsWithMissingFeststellung.Any(res => res.IDFr == viewModel.Model.Pl.IDFr))
                        {
                            viewModel.Fehler = true;
                        }
                        else
                        {
                            viewModel.Fehler = false;
                        }
                    }

                    // The list instance is unchanged, so this notification makes the rows redraw
                    // their Fehler state.
                    RaisePropertyChanged(() => ItemsSource);
                    return;
                }
            }

            // An option that does not require findings leads straight to closing.
            base.OnBackPressed();
            await _navigationService.Close(this);
        }

        public void ShowCKBezeichnungError()
        {
            // If a template with this name is found, no warning is shown.
            var ckDABezeichnung = Mvx.IoCProvider.Resolve<IDatabaseService>().getCkbyBezeichnung(Model.Pk.CKBezeichnung);
            if (ckDABezeichnung != null)
                return;

            // The German text is used when the UI language is DE, and English in every other case.
            if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpper() == "DE")
            {
                UserDialogs.Instance.AlertAsync("Der Audit Track Bearbeiter kann nicht automatisch befüllt werden, da die Checklistenvorlage " + Model.Pk.CKBezeichnung + " nicht ermittelt werden konnte." + Environment.NewLine +
                        "Bitte wählen Sie den Audit Track Bearbeiter und den Termin manuell aus.", "Warnung");
            }
            else
            {
                UserDialogs.Instance.AlertAsync("The Audit Track editor cannot be filled in automatically because the checklist template of " + Model.Pk.CKBezeichnung + " could not be found." + Environment.NewLine + "Please select the audit track editor and the date manually.", "Warning");
            }
        }

        public override void OnClose()
        {
            if (itemsSource != null)
            {
                ItemsSource.Clear();
            }
            // These list settings are reset so the next question list starts with fresh values.
            AppSettings.NumQuestionsInList = 0;
            AppSettings.QuestionListYPos = 0;
            AppSettings.ChecklistVisible = false;
            base.OnClose();
        }
    }
}
