/*
 * New-password screen that shows its layout for the view model and binds the toolbar title to
 * NavigationBarTitle. It sets that toolbar as the support action bar with an up button.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Util;
using AndroidX.AppCompat.Widget;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using Tortenix.Core.ViewModels;
using Tortenix.Droid.Controls;
using AndroidX.Fragment.App;
using Tortenix.Core.UI;
using AndroidX.AppCompat.App;

namespace Tortenix.Droid.Views
{
    [Activity]
    public class SetNewPasswordView : BaseToolbarActivity<SetNewPasswordViewModel, object>
    {
        #region Methods
        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.setNewPasswordToolbar);
            // Setup only happens if the layout has this toolbar; base.SetToolbar is still called
            // when it does not.
            if (Toolbar != null)
            {
                var set = this.CreateBindingSet<SetNewPasswordView, SetNewPasswordViewModel>();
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
            SetContentView(Resource.Layout.SetNewPasswordView);
            base.OnViewModelSet();
        }

        protected override void OnDestroy()
        {
            // The view model's OnClose runs before base.OnDestroy, while the view model is still
            // attached.
            ViewModel.OnClose();
            base.OnDestroy();
        }
        #endregion
    }
}
