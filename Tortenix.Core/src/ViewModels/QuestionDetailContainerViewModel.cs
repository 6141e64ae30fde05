/*
 * Hosts the question detail screen. It holds the question view models from
 * DataService.QuestionDetailContainerModel, tracks the selected index with its HasNext and
 * HasPrevious flags, and forwards text-module and audit-track messages to the selected question.
 * Next, previous and back first ask the current question whether it may be left, then cap an
 * evaluation input above 100 and move the IsSelected flag. For the newly selected question the Pl
 * row is reloaded from the database. The index is stored in AppSettings.SelectedQuestionId so the
 * last question can be selected again later. Handlers attached in the constructor and in
 * UpdateData are removed in OnClose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.UI;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using Tortenix.Core.Utils.Settings;

namespace Tortenix.Core.ViewModels
{
    public class QuestionDetailContainerViewModel : BaseTortenixViewModel<QuestionDetailContainerModel, object>, IVisible
    {
        private BaseQuestionViewModel selectedQuestion;
        private ObservableCollection<BaseQuestionViewModel> itemsSource;

        private bool hasNext;
        private bool hasPrevious;
        private bool isAtStandardwerteButtonVisible;
        private bool questionHasImage;
        private bool questionCanHaveArticles;
        /// <summary>
        /// Nullable so the first assignment, even to 0, counts as a change and computes HasNext and
        /// HasPrevious.
        /// </summary>
        private int? selectedQuestionIndex;
        private MvxCommand cameraButtonPressed;
        private MvxCommand barcodeButtonPressed;
        /// <summary>
        /// Tokens are kept so OnClose can unsubscribe the same subscriptions.
        /// </summary>
        private MvxSubscriptionToken addTextModuleSubToken;
        private MvxSubscriptionToken addAudittrackSubToken;

        private IDatabaseService dataBase;

        /// <summary>
        /// True when either audit-track option is enabled for the selected question.
        /// </summary>
        public bool AuditTrack
        {
            get { return SelectedQuestion.Options.AuditTrack || SelectedQuestion.Options.AuditTrackBearbeiter; }
        }

        public string TextmoduleTitle
        {
            get { return GetText("Question_Textmodule"); }
        }

        public string HistoryTitle
        {
            get { return GetText("Question_History"); }
        }

        /// <summary>
        /// Raises a change notification on every assignment, even when the same question is set
        /// again.
        /// </summary>
        public BaseQuestionViewModel SelectedQuestion
        {
            get { return this.selectedQuestion; }
            set
            {
                this.selectedQuestion = value;
                RaisePropertyChanged(() => this.SelectedQuestion);
            }
        }

        public ObservableCollection<BaseQuestionViewModel> ItemsSource
        {
            get { return this.itemsSource; }
            set
            {
                this.itemsSource = value;
                RaisePropertyChanged(() => this.ItemsSource);
            }
        }

        public bool HasNext
        {
            get { return this.hasNext; }
            set
            {
                if (this.HasNext != value)
                {
                    this.hasNext = value;
                    RaisePropertyChanged(() => this.HasNext);
                }
            }
        }

        public bool HasPrevious
        {
            get { return this.hasPrevious; }
            set
            {
                if (this.hasPrevious != value)
                {

                    this.hasPrevious = value;
                    RaisePropertyChanged(() => this.HasPrevious);
                }
            }
        }

        /// <summary>
        /// Inverse of the question's ATStandardwerteVerwenden option.
        /// </summary>
        public bool IsAtStandardwerteButtonVisible
        {
            get { return !this.selectedQuestion.Model.Options.ATStandardwerteVerwenden; }
        }

        public bool QuestionHasImage
        {
            get { return this.questionHasImage; }
            set
            {
                this.questionHasImage = value;
                RaisePropertyChanged(() => this.QuestionHasImage);
            }
        }

        public bool QuestionCanHaveArticles
        {
            get { return this.questionCanHaveArticles; }
            set
            {
                if (questionCanHaveArticles != value)
                {
                    this.questionCanHaveArticles = value;
                    RaisePropertyChanged(() => this.QuestionCanHaveArticles);
                }
            }
        }

        /// <summary>
        /// The setter derives the navigation flags and needs ItemsSource to be set. Example: with 3
        /// questions, index 2 gives HasNext false and HasPrevious true; a single question at index
        /// 0 gives both false.
        /// </summary>
        public int SelectedQuesitonIndex
        {
            get { return this.selectedQuestionIndex.GetValueOrDefault(); }
            private set
            {
                if (this.selectedQuestionIndex != value)
                {
                    this.selectedQuestionIndex = value;

                    if (SelectedQuesitonIndex == this.ItemsSource.Count - 1)
                        this.HasNext = false;
                    else
                        this.HasNext = true;

                    if (SelectedQuesitonIndex == 0)
                        this.HasPrevious = false;
                    else
                        this.HasPrevious = true;

                    RaisePropertyChanged(() => this.SelectedQuesitonIndex);
                }
            }
        }

        /// <summary>
        /// Each command is created on first access and then reused.
        /// </summary>
        public ICommand CameraButtonPressed
        {
            get
            {
                cameraButtonPressed = cameraButtonPressed ?? new MvxCommand(new Action(this.OnCameraButtonPressed));
                return this.cameraButtonPressed;
            }
        }

        public ICommand BarcodeButtonPressed
        {
            get
            {
                barcodeButtonPressed = barcodeButtonPressed ?? new MvxCommand(new Action(this.OnBarcodeButtonPressed));
                return this.barcodeButtonPressed;
            }
        }

        private MvxCommand nextQuestion;
        public ICommand NextQuestion
        {
            get
            {
                nextQuestion = nextQuestion ?? new MvxCommand(new Action(this.OnNextQuestion));
                return nextQuestion;
            }
        }

        private MvxCommand previousQuestion;
        public ICommand PreviousQuestion
        {
            get
            {
                previousQuestion = previousQuestion ?? new MvxCommand(new Action(this.OnPreviousQuestion));
                return previousQuestion;
            }
        }

        public bool Prioritaten = true;
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// The model is taken from the shared DataService rather than from navigation parameters.
        /// </summary>
        public QuestionDetailContainerViewModel(IMvxNavigationService navigationService)
        {
            this._navigationService = navigationService;
            LoadingCaption = GetText("Question_Loading");
            this.addTextModuleSubToken = this.Subscribe<AddTextModuleMessage>(this.OnAddTextModule);
            this.addAudittrackSubToken = this.Subscribe<AddAudittrackMessage>(this.OnAddAudittrack);
            dataBase = Mvx.IoCProvider.Resolve<IDatabaseService>();
            this.Model = DataService.QuestionDetailContainerModel;
        }

        /// <summary>
        /// Handlers are detached from the old questions before the list is rebuilt, so reusing the
        /// same question instances does not attach the handler twice.
        /// </summary>
        public override void UpdateData()
        {
            if (this.ItemsSource != null)
            {
                foreach (BaseQuestionViewModel question in this.ItemsSource)
                {
                    question.ShowViewModelCalledEvent -= Question_ShowViewModelCalledEvent;
                }
                this.ItemsSource.Clear();
            }

            var itemsSource = new ObservableCollection<BaseQuestionViewModel>();

            foreach (BaseQuestionViewModel itemViewModel in this.Model.Questions)
            {
                itemsSource.Add(itemViewModel);
                itemViewModel.ShowViewModelCalledEvent += Question_ShowViewModelCalledEvent;
            }

            this.ItemsSource = itemsSource;
            // Selection must run before the image check below, which dereferences
            // selectedQuestion. If no question is flagged IsSelected and the stored index is -1 or
            // out of range, the first question is selected.
            this.SetSelectedQuesitonIndex();
            // The selected question's own Pl is passed in, so the image check needs no database
            // lookup here.
            this.CheckQuestionImage(this.selectedQuestion, this.selectedQuestion.Model.Pl);
            this.CheckQuestionArticles(this.SelectedQuestion);
            // Stores the index so a later load can select this question again.
            AppSettings.SelectedQuestionId = this.selectedQuestionIndex.GetValueOrDefault();
        }

        /// <summary>
        /// Saving goes through the selected question's Update command; nothing is saved when no
        /// question is selected.
        /// </summary>
        public override void SaveData()
        {
            if (this.SelectedQuestion != null)
            {
                this.SelectedQuestion.Update.Execute(null);
            }
        }

        /// <summary>
        /// Mirrors a question's ShowViewModelCalled flag onto the container.
        /// </summary>
        private void Question_ShowViewModelCalledEvent(object sender, Utils.EventArgs<bool> e)
        {
            ShowViewModelCalled = e.Value;
        }

        /// <summary>
        /// The first question flagged IsSelected wins. The field is set before the index so the
        /// index setter sees the new question.
        /// </summary>
        private void SetSelectedQuesitonIndex()
        {
            for (int i = 0; i < this.ItemsSource.Count; i++)
            {
                var question = this.ItemsSource[i];
                if (question.IsSelected)
                {
                    this.selectedQuestion = question;
                    this.SelectedQuesitonIndex = i;
                    break;
                }
            }

            //Hole Index aus Einstellungen wenn die QuestionPage geschlossen wird, dadurch wird die zuletzt bearbeitete Frage noch selektiert
            if (this.selectedQuestion == null)
            {
                // -1 means no index is stored; an index beyond the current list is ignored.
                if (AppSettings.SelectedQuestionId != -1 &&
                    AppSettings.SelectedQuestionId < this.ItemsSource.Count)
                {
                    this.selectedQuestion = itemsSource[AppSettings.SelectedQuestionId];
                    this.SelectedQuesitonIndex = AppSettings.SelectedQuestionId;
                }
                else if (this.ItemsSource.Count > 0)
                {
                    this.selectedQuestion = this.ItemsSource[0];
                    this.SelectedQuesitonIndex = 0;
                }
            }

            // Marks the chosen question selected, reloads its row and may open text modules.
            SetSelectedQuestion();
        }

        /// <summary>
        /// Messages that arrive while no question is selected are dropped.
        /// </summary>
        private void OnAddTextModule(AddTextModuleMessage message)
        {
            if (this.selectedQuestion != null)
            {
                this.selectedQuestion.AddTextModules(message.TextModules);
            }
        }

        private void OnAddAudittrack(AddAudittrackMessage message)
        {
            if (this.selectedQuestion != null)
            {
                this.selectedQuestion.AddAudittrack(message.ItemAudittrack);
            }
        }

        public void getTextModules(List<TextModuleViewModel> selectedTextModules)
        {
            selectedQuestion.AddTextModules(selectedTextModules);
        }

        /// <summary>
        /// When the screen becomes visible again, the selected question gets a fresh Pl from the
        /// database and the image flag is recomputed from it.
        /// </summary>
        public void IsVisible(bool isVisble)
        {
            if (isVisble)
            {
                if (SelectedQuestion != null)
                {
                    Pl pl = dataBase.GetPlById(SelectedQuestion.Model.Pl.ID);
                    SelectedQuestion.UpdatePl(pl);
                    CheckQuestionImage(SelectedQuestion);
                }
            }
        }

        /// <summary>
        /// Articles are available only when the Pl has a non-empty Anhang; a null question leaves
        /// the flag as it was.
        /// </summary>
        private void CheckQuestionArticles(BaseQuestionViewModel question)
        {
            if (question != null)
            {
                if (question.Model.Pl.Anhang != null && question.Model.Pl.Anhang.Length > 0)
                {
                    this.QuestionCanHaveArticles = true;
                }
                else
                {
                    this.QuestionCanHaveArticles = false;
                }
            }
        }

        /// <summary>
        /// Without a pl argument the row is read from the database. If that returns null,
        /// QuestionHasImage keeps its previous value.
        /// </summary>
        public void CheckQuestionImage(BaseQuestionViewModel question, Pl pl = null)
        {
            if (question != null)
            {
                pl = pl ?? dataBase.GetPlById(question.Model.Pl.ID);

                if (pl != null)
                {
                    this.QuestionHasImage = pl.BildVorhanden;
                }
            }
            else
            {
                Trace.Info("Frage ist null");
            }
        }

        /// <summary>
        /// Order matters: the question may veto leaving, then an evaluation input is capped, and
        /// then the selection moves. bChangedSelectedQuestion lets SetSelectedQuestion open text
        /// modules for the new question.
        /// </summary>
        private void OnNextQuestion()
        {
            if (this.itemsSource[this.SelectedQuesitonIndex].OnTryLeaveQuestion())
            {
                if (this.itemsSource[SelectedQuesitonIndex].GetType() == typeof(EvaluationQuestionViewModel))
                {
                    this.CheckEvaluationQuestion();
                }
                this.ItemsSource[this.SelectedQuesitonIndex].IsSelected = false;
                if (this.SelectedQuesitonIndex < this.ItemsSource.Count - 1)
                {
                    this.SelectedQuesitonIndex++;
                    bChangedSelectedQuestion = true;
                    this.SetSelectedQuestion();
                }
            }
        }

        /// <summary>
        /// Mirror of OnNextQuestion, moving one step back when not already at index 0.
        /// </summary>
        private void OnPreviousQuestion()
        {
            if (this.itemsSource[this.SelectedQuesitonIndex].OnTryLeaveQuestion())
            {
                if (this.itemsSource[SelectedQuesitonIndex].GetType() == typeof(EvaluationQuestionViewModel))
                {
                    this.CheckEvaluationQuestion();
                }
                this.ItemsSource[this.SelectedQuesitonIndex].IsSelected = false;
                if (this.SelectedQuesitonIndex > 0)
                {
                    this.SelectedQuesitonIndex--;
                    bChangedSelectedQuestion = true;
                    this.SetSelectedQuestion();
                }
            }
        }

        /// <summary>
        /// Pending auto-open request for the text-module list; ShowTextbausteineSofortVorschlagen
        /// opens the list and clears the flag.
        /// </summary>
        private bool bTextbausteineSofortVorschlagen = false;

        /// <summary>
        /// On first display the text-module list opens at once when the question asks for it, is
        /// neither performed nor Entfaellt, and has text modules.
        /// </summary>
        public override void ViewCreated()
        {
            if (selectedQuestion.Options.TextbausteineSofortVorschlagen && !selectedQuestion.Model.Pl.Durchgefuehrt && !selectedQuestion.Model.Pl.Entfaellt && selectedQuestion.Model.HasTextModules)
            {
                bTextbausteineSofortVorschlagen = true;
                TextModuleParameters textModuleParameters = new TextModuleParameters();
                textModuleParameters.IdFr = selectedQuestion.Model.Pl.IDFr;
                textModuleParameters.bTextbausteineNachAuswahlSchliessen = selectedQuestion.Options.TextbausteineNachAuswahlSchliessen;

                _navigationService.Navigate<TextModuleListViewModel, TextModuleParameters>(textModuleParameters);
                bChangedSelectedQuestion = false;
                bTextbausteineSofortVorschlagen = false;
            }
            base.ViewCreated();
        }

        /// <summary>
        /// Set only by next and previous, so SetSelectedQuestion opens the list itself only after
        /// the user has navigated; on load the request stays pending in
        /// bTextbausteineSofortVorschlagen.
        /// </summary>
        private bool bChangedSelectedQuestion = false;
        /// <summary>
        /// Frage selektieren, im Detailframe anzeigen lassen und Update der Frage in abhängigkeit von DB Rückmeldung ausführen ...
        /// </summary>
        private void SetSelectedQuestion()
        {
            if (this.ItemsSource != null)
            {
                // A null index fails both comparisons, so nothing is selected until an index has
                // been set.
                if (this.selectedQuestionIndex >= 0 && this.selectedQuestionIndex < this.ItemsSource.Count)
                {
                    this.ItemsSource[this.SelectedQuesitonIndex].IsSelected = true;
                    this.SelectedQuestion = this.ItemsSource[this.SelectedQuesitonIndex];

                    // The row is reloaded so changes saved elsewhere are shown; the same object
                    // feeds the image check to avoid a second lookup.
                    Pl pl = dataBase.GetPlById(SelectedQuestion.Model.Pl.ID);
                    this.SelectedQuestion.UpdatePl(pl);
                    CheckQuestionImage(SelectedQuestion, pl);
                    CheckQuestionArticles(SelectedQuestion);

                    if (selectedQuestion.Options.TextbausteineSofortVorschlagen && !selectedQuestion.Model.Pl.Durchgefuehrt && !selectedQuestion.Model.Pl.Entfaellt && selectedQuestion.Model.HasTextModules)
                    {
                        bTextbausteineSofortVorschlagen = true;
                        if (bChangedSelectedQuestion)
                        {
                            TextModuleParameters textModuleParameters = new TextModuleParameters();
                            textModuleParameters.IdFr = selectedQuestion.Model.Pl.IDFr;
                            textModuleParameters.bTextbausteineNachAuswahlSchliessen = selectedQuestion.Options.TextbausteineNachAuswahlSchliessen;

                            _navigationService.Navigate<TextModuleListViewModel, TextModuleParameters>(textModuleParameters);
                            bChangedSelectedQuestion = false;
                            bTextbausteineSofortVorschlagen = false;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Opens the list if a request is pending; it does nothing otherwise, so repeated calls
        /// open it at most once per request.
        /// </summary>
        public void ShowTextbausteineSofortVorschlagen()
        {
            if (bTextbausteineSofortVorschlagen)
            {
                TextModuleParameters textModuleParameters = new TextModuleParameters();
                textModuleParameters.IdFr = selectedQuestion.Model.Pl.IDFr;
                textModuleParameters.bTextbausteineNachAuswahlSchliessen = selectedQuestion.Options.TextbausteineNachAuswahlSchliessen;
                _navigationService.Navigate<TextModuleListViewModel, TextModuleParameters>(textModuleParameters);
                bTextbausteineSofortVorschlagen = false;
            }
        }

        /// <summary>
        /// OnClose runs first and removes the subscriptions. The evaluation cap and the IsSelected
        /// reset follow, and IsSelected is cleared through Model.Questions, the same instances
        /// UpdateData put into ItemsSource.
        /// </summary>
        protected override async void OnBackPressed()
        {
            if (this.itemsSource[this.SelectedQuesitonIndex].OnTryLeaveQuestion())
            {
                OnClose();
                if (this.itemsSource[SelectedQuesitonIndex].GetType() == typeof(EvaluationQuestionViewModel))
                {
                    this.CheckEvaluationQuestion();
                }
                this.Model.Questions[this.SelectedQuesitonIndex].IsSelected = false;
                base.OnBackPressed();
                await this._navigationService.Close(this);
            }            
        }

        /// <summary>
        /// Caps a numeric input above 100 at "100" and saves it through Update. Example: "150"
        /// becomes "100". Input that Convert.ToDecimal cannot read is cleared, and in that case
        /// Update is not run.
        /// </summary>
        private void CheckEvaluationQuestion()
        {
            var item = this.itemsSource[SelectedQuesitonIndex] as EvaluationQuestionViewModel;
            if (item.EvaluationInput == "" || item.EvaluationInput == null)
            {
                return;
            }

            try
            {
                if (Convert.ToDecimal(item.EvaluationInput) > 100)
                {
                    item.EvaluationInput = "100";
                    item.Update.Execute(null);
                }
            }
            catch (Exception)
            {
                item.EvaluationInput = string.Empty;
            }
        }

        /// <summary>
        /// Opens the camera for the selected question's Pl id.
        /// </summary>
        private void OnCameraButtonPressed()
        {
            Mvx.IoCProvider.Resolve<MvvmCross.Navigation.IMvxNavigationService>().Navigate<CameraViewModel, CameraViewModel.CameraParameter>(new CameraViewModel.CameraParameter() { IdPl = this.selectedQuestion.Model.Pl.ID });
        }

        /// <summary>
        /// Opens the article list for the selected question's Pl id; nothing happens when no
        /// question is selected.
        /// </summary>
        private void OnBarcodeButtonPressed()
        {
            if (SelectedQuestion != null)
            {
                Mvx.IoCProvider.Resolve<MvvmCross.Navigation.IMvxNavigationService>().Navigate<ArticleListViewModel, ArticleListParameter>(new ArticleListParameter() { IdPl = SelectedQuestion.Model.Pl.ID });
            }
        }

        /// <summary>
        /// Detaches the event handler from every question, ends both message subscriptions and
        /// records that the question screen is no longer visible.
        /// </summary>
        public override void OnClose()
        {
            foreach (BaseQuestionViewModel question in this.Model.Questions)
            {
                question.ShowViewModelCalledEvent -= Question_ShowViewModelCalledEvent;
            }

            this.Unsubscribe<AddTextModuleMessage>(this.addTextModuleSubToken);
            this.Unsubscribe<AddAudittrackMessage>(this.addAudittrackSubToken);
            AppSettings.QuestionVisible = false;
            base.OnClose();
        }
    }
}
