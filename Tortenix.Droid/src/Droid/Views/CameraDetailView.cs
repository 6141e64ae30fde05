/*
 * Shows a single picture under a fixed toolbar title and offers a save menu. The
 * CameraDetailViewModel's Picture is bound onto the PictureItem property. The layout is set before
 * the binding set is applied and before the base setup runs, so the views it contains exist for
 * later lookups.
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
using Task = System.Threading.Tasks.Task;
using System.Threading.Tasks;
using MvvmCross.Base;

namespace Tortenix.Droid.Views
{
    [Activity()]
    public class CameraDetailView : BaseToolbarActivity<CameraDetailViewModel, CameraDetailViewModel.CameraDetailParameter>
    {
        /// <summary>
        /// Receives the view model's Picture through the binding made in OnViewModelSet.
        /// </summary>
        public PLAnhang PictureItem { get; set; }

        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.main_toolbar);
            // If the layout has no main_toolbar, no title is set and no action bar is installed.
            if (Toolbar != null)
            {
                Toolbar.Title = "Bild";
                SetSupportActionBar(Toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
            }
            base.SetToolbar();
        }

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.V_CameraDetail);
            var set = this.CreateBindingSet<CameraDetailView, CameraDetailViewModel>();
            set.Bind(this).For(v => v.PictureItem).To(vm => vm.Picture);
            set.Apply();

            base.OnViewModelSet();
        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.menu_save, menu);

            IMenuItem item = menu.FindItem(Resource.Id.action_save);

            // Returning true tells Android to display the inflated save menu.
            return true;
        }
    }
}
