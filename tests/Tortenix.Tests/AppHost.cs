using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Looper = Android.OS.Looper;
using MvvmCross;
using MvvmCross.Navigation;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.UI;
using Tortenix.Core.ViewModels;
using Tortenix.Droid;
using Tortenix.Droid.Views;
using Xunit;

namespace Tortenix.Tests
{
    /// <summary>
    /// The app as its launcher sets it up (Setup, ServiceManager, App, navigation, presenter) on a new data folder and
    /// the test thread as main loop; then what SplashScreenViewModel.InitApp does on a new device before it opens
    /// LoginViewModel. The expiry check is not run: tests begin where a user is after the splash screen.
    /// </summary>
    internal static class AppHost
    {
        public static LoginView Start()
        {
            Looper.PrepareMainLooper();
            Application.Activities.Reverse().ToList().ForEach(a => a.Finish());
            Looper.MainLooper.RunUntilIdle();
            string home = Directory.CreateTempSubdirectory("tortenix").FullName;
            Environment.SetEnvironmentVariable("HOME", home);
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Application.RegisterResources(typeof(Resource), AppContext.BaseDirectory);
            new Setup().Initialize(Application.Context);

            var db = Mvx.IoCProvider.Resolve<IDatabaseService>();
            if (db.getDBPorperties() == null)
                db.CreateDBPropertiesTable();
            Mvx.IoCProvider.Resolve<IExcelLoaderService>().CheckFileVersion();
            Run(UIManager.Instance.LoadCaptions("D"));
            Run(Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<LoginViewModel>());
            return Top<LoginView>();
        }

        /// <summary>Starts the app and the server (data folder: its own by default), logs the user in on the login screen as
        /// a user does (first time: online with the initial sync), returns the root screen.</summary>
        public static RootView LogIn(out TortenixServer.ServerHost server, string user = "demo", string password = "demo1234", string serverData = null)
        {
            var login = Start();
            server = Run(TortenixServer.ServerHost.StartAsync(dataDir: serverData));
            Enter(login, server.BaseUrl, user, password);
            var root = Top<RootView>();
            Until(() => root.ViewModel.bListloaded);
            return root;
        }

        /// <summary>A copy of the server's data folder, for a test to change.</summary>
        public static string ServerData()
        {
            string data = Directory.CreateTempSubdirectory("tortenix-data").FullName;
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data")))
                File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
            return data;
        }

        /// <summary>Types the server (where the screen asks for it), user and password into the login screen and taps the
        /// login button.</summary>
        public static void Enter(LoginView login, string url, string user, string password)
        {
            if (login.FindViewById<Android.Views.View>(Resource.Id.loginServerUrlEdit).Visibility == Android.Views.ViewStates.Visible)
                Type(login, Resource.Id.loginServerUrlEdit, url);
            Type(login, Resource.Id.loginUserNameEdit, user);
            Type(login, Resource.Id.loginPasswordEdit, password);
            Tap(login, Resource.Id.loginButton);
        }

        /// <summary>Types the text into the field with that id on the screen, as the keyboard does.</summary>
        public static void Type(Activity screen, int id, string text)
        {
            var field = Shown<Android.Widget.TextView>(screen.FindViewById<Android.Views.View>(id));
            field.Text = text;
        }

        /// <summary>Taps the view with that id on the screen; it must be shown, enabled and react (a check box or switch
        /// reacts by toggling).</summary>
        public static void Tap(Activity screen, int id) => Tap(screen.FindViewById<Android.Views.View>(id));

        public static void Tap(Android.Views.View view)
        {
            Assert.True(Shown<Android.Views.View>(view).Enabled, "the view is disabled");
            Assert.True(view.PerformClick() || view is Android.Widget.CompoundButton, "the tap does nothing");
        }

        /// <summary>The view, which the user sees: it and each view around it are visible.</summary>
        private static T Shown<T>(Android.Views.View view) where T : Android.Views.View
        {
            Assert.NotNull(view);
            for (var v = view; v != null; v = v.Parent)
                Assert.Equal(Android.Views.ViewStates.Visible, v.Visibility);
            return Assert.IsAssignableFrom<T>(view);
        }

        /// <summary>The dialog the screen shows last.</summary>
        public static Dialog Dialog(AndroidX.Fragment.App.FragmentActivity screen) => ((AndroidX.Fragment.App.DialogFragment)screen.SupportFragmentManager.Fragments.Last()).Dialog;

        /// <summary>Turns the picker of the dialog the screen shows last to the entry and confirms.</summary>
        public static void Pick(AndroidX.Fragment.App.FragmentActivity screen, int index)
        {
            var dialog = Dialog(screen);
            ((Android.Widget.NumberPicker)dialog.FindViewById<Android.Views.ViewGroup>(Resource.Id.downloadDialogFrameLayout).GetChildAt(0)).Value = index;
            dialog.FindViewById<Android.Widget.Button>(Resource.Id.confirmBtn).PerformClick();
        }

        /// <summary>Taps the field of the screen, types the text into the dialog it opens and confirms.</summary>
        public static void EnterInDialog(AndroidX.Fragment.App.FragmentActivity screen, int field, string text)
        {
            Tap(screen, field);
            var dialog = Dialog(screen).FindViewById<Android.Views.ViewGroup>(Android.Views.View.NoId);
            ((Android.Widget.EditText)dialog.GetChildAt(0)).Text = text;
            Tap(dialog.GetChildAt(1));
        }

        /// <summary>Opens the root screen's main menu with the toolbar's drawer button and taps its item ("Neue Checkliste",
        /// "Synchronisieren", "Info", "Einstellungen", "Abmelden").</summary>
        public static void Menu(RootView root, int item)
        {
            Tap(root.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.rootToolbar).GetChildAt(0));
            Tap(root.FindViewById<Android.Views.ViewGroup>(Resource.Id.mainMenuList).GetChildAt(item));
        }

        /// <summary>Turns the main loop until the task is done.</summary>
        public static T Run<T>(Task<T> task)
        {
            Run((Task)task);
            return task.Result;
        }

        public static void Run(Task task)
        {
            Until(() => task.IsCompleted);
            task.GetAwaiter().GetResult();
        }

        /// <summary>Turns the main loop until the top activity is a T.</summary>
        public static T Top<T>() where T : Activity
        {
            Until(() => Application.Activities.LastOrDefault() is T);
            return (T)Application.Activities.Last();
        }

        public static void Until(Func<bool> done)
        {
            var end = DateTime.UtcNow.AddMinutes(1);
            while (!done() && DateTime.UtcNow < end)
                if (Looper.MainLooper.RunUntilIdle() == 0)
                    Thread.Sleep(10);
            Assert.True(done());
        }
    }
}
