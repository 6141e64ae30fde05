/*
 * Shows the stores as rows, with a search box in the toolbar. OnViewModelSet sets the layout and
 * binds the view model's ItemsSource to Stores. Each list that binding delivers is rebuilt into
 * rows by RowAdapter.Fill, and a tapped row calls the list view model's ItemClicked with that
 * store. SetToolbar binds the toolbar title to NavigationBarTitle and turns on the up button.
 * Permission results are passed on to Xamarin.Essentials before the base class handles them.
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
    /// The stores to start a checklist in, searchable; a tapped store goes to ItemClicked.
    /// </summary>
    [Activity]
    public class StoreListView : BaseToolbarActivity<StoreListViewModel, object>
    {
        private List<StoreViewModel> stores;

        public List<StoreViewModel> Stores
        {
            get { return stores; }
            set
            {
                stores = value;
                // Unlike the question list, a tap goes to a command of the list's view model and
                // passes the tapped StoreViewModel as its argument. It does not use a command on
                // the row itself.
                new RowAdapter(this, (IMvxAndroidBindingContext)BindingContext).Fill(FindViewById<LinearLayout>(Resource.Id.listContainer), value, Resource.Layout.item_store, item => ViewModel.ItemClicked.Execute(item));
            }
        }

        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (Toolbar != null)
            {
                var set = this.CreateBindingSet<StoreListView, StoreListViewModel>();
                set.Bind(Toolbar).For(t => t.Title).To(vm => vm.NavigationBarTitle);
                set.Apply();
                SetSupportActionBar(Toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
            }
            base.SetToolbar();
        }

        protected override void OnViewModelSet()
        {
            // The layout must be set before base.OnViewModelSet and the binding below, because the
            // Stores setter looks up listContainer in it.
            SetContentView(Resource.Layout.view_list);
            base.OnViewModelSet();
            var set = this.CreateBindingSet<StoreListView, StoreListViewModel>();
            set.Bind(this).For(v => v.Stores).To(vm => vm.ItemsSource);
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

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // Xamarin.Essentials completes the permission requests it started only when the result
            // is handed to it here.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
