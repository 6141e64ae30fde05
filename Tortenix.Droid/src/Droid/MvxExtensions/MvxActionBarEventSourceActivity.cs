using System;
using Android.OS;
using AndroidX.AppCompat.App;
using MvvmCross.Platforms.Android.Views.Base;

namespace Tortenix.Droid.MvxExtensions
{
    /// <summary>
    /// AppCompat activity that raises the events MvvmCross listens to around OnCreate and OnDestroy, so the view model is set
    /// before the derived OnCreate code runs.
    /// </summary>
    public abstract class MvxActionBarEventSourceActivity : AppCompatActivity, IMvxEventSourceActivity
    {
        public event EventHandler CreateWillBeCalled;

        public event EventHandler CreateCalled;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            CreateWillBeCalled?.Invoke(this, EventArgs.Empty);
            base.OnCreate(savedInstanceState);
            CreateCalled?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler DestroyCalled;

        protected override void OnDestroy()
        {
            DestroyCalled?.Invoke(this, EventArgs.Empty);
            base.OnDestroy();
        }
    }
}
