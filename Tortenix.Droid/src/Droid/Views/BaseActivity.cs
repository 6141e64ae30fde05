using MvvmCross.ViewModels;
using Tortenix.Droid.MvxExtensions;

namespace Tortenix.Droid.Views
{
    /// <summary>
    /// Activity of a TViewModel, which is navigated to with a TParameter.
    /// </summary>
    public abstract class BaseActivity<TViewModel, TParameter> : MvxActionBarActivity where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel => base.ViewModel as TViewModel;

        public bool MovedToBackground { get; set; }

        /// <summary>
        /// True while the screen is to stay on.
        /// </summary>
        protected bool WakeLockHeld { get; private set; }

        public void SetWakeLock() => WakeLockHeld = true;

        public void ReleaseWakeLock() => WakeLockHeld = false;
    }
}
