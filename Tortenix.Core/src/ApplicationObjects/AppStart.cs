/*
 * Makes the splash screen the first screen MvvmCross navigates to when the app starts, whatever
 * start hint is passed.
 */
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.ApplicationObjects
{
    public class AppStart : MvxAppStart
    {
        /// <summary>
        /// Both arguments go to MvxAppStart, which supplies the NavigationService used below.
        /// </summary>
        public AppStart(IMvxApplication app, IMvxNavigationService mvxNavigationService)
            : base(app, mvxNavigationService)
        {
        }

        protected override Task NavigateToFirstViewModel(object hint = null)
        {
            return NavigationService.Navigate<SplashScreenViewModel>();
        }
    }
}
