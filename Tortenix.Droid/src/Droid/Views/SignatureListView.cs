/*
 * Android screen for a signature list, backed by SignatureListViewModel. It binds the toolbar
 * title to the view model's NavigationBarTitle and keeps the IdPk and IdFi parameter values across
 * instance-state save and restore. On resume it reloads the model if none is loaded. It runs
 * SaveFieldsCommand when the Up button is pressed, when the Back key is pressed, and whenever the
 * activity pauses.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Commands;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;

using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Android.Graphics;
using Tortenix.Core.ViewModels;

namespace Tortenix.Droid.Views
{
    [Activity]
    public class SignatureListView : BaseToolbarActivity<SignatureListViewModel, SignatureListParameter>
    {
        protected override void OnViewModelSet()
        {
            // The layout is set before the base call, so its views, such as the toolbar, can be
            // found by later FindViewById lookups.
            SetContentView(Resource.Layout.SignatureListView);
            base.OnViewModelSet();
           
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // The keys "idpk" and "idfi" must match the ones read in OnRestoreInstanceState.
            outState.PutInt("idpk", this.ViewModel.parameter.IdPk);
            outState.PutInt("idfi", this.ViewModel.parameter.IdFi);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);

            // A new parameter object replaces whatever the view model held, and both IDs are then
            // taken from the bundle.
            this.ViewModel.parameter = new SignatureListParameter();
            this.ViewModel.parameter.IdPk = savedInstanceState.GetInt("idpk");
            this.ViewModel.parameter.IdFi = savedInstanceState.GetInt("idfi");

        }

        public override void SetToolbar()
        {
            Toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);

            // If the layout has no toolbar, the binding and action-bar setup are skipped, but the
            // base SetToolbar still runs.
            if (Toolbar != null)
            {


                var bindingSet = this.CreateBindingSet<SignatureListView, SignatureListViewModel>();
                bindingSet.Bind(Toolbar)
                    .For(toolbar => toolbar.Title)
                    .To(vm => vm.NavigationBarTitle);
               
                bindingSet.Apply();

                SetSupportActionBar(Toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
            }
            

            base.SetToolbar();
        }

        protected override void OnResume()
        {            

            // Reloads only when no model is loaded, so a model that is already present is kept on
            // resume.
            if (ViewModel.Model == null)
            {
                ViewModel.reloadModel();
            }

            base.OnResume();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Up navigation saves the fields first and then lets the base handler process the
                // item.
                case Android.Resource.Id.Home:
                    ViewModel.SaveFieldsCommand.Execute();
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                ViewModel.SaveFieldsCommand.Execute();
            }
            return base.OnKeyDown(keyCode, e);
        }

        protected override void OnPause()
        {
            
            // Saves on every pause, which also covers leaving the screen in ways other than Up or
            // Back.
            ViewModel.SaveFieldsCommand.Execute();
            

            base.OnPause();
        }
    }
}
