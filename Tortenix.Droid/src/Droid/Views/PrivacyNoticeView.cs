/*
 * An activity that shows the privacy notice. It loads the PrivacyNotice layout, binds the toolbar
 * title to the view model's NavigationBarTitle with a home button, and calls the view model's
 * OnClose when destroyed.
 */
using Android.App;
using AndroidX.AppCompat.Widget;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using Tortenix.Core.ViewModels;

namespace Tortenix.Droid.Views
{
    [Activity]
    public class PrivacyNoticeView : BaseToolbarActivity<PrivacyNoticeViewModel, object>
    {
        public PrivacyNoticeView() : base()
        {
        }



        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.Toolbar);
            // If the layout has no Toolbar view, the binding and action bar setup are skipped and
            // only the base runs.
            if (Toolbar is object)
            {
                var set = this.CreateBindingSet<PrivacyNoticeView, PrivacyNoticeViewModel>();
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
            SetContentView(Resource.Layout.PrivacyNotice);

            base.OnViewModelSet();
        }


        protected override void OnDestroy()
        {
            // Tells the view model the screen is closing before the base teardown runs.
            ViewModel.OnClose();
            base.OnDestroy();
        }
    }
}
