/*
 * Shows the create-checklist layout, whose fields bind to the view model themselves, with a
 * toolbar and a save action that runs CheckPressed.
 */
using Android.App;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using Tortenix.Core.ViewModels;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Tortenix.Droid.Views
{
    /// <summary>
    /// Inspector, report profile and option profile of the new checklists (bound in the layout); save hands them to
    /// CheckPressed.
    /// </summary>
    [Activity]
    public class CreateChecklistView : BaseToolbarActivity<CreateChecklistViewModel, object>
    {
        /// <summary>
        /// Binds the toolbar title to NavigationBarTitle and makes the toolbar the action bar with
        /// an up button, whose press the base class sends to BackPressed.
        /// </summary>
        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (Toolbar != null)
            {
                var set = this.CreateBindingSet<CreateChecklistView, CreateChecklistViewModel>();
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
            // Set before the base call, because the base runs SetToolbar, which looks the toolbar
            // up in this layout.
            SetContentView(Resource.Layout.create_checklist);
            base.OnViewModelSet();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_save, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Handled here and reported as consumed; any other item falls to the base.
            if (item.ItemId == Resource.Id.action_save)
            {
                ViewModel.CheckPressed.Execute();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
