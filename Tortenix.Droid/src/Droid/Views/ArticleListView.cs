/*
 * Shows the article list screen in portrait and keeps its toolbar title and delete action in step
 * with an ArticleListViewModel through MvvmCross bindings. The view model's selected-article count
 * is bound onto NumSelectedArticles. The setter of that property shows the delete menu item only
 * while the count is above zero. Menu taps for create and delete run the matching view model
 * commands. OnResume and OnPause switch the view model's IsVisible flag.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Tortenix.Core;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.ViewModels;

using MvvmCross.DroidX.RecyclerView;
using MvvmCross.ViewModels;
using MvvmCross.Binding.BindingContext;


using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using MvvmCross;

namespace Tortenix.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.SensorPortrait)]
    public class ArticleListView : BaseToolbarActivity<ArticleListViewModel, ArticleListParameter>
    {
        /// <summary>
        /// Backing value for NumSelectedArticles, stored even before any menu exists.
        /// </summary>
        int numSelectedArticles;

        public int NumSelectedArticles
        {
            get
            {
                return numSelectedArticles;
            }
            set
            {
                numSelectedArticles = value;

                // The binding can push a count before OnCreateOptionsMenu has found the item, so
                // in that case only the number is stored.
                if (deleteMenuItem != null)
                {
                    // Example: a count of 2 shows the delete item, and a later count of 0 hides it
                    // again.
                    if (numSelectedArticles > 0)
                    {
                        deleteMenuItem.SetVisible(true);
                    }
                    else
                    {
                        deleteMenuItem.SetVisible(false);
                    }
                }
            }
        }

        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.main_toolbar);
            // Null when the layout has no main_toolbar, in which case no title binding or action
            // bar setup happens.
            if (Toolbar != null)
            {
                var set = this.CreateBindingSet<ArticleListView, ArticleListViewModel>();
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
            SetContentView(Resource.Layout.V_ArticleList);
            
            base.OnViewModelSet();

            var set = this.CreateBindingSet<ArticleListView, ArticleListViewModel>();
            // Routes the view model's selection count through the property setter above, which
            // drives whether the delete item is visible.
            set.Bind(this).For(v => v.NumSelectedArticles).To(vm => vm.NumSelectedArticles);
            set.Apply();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_create:
                    ViewModel.CreateArticle.Execute();
                    break;
                case Resource.Id.action_delete:
                    ViewModel.DeleteArticle.Execute();
                    break;
            }
            // Both command cases fall through to the base handler, so its result is returned for
            // every item, including the up button.
            return base.OnOptionsItemSelected(item);
        }
        IMenuItem deleteMenuItem;

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.menu_saveadddel, menu);

            deleteMenuItem = menu.FindItem(Resource.Id.action_delete);
            if (deleteMenuItem != null)
            {
                // Starts hidden, and the next count pushed into NumSelectedArticles decides its
                // visibility from then on.
                deleteMenuItem.SetVisible(false);
            }

            return base.OnCreateOptionsMenu(menu);
        }
        protected override void OnResume()
        {
            // ViewModel may still be null here, so the flag is only set when one exists.
            if (ViewModel != null)
                ViewModel.IsVisible = true;
            base.OnResume();
        }
        protected override void OnPause()
        {
            if (ViewModel != null)
                ViewModel.IsVisible = false;
            base.OnPause();
        }
    }
}
