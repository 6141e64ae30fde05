/*
 * An activity for the comment screen. It loads the Comment layout, binds the toolbar title to the
 * view model's NavigationBarTitle, adds the comment menu, and calls the view model's OnClose when
 * the activity is destroyed.
 */
using Android.App;
using Android.Views;
using AndroidX.AppCompat.Widget;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using Tortenix.Core.Models;
using Tortenix.Core.ViewModels;

namespace Tortenix.Droid.Views
{
    [Activity]
    public class CommentView : BaseToolbarActivity<CommentViewModel, CommentViewModel.CommentParameters>
    {
        public CommentView() : base()
        {
        }

        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.Toolbar);
            if(Toolbar is object)
            {
                var set = this.CreateBindingSet<CommentView, CommentViewModel>();
                // A binding, not a single assignment, so later changes to NavigationBarTitle also
                // reach the toolbar title.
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
            SetContentView(Resource.Layout.Comment);
            base.OnViewModelSet();
        }


        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            CompatDelegate.MenuInflater.Inflate(Resource.Menu.comment_menu, menu);
            base.OnCreateOptionsMenu(menu);
            // Returning true shows the inflated comment menu whatever the base call returned.
            return true;
        }

        protected override void OnDestroy()
        {
            // Tells the view model the screen is closing before the base teardown runs.
            ViewModel.OnClose();
            base.OnDestroy();
        }
    }
}
