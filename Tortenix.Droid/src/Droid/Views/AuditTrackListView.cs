/*
 * An activity that shows the audit track list with a toolbar and a search field in its options
 * menu. OnViewModelSet loads the layout and binds NavigationBarTitle from the view model, and
 * SetToolbar copies that title onto the toolbar. Every change of the search text is forwarded to
 * the view model's OnSearchTextChanged.
 */
using Android.App;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using MvvmCross.Binding.BindingContext;
using Tortenix.Core.ViewModels;

namespace Tortenix.Droid.Views
{
    [Activity]
    public class AuditTrackListView : BaseToolbarActivity<AuditTrackListViewModel, AuditTrackListViewModel.AudittrackListParameters>
    {

        SearchView searchView;
        public AuditTrackListView() : base()
        {
        }

        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.Toolbar);
            // If the layout has no Toolbar view, the title and action bar setup are skipped and
            // only the base runs.
            if (Toolbar is object)
            {
                Toolbar.Title = NavigationBarTitle;
                SetSupportActionBar(Toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
            }
            base.SetToolbar();
        }

        protected override void OnViewModelSet() 
        {
            // The FindViewById calls in this activity depend on this layout being set first.
            SetContentView(Resource.Layout.AuditTrackList);
            var set = this.CreateBindingSet<AuditTrackListView, AuditTrackListViewModel>();
            set.Bind(this).For(v => v.NavigationBarTitle).To(vm => vm.NavigationBarTitle);
            set.Apply();
            base.OnViewModelSet();
        }


        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
        }


        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            CompatDelegate.MenuInflater.Inflate(Resource.Menu.search_menu, menu);
            var item = menu.FindItem(Resource.Id.search);
            var searchViewMenuItem = MenuItemCompat.GetActionView(item);

            searchView = searchViewMenuItem.JavaCast<SearchView>();
            if (searchView is object)
            {
                // Shows the search field expanded, not as an icon that must be tapped first.
                searchView.SetIconifiedByDefault(false);
                // Fires on every keystroke and on clearing, so the view model receives each
                // intermediate text, including an empty one.
                searchView.QueryTextChange += (object s, SearchView.QueryTextChangeEventArgs e) =>
                {
                    // react to typing
                    ViewModel.OnSearchTextChanged(e.NewText); 
                };
            }
            return base.OnCreateOptionsMenu(menu);
        }


        protected override void OnDestroy()
        {
            // The null check covers a menu that was never created. Otherwise the managed wrapper
            // of the search view is released and the field is cleared.
            if (searchView is object)
            {
                searchView.Dispose();
                searchView = null;
            }
            base.OnDestroy();
        }

    }
}
