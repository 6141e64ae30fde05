using Android.App;
using Android.OS;
using MvvmCross;
using MvvmCross.ViewModels;
using Tortenix.Core.ViewModels;

namespace Tortenix.Droid.Views
{
    /// <summary>
    /// The launcher. Started by the launcher intent it has no view model: it sets up the app once, runs the app start
    /// (which opens this view again for SplashScreenViewModel) and closes. With its view model it is the splash screen.
    /// </summary>
    [Activity(MainLauncher = true,
                   NoHistory = true,
                   ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
                   Theme = "@style/Theme.NoActionBar")]
    public class SplashScreenView : BaseActivity<SplashScreenViewModel, object>
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (ViewModel != null)
                return;

            if (!Mvx.IoCProvider.TryResolve(out IMvxAppStart appStart))
            {
                new Setup().Initialize(ApplicationContext);
                appStart = Mvx.IoCProvider.Resolve<IMvxAppStart>();
            }
            appStart.Start();
            Finish();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            SetContentView(Resource.Layout.SplashScreen);
        }

        /// <summary>
        /// Once the splash screen is shown, the view model starts the app (InitApp).
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            ViewModel.SplashScreenComplete = true;
        }
    }
}
