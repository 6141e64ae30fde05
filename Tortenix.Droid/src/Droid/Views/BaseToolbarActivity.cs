using Android.Views;
using AndroidX.AppCompat.App;
using Tortenix.Core.ViewModels;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Tortenix.Droid.Views
{
    /// <summary>
    /// Activity with a toolbar, which the derived view looks up in SetToolbar once the view model is set. The back key
    /// and the toolbar's home button go to the view model's BackPressed command.
    /// </summary>
    public abstract class BaseToolbarActivity<TViewModel, TParameter> : BaseActivity<TViewModel, TParameter> where TViewModel : BaseViewModel<TParameter>
    {
        public Toolbar Toolbar { get; protected set; }

        public string NavigationBarTitle { get; set; }

        protected AppCompatDelegate CompatDelegate => Delegate;

        public virtual void SetToolbar()
        {
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            SetToolbar();
        }

        public override void OnBackPressed()
        {
            ViewModel.BackPressed.Execute(null);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId != Android.Resource.Id.Home)
            {
                return base.OnOptionsItemSelected(item);
            }
            OnBackPressed();
            return true;
        }
    }
}
