/*
 * Shows the view model's templates as rows and sends the save action to the view model. Binding
 * ItemsSource to Templates makes the setter rebuild the rows from item_template each time the list
 * is replaced. The rows get no tap action, so anything a row changes goes through its own
 * bindings.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Tortenix.Core.ViewModels;
using Tortenix.Droid.Adapters;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Tortenix.Droid.Views
{
    /// <summary>
    /// The templates for the new checklist, each with a tick; save hands the ticked ones to CheckPressed.
    /// </summary>
    [Activity]
    public class ChecklistTemplateListView : BaseToolbarActivity<ChecklistTemplateListViewModel, object>
    {
        private List<ChecklistTemplateViewModel> templates;

        public List<ChecklistTemplateViewModel> Templates
        {
            get { return templates; }
            set
            {
                templates = value;
                // A null list clears the container, since Fill treats it as empty. listContainer
                // comes from view_list, so this only works after SetContentView.
                new RowAdapter(this, (IMvxAndroidBindingContext)BindingContext).Fill(FindViewById<LinearLayout>(Resource.Id.listContainer), value, Resource.Layout.item_template);
            }
        }

        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (Toolbar != null)
            {
                var set = this.CreateBindingSet<ChecklistTemplateListView, ChecklistTemplateListViewModel>();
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
            // Set before the base call, which runs SetToolbar and needs the toolbar from this
            // layout.
            SetContentView(Resource.Layout.view_list);
            base.OnViewModelSet();
            var set = this.CreateBindingSet<ChecklistTemplateListView, ChecklistTemplateListViewModel>();
            set.Bind(this).For(v => v.Templates).To(vm => vm.ItemsSource);
            set.Apply();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_save, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Save runs CheckPressed. Other items, including home, go to the base, which turns
            // home into BackPressed.
            if (item.ItemId == Resource.Id.action_save)
            {
                ViewModel.CheckPressed.Execute();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
