/*
 * Shows the history list screen. When MvvmCross sets the HistoryListViewModel, the activity loads
 * the history_list layout. SetToolbar binds the toolbar title to NavigationBarTitle and turns on
 * the up button.
 */
using Android.App;
using Android.OS;
using AndroidX.AppCompat.Widget;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using Tortenix.Core.ViewModels;

namespace Tortenix.Droid.Views
{
    [Activity]
    public class HistoryListView : BaseToolbarActivity<HistoryListViewModel, HistoryListParameters>
    {

        #region UI Setup

        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (Toolbar != null)
            {
                var set = this.CreateBindingSet<HistoryListView, HistoryListViewModel>();
                set.Bind(Toolbar).For(t => t.Title).To(vm => vm.NavigationBarTitle);

                // The title binding only becomes active once Apply runs.
                set.Apply();

                SetSupportActionBar(Toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
            }
            base.SetToolbar();
        }
        #endregion

        #region Lifecycle
        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.history_list);
            base.OnViewModelSet();
        }
        #endregion
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Adds the template_menu entries before the base call, whose return value decides
            // whether the menu shows.
            this.MenuInflater.Inflate(Resource.Menu.template_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }


    }
}
