using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MvvmCross;
using MvvmCross.Navigation;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils.Settings;
using Tortenix.Core.ViewModels;
using TortenixServer;
using Xunit;
using static Tortenix.Core.Utils.Enums;

namespace Tortenix.Tests
{
    [Collection("App")]
    public class ServerTests
    {
        /// <summary>The app as the launcher sets it up, with the replacement server on a free loopback port as its server URL.</summary>
        private static ServerHost Start()
        {
            AppHost.Start();
            var server = AppHost.Run(ServerHost.StartAsync());
            AppSettings.ServerUrl = server.BaseUrl;
            // The login screen asks the server's version first; it picks the login call.
            AppSettings.ServerVersion = AppHost.Run(Mvx.IoCProvider.Resolve<ISyncManagerService>().CheckServerVersion(AppSettings.ServerUrl)).Result;
            return server;
        }

        /// <summary>Runs the test against a started server and stops it through the main loop (its awaits return to this thread).</summary>
        private static void WithServer(Action test)
        {
            var server = Start();
            try
            {
                test();
            }
            finally
            {
                AppHost.Run(server.StopAsync());
            }
        }

        [Fact]
        public void Login_with_a_wrong_password_is_refused() => WithServer(() =>
        {
            var login = AppHost.Run(Mvx.IoCProvider.Resolve<ISyncManagerService>().ValidateUserDataAsync(AppSettings.ServerUrl, "demo", "falsch"));

            Assert.Equal(ErrorCode.INVALID_USER, login.ErrorCode);
        });

        [Fact]
        public void User_logs_in_syncs_sends_a_new_checklist_and_gets_its_report() => WithServer(() =>
        {
            var sync = Mvx.IoCProvider.Resolve<ISyncManagerService>();
            var db = Mvx.IoCProvider.Resolve<IDatabaseService>();
            Assert.True(AppHost.Run(sync.ValidateUserDataAsync(AppSettings.ServerUrl, "demo", "demo1234")).Result.LoginOk);

            // As LoginViewModel does for a new user: local user, its database, full sync.
            var user = new LocalUser { Name = "demo", Password = "demo1234", ServerUrl = AppSettings.ServerUrl, IDSK = 1 };
            user.ID = db.InsertLocalUserIfNotExist(user);
            Assert.True(AppHost.Run(db.InitLocalTortenixDatabase(user.ID, user)));
            var synced = AppHost.Run(sync.GetMasterDataFromServerAsync(user.Name, user.Password, false, true));
            Assert.True(synced.Success, synced.Exception?.ToString());
            Assert.Equal(new[] { "Filiale Nord", "Filiale Süd" }, db.GetAllFi().Select(f => f.Bezeichnung));
            var templates = db.GetCks();
            Assert.Equal(new[] { "Hygienekontrolle", "Kühlkette Wiederholung" }, templates.Select(c => c.Bezeichnung));
            Assert.Equal(7, templates.Sum(c => db.GetClByIdCk(c.ID).Count));

            // The synced user's account and content language (LoginViewModel.SetGlobalCurrentUser), then a checklist
            // of the first template for the first store, made by the create screen.
            var session = Mvx.IoCProvider.Resolve<ISessionService>();
            var syAnm = db.GetSyAnmByName(user.Name);
            session.CurrentLocalUser.IDSyAnm = syAnm.ID;
            session.IDContentLanguage = syAnm.IDSpracheDaten;
            var data = Mvx.IoCProvider.Resolve<IDataService>().CreateChecklistData;
            data.NewPk = new Pk { IDFi = db.GetAllFi()[0].ID };
            data.Templates = new List<ChecklistTemplateModel> { new ChecklistTemplateModel { ChecklistHeader = templates[0] } };
            var create = new CreateChecklistViewModel(Mvx.IoCProvider.Resolve<IMvxNavigationService>());
            AppHost.Until(() => create.Model != null && !create.IsLoading);
            AppHost.Run(create.CreateChecklistsAsync());
            int idPk = data.NewPk.ID;

            var sent = AppHost.Run(sync.SyncChecklistsToServerAsync(new List<int> { idPk }, user.Name, user.Password, session.ClientName, CancellationToken.None));
            Assert.True(sent.Success, sent.Exception?.ToString());
            int idServer = db.GetPkById(idPk).IdServer;
            Assert.True(idServer > 0);
            Assert.Equal(idServer, sent.Result[idPk]);

            var report = AppHost.Run(sync.GetReportAsync(user.Name, user.Password, new List<int> { idServer }, CancellationToken.None));
            Assert.True(report.Success, report.Exception?.ToString());
            Assert.StartsWith("%PDF", File.ReadAllText(report.Result.PDFLocalPath));
        });
    }
}
