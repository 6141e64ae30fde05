/*
 * Registers the shared UserDialogs.Instance as a singleton in the MvvmCross container, then makes
 * AppStart the app's custom start.
 */
using Tortenix.Core.ApplicationObjects;
using Acr.UserDialogs;
using MvvmCross.ViewModels;
using MvvmCross;

namespace Tortenix.Core
{
    public class App: MvxApplication
    {
        public override void Initialize()
        {
            // IUserDialog for CvvmCross 7
            Mvx.IoCProvider.RegisterSingleton(() => UserDialogs.Instance);
            RegisterCustomAppStart<AppStart>();
        }
    }
}
