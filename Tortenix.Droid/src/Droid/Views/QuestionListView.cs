/*
 * Shows the questions of one checklist as rows, with a search box in the toolbar and a button that
 * runs ErfasstCommand. OnViewModelSet sets the layout first and then binds the view model's
 * ItemsSource to Questions. Each list that binding delivers rebuilds the rows through
 * RowAdapter.Fill, and a tapped row runs the NextClicked of its own question. SetToolbar binds the
 * toolbar title to Title and turns on the up button, and every change of the search text goes to
 * OnSearchTextChanged.
 */
using System.Collections.Generic;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Tortenix.Core.ViewModels;
using Tortenix.Droid.Adapters;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Tortenix.Droid.Views
{
    /// <summary>
    /// The questions of one checklist, searchable; a tapped question opens through its NextClicked, the button marks
    /// the checklist captured.
    /// </summary>
    [Activity]
    public class QuestionListView : BaseToolbarActivity<QuestionListViewModel, QuestionListModelParameter>
    {
        private List<BaseQuestionViewModel> questions;

        public List<BaseQuestionViewModel> Questions
        {
            get { return questions; }
            set
            {
                questions = value;
                // The container is looked up again on every set, so it can only be found once
                // SetContentView has run. The tap handler casts each row item to
                // BaseQuestionViewModel, so the rows must hold question view models.
                new RowAdapter(this, (IMvxAndroidBindingContext)BindingContext).Fill(FindViewById<LinearLayout>(Resource.Id.listContainer), value, Resource.Layout.item_question, item => ((BaseQuestionViewModel)item).NextClicked.Execute());
            }
        }

        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (Toolbar != null)
            {
                var set = this.CreateBindingSet<QuestionListView, QuestionListViewModel>();
                set.Bind(Toolbar).For(t => t.Title).To(vm => vm.Title);
                set.Apply();
                SetSupportActionBar(Toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
            }
            base.SetToolbar();
        }

        protected override void OnViewModelSet()
        {
            // SetContentView comes before base.OnViewModelSet and before the FindViewById calls
            // below, so the button and the list container exist when they are wired and bound.
            SetContentView(Resource.Layout.question_list);
            base.OnViewModelSet();
            FindViewById<Button>(Resource.Id.erfasstButton).Click += (s, e) => ViewModel.ErfasstCommand.Execute();
            var set = this.CreateBindingSet<QuestionListView, QuestionListViewModel>();
            set.Bind(this).For(v => v.Questions).To(vm => vm.ItemsSource);
            set.Apply();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.search_menu, menu);
            var searchView = MenuItemCompat.GetActionView(menu.FindItem(Resource.Id.search)).JavaCast<SearchView>();
            searchView.SetIconifiedByDefault(false);
            searchView.QueryTextChange += async (s, e) => await ViewModel.OnSearchTextChanged(e.NewText);
            return base.OnCreateOptionsMenu(menu);
        }
    }
}
