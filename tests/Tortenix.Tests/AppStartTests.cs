using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using MvvmCross;
using MvvmCross.Navigation;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils.Settings;
using Tortenix.Core.ViewModels;
using Tortenix.Droid;
using Tortenix.Droid.Views;
using Xunit;

namespace Tortenix.Tests
{
    [Collection("App")]
    public class AppStartTests
    {
        [Fact]
        public void Start_shows_that_the_app_was_deactivated_and_ends()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Tortenix.sln")))
                root = Path.GetDirectoryName(root);
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = root, RedirectStandardInput = true, RedirectStandardOutput = true };
            foreach (var arg in new[] { "run", "--project", "stubs/AndroidHost", "--", Directory.CreateTempSubdirectory("tortenix").FullName })
                start.ArgumentList.Add(arg);
            var output = new StringBuilder();
            using var host = Process.Start(start);
            host.OutputDataReceived += (s, e) => output.AppendLine(e.Data);
            host.BeginOutputReadLine();
            host.StandardInput.Close();

            bool ended = host.WaitForExit(300_000);
            if (!ended)
                host.Kill(true);
            host.WaitForExit();
            Assert.True(ended, "the app did not end");
            Assert.Matches("the Audit mobile app was deactivated|wurde die Audit mobile App deaktiviert", output.ToString());
        }

        [Fact]
        public void Login_view_opens_behind_the_splash_screen_and_follows_its_view_model()
        {
            var view = AppHost.Start();

            Assert.IsType<LoginViewModel>(view.ViewModel);
            view.ViewModel.IsSyncing = true;
            Assert.True(view.ShowSyncPopUp);
        }

        [Fact]
        public void Root_and_details_views_open_on_a_logged_in_user_and_follow_their_view_models()
        {
            AppHost.Start();
            var db = Mvx.IoCProvider.Resolve<IDatabaseService>();
            var user = new LocalUser { Name = "anna", Password = "pw", ServerUrl = "", IDSyAnm = 1 };
            AppSettings.CurrentUserID = db.InsertLocalUserIfNotExist(user);
            Assert.True(AppHost.Run(db.InitLocalTortenixDatabase(AppSettings.CurrentUserID, user)));
            Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser = user;
            db.InsertEntry(new SyAnm { Anrede = "Anna" }, typeof(SyAnm));
            int idPk = db.InsertPk(new Pk { IDFi = 1, CKBezeichnung = "Hygiene" });
            var navigation = Mvx.IoCProvider.Resolve<IMvxNavigationService>();

            AppHost.Run(navigation.Navigate<RootViewModel>());
            var rootView = AppHost.Top<RootView>();
            Assert.Equal(rootView.ViewModel.NavigationBarTitle, rootView.Toolbar.Title);
            rootView.ViewModel.ShowMainMenu = false;
            Assert.False(rootView.ShowMainMenu);

            AppHost.Run(navigation.Navigate<DetailsViewModel, DetailsParameters>(new DetailsParameters { idPk = idPk }));
            var details = AppHost.Top<DetailsView>();
            Assert.Equal(details.ViewModel.NavigationBarTitle, details.Toolbar.Title);
            Assert.False(details.FindViewById<Android.Widget.TextView>(Resource.Id.StoreTextView).Enabled);
        }
    }
}
