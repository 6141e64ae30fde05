/*
 * Shows the articles of one Pl as a list of ArticleViewModel items and keeps a count of the
 * selected ones by listening to each item's SelectionChanged event. The model is loaded in
 * Prepare, and the base Model setter calls UpdateData, which builds ItemsSource. Edited and newly
 * created articles come back from ArticleViewModel as messenger messages. After each add, update
 * or delete, the handler stores the articles through DataService, moves the owning Pk's status
 * flags and publishes a ChecklistChangedMessage. The two message subscriptions made in the
 * constructor are released in OnClose and again in OnBackPressed.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Tortenix.Core.Async;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using static MvvmCross.Mvx;
using static Acr.UserDialogs.UserDialogs;
using System.Linq.Expressions;
using Tortenix.Core.Services.Interfaces;

namespace Tortenix.Core.ViewModels
{
    public class ArticleListViewModel : BaseTortenixViewModel<ArticleListModel, ArticleListParameter>
    {
        private ObservableCollection<ArticleViewModel> itemsSource;
        /// <summary>
        /// Running count of selected items: Article_SelectionChanged raises it on select and lowers
        /// it on deselect, and a confirmed delete resets it to 0.
        /// </summary>
        private int numSelectedArticles;
        private MvxCommand<ArticleViewModel> itemClicked;
        private MvxCommand createArticle;
        private MvxCommand deleteArticle;

        /// <summary>
        /// The tokens are kept so that the same subscriptions can be released when the view closes
        /// or back is pressed.
        /// </summary>
        private MvxSubscriptionToken mvxUpdateArticleToken;
        private MvxSubscriptionToken mvxAddArticleToken;

        private readonly IMvxNavigationService _navigationService;

        public string NavigationBarTitle => GetText("ArticleListView_NavigationBarTitle");

        public ObservableCollection<ArticleViewModel> ItemsSource
        {
            get => itemsSource; set
            {
                if (itemsSource != null) //falls noch eine Liste vorhanden ist (val != null), muss von den Events abgemeldet werden
                {
                    foreach (var i in itemsSource)
                    {
                        i.SelectionChanged -= Article_SelectionChanged;
                    }
                }

                itemsSource = value;

                // Attaching the handler to every item of the new collection keeps
                // NumSelectedArticles in step with checkbox changes, and the loop above detaches
                // it from the old items first.
                if (itemsSource != null)
                {
                    foreach (var i in itemsSource)
                    {
                        i.SelectionChanged += Article_SelectionChanged;
                    }
                }

                RaisePropertyChanged(() => ItemsSource);
            }
        }
        public bool IsVisible { get; set; }

        public int NumSelectedArticles
        {
            get => numSelectedArticles; set
            {
                if (numSelectedArticles != value)
                {
                    numSelectedArticles = value;
                    RaisePropertyChanged(() => NumSelectedArticles);
                }
            }
        }

        public ICommand ItemClicked
        {
            get
            {
                itemClicked = itemClicked ?? new MvxCommand<ArticleViewModel>(OnItemClicked);
                return itemClicked;
            }
        }

        public ICommand CreateArticle
        {
            get
            {
                createArticle = createArticle ?? new MvxCommand(OnCreateArticle);
                return createArticle;
            }
        }


        public ICommand DeleteArticle
        {
            get
            {
                deleteArticle = deleteArticle ?? new MvxCommand(OnDeleteArticleAsync);
                return deleteArticle;
            }
        }

        public ArticleListViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
            // ArticleViewModel publishes these messages when it saves, so edits and new articles
            // reach this list through OnUpdateArticle and OnAddArticle.
            mvxUpdateArticleToken = Subscribe<UpdateArticleMessage>(OnUpdateArticle);
            mvxAddArticleToken = Subscribe<AddArticleMessage>(OnAddArticle);
        }

        public override void Prepare(ArticleListParameter parameter)
        {
            // The model is created asynchronously. Once it arrives, the base Model setter runs
            // UpdateData, which fills ItemsSource.
            SetCreateModelTask(DataService.CreateArticleListModelAsync(parameter.IdPl));
        }

        private async void OnUpdateArticle(UpdateArticleMessage message)
        {
            // A fresh task result collects any error raised below, and TaskResultHandling at the
            // end reports it once.
            GenerateNewTaskResult<bool>();
            Trace.Info("OnUpdateArticle");
            if (message.Article != null)
            {
                // The edited field view models are written back to the article's model before
                // saving, so SaveArticlesAsync stores the edited values.
                message.Article.Model.Fields = message.Article.Fields;
                // The handler is moved from the old entry to the replacement at the same index, so
                // a later selection on the new entry is still counted.
                ItemsSource[message.ListIndex].SelectionChanged -= Article_SelectionChanged;
                ItemsSource[message.ListIndex] = message.Article;

                ItemsSource[message.ListIndex].SelectionChanged += Article_SelectionChanged;

                try
                {
                    // All items are saved together, and the returned Pl replaces Model.Pl, so its
                    // IDPk is used for the Pk lookup that follows.
                    Model.Pl = await DataService.SaveArticlesAsync(ItemsSource, Model.Pl, Model.XlsPath);

                    Pk pk = Resolve<IDatabaseService>().GetPkById(Model.Pl.IDPk);

                    // Any change moves a fully captured checklist back to partly captured, and a
                    // locally changed order to changed locally and on the server.
                    if (pk.Status == (Int32)BasisMerkmal.ChecklisteErfasst)
                        pk.Status = (Int32)BasisMerkmal.ChecklisteTeilweiseErfasst;

                    if (pk.AufServerAktuell == (Int32)BasisMerkmal.OrderChangedLocally)
                        pk.AufServerAktuell = (Int32)BasisMerkmal.OrderChangedLocallyAndOnServer;

                    if (DataService.GetQuestionOptionenById(pk.IdOptionenWebErfassung).PruefuhrzeitAutomatisch)
                    {
                        // The time is stamped only while Pruefuhrzeit still equals midnight of
                        // 1899-12-30 as UTC. It then gets today's date, and the time keeps that
                        // day with the current hour, minute and second.
                        if (pk.Pruefuhrzeit == new DateTime(1899, 12, 30).Date.ToUtc())
                        {
                            pk.Pruefdatum = DateTime.Now.Date.ToUtc();
                            pk.Pruefuhrzeit = new DateTime(1899, 12, 30, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second).ToUtc();
                        }
                    }

                    Resolve<IDatabaseService>().UpdatePkPruefuhrzeit(pk);
                    Resolve<IDatabaseService>().UpdatePkStateAndAe(pk);

                    // benachrichtige, dass sich eine Checkliste geändert hat
                    this.FireMessage(new ChecklistChangedMessage(this, pk.ID));

                }
                catch (Exception ex)
                {
                    // The error is only recorded here, and TaskResultHandling after the if block
                    // reports it.
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex.Message);
                }
            }
            TaskResultHandling();
        }

        /// <summary>
        /// Unlike OnUpdateArticle, the inspection time is not stamped here.
        /// </summary>
        private async void OnAddArticle(AddArticleMessage message)
        {
            GenerateNewTaskResult<bool>();
            Trace.Info("OnAddArticle");
            if (message.Article != null)
            {
                // The handler is attached before the article joins the list, so its selection is
                // counted from the start.
                message.Article.SelectionChanged += Article_SelectionChanged;
                ItemsSource.Add(message.Article);
                // This tells the catch block whether AddArticleAsync succeeded. Only a failure of
                // that store removes the article again, while a failure in the Pk update
                // afterwards leaves it in the list.
                bool stored = false;
                try
                {
                    await DataService.AddArticleAsync(ItemsSource, message.Article, Model.Pl);
                    stored = true;
                    Pk pk = Resolve<IDatabaseService>().GetPkById(Model.Pl.IDPk);
                    if (pk.Status == (Int32)BasisMerkmal.ChecklisteErfasst)
                        pk.Status = (Int32)BasisMerkmal.ChecklisteTeilweiseErfasst;

                    if (pk.AufServerAktuell == (Int32)BasisMerkmal.OrderChangedLocally)
                        pk.AufServerAktuell = (Int32)BasisMerkmal.OrderChangedLocallyAndOnServer;

                    Resolve<IDatabaseService>().UpdatePkStateAndAe(pk);

                    // benachrichtige, dass sich eine Checkliste geändert hat
                    this.FireMessage(new ChecklistChangedMessage(this, pk.ID));
                }
                catch (Exception ex)
                {
                    if (!stored)
                    {
                        message.Article.SelectionChanged -= Article_SelectionChanged;
                        ItemsSource.Remove(message.Article);
                    }
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex.Message);
                }
            }
            TaskResultHandling();
        }

        /// <summary>
        /// The base update runs first. The list is then rebuilt from Model.ItemsSource, and the
        /// setter attaches SelectionChanged to each loaded item.
        /// </summary>
        public override void UpdateData()
        {
            base.UpdateData();
            if (ItemsSource != null)
                ItemsSource.Clear();

            ItemsSource = new ObservableCollection<ArticleViewModel>(Model.ItemsSource);
        }
        private void Article_SelectionChanged(object sender, EventArgs<bool> e)
        {
            // For example, selecting three items and deselecting one leaves the count at 2.
            if (e.Value) NumSelectedArticles++; else NumSelectedArticles--;
        }
        private void UnselectAllArticles()
        {
            foreach (var item in itemsSource)
            {
                item.IsSelected = false;
            }
        }
        public override void OnClose()
        {
            // Detaching from every item on close keeps the items from calling back into this view
            // model.
            if (itemsSource != null)
            {
                foreach (var item in itemsSource)
                {
                    item.SelectionChanged -= Article_SelectionChanged;
                }
            }
            Unsubscribe<UpdateArticleMessage>(mvxUpdateArticleToken);
            Unsubscribe<AddArticleMessage>(mvxAddArticleToken);
            base.OnClose();
        }
        public void OnItemClicked(ArticleViewModel article)
        {
            // ListIndex is the clicked item's position. ArticleViewModel sends it back in
            // UpdateArticleMessage, and OnUpdateArticle replaces the entry at that index.
            _navigationService.Navigate<ArticleViewModel, ArticleParameter>(new ArticleParameter
                                                                            {
                                                                                SelectedModel = article.Model,
                                                                                ListIndex = ItemsSource.IndexOf(article),
                                                                                IDPl = Model.Pl.ID,
                                                                                XlsPath = Model.XlsPath
                                                                            });
            UnselectAllArticles();
        }
        public void OnCreateArticle()
        {
            if (Model != null)
            {
                // The two-argument parameter carries no model and ListIndex -1, which
                // ArticleViewModel.Prepare treats as a new article.
                _navigationService.Navigate<ArticleViewModel, ArticleParameter>(new ArticleParameter(Model.Pl.ID, Model.XlsPath));
                UnselectAllArticles();
            }
        }

        private async void OnDeleteArticleAsync()
        {
            GenerateNewTaskResult<bool>();
            // Nothing is removed unless the user confirms the dialog.
            if (await Instance.ConfirmAsync(GetText("Dialog_DeleteArticle"), "", GetText("Button_Confirm"), GetText("Button_Cancle")))
            {
                // Walking backwards keeps RemoveAt from shifting items not yet visited. With four
                // items and the ones at 1 and 2 selected, i=3 is kept, then 2 and 1 are removed.
                for (int i = ItemsSource.Count - 1; i >= 0; i--)
                {
                    var article = ItemsSource[i];
                    if (article.IsSelected)
                    {
                        article.SelectionChanged -= Article_SelectionChanged;
                        ItemsSource.RemoveAt(i);
                    }
                }

                Instance.ShowLoading(GetText("ArticleView_Deleting"));

                try
                {
                    Model.Pl = await DataService.SaveArticlesAsync(ItemsSource, Model.Pl, Model.XlsPath);
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex.Message);
                }

                // The removed items had their handler detached before removal, so they never
                // decremented the count, and it is reset directly.
                NumSelectedArticles = 0;

                Pk pk = Resolve<IDatabaseService>().GetPkById(Model.Pl.IDPk);

                if (pk.Status == (Int32)BasisMerkmal.ChecklisteErfasst)
                    pk.Status = (Int32)BasisMerkmal.ChecklisteTeilweiseErfasst;


                if (pk.AufServerAktuell == (Int32)BasisMerkmal.OrderChangedLocally)
                    pk.AufServerAktuell = (Int32)BasisMerkmal.OrderChangedLocallyAndOnServer;

                Resolve<IDatabaseService>().UpdatePkStateAndAe(pk);
                // benachrichtige, dass sich eine Checkliste geändert hat
                this.FireMessage(new ChecklistChangedMessage(this, pk.ID));


                Instance.HideLoading();
            }
            else
            {
                // On cancel the selection is cleared, and each item's SelectionChanged lowers the
                // count.
                UnselectAllArticles();
            }
            
            TaskResultHandling();
        }

        protected async override void OnBackPressed()
        {
            // The file at Model.XlsPath is deleted when leaving the list, and the subscriptions
            // are released before the view closes.
            Resolve<IFileService>().DeleteFile(Model.XlsPath);
            Unsubscribe<UpdateArticleMessage>(mvxUpdateArticleToken);
            Unsubscribe<AddArticleMessage>(mvxAddArticleToken);
            base.OnBackPressed();
            await _navigationService.Close(this);
        }
    }

    public class ArticleListParameter
    {
        public int IdPl { get; set; }
    }
}
