/*
 * Checks local database services without a server. Start opens the app, inserts a local user with
 * an empty server URL, makes it the current user and initialises its database. Each test then
 * writes rows and reads them back through IDatabaseService.
 */
using System.Linq;
using MvvmCross;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils.Settings;
using Xunit;

namespace Tortenix.Tests
{
    [Collection("App")]
    public class SharedServicesTests
    {
        /// <summary>The app at its login screen with a local user whose database is open, as after an offline login.</summary>
        private static (IDatabaseService, LocalUser) Start()
        {
            AppHost.Start();
            var db = Mvx.IoCProvider.Resolve<IDatabaseService>();
            var user = new LocalUser { Name = "anna", Password = "pw", ServerUrl = "" };
            AppSettings.CurrentUserID = db.InsertLocalUserIfNotExist(user);
            Assert.True(AppHost.Run(db.InitLocalTortenixDatabase(AppSettings.CurrentUserID, user)));
            return (db, user);
        }

        [Fact]
        public void Questions_of_a_checklist_come_in_the_order_of_their_numbers()
        {
            var (db, _) = Start();
            // Fr 1 has number 2 and Fr 2 has number 1, so ordering by number puts question 2
            // first, giving [2, 1].
            db.InsertEntry(new Fr { ID = 1, Nummer = 2 }, typeof(Fr));
            db.InsertEntry(new Fr { ID = 2, Nummer = 1 }, typeof(Fr));
            int idPk = db.InsertPk(new Pk { IDFi = 1 });
            db.InsertPl(new Pl { IDPk = idPk, IDFr = 1 });
            db.InsertPl(new Pl { IDPk = idPk, IDFr = 2 });

            Assert.Equal(new[] { 2, 1 }, db.GetPkById(idPk).Pl.Select(pl => pl.IDFr));
        }

        [Fact]
        public void Update_to_005_for_server_58_keeps_stores_with_NummerAlpha()
        {
            var (db, user) = Start();
            // A newly initialised database starts at version 0.04.
            Assert.Equal(0.04m, db.getDBPorperties().localDBVersion);
            db.InsertEntry(new Fi { Nummer = 4711, Bezeichnung = "Markt" }, typeof(Fi));

            AppSettings.ServerVersion = new System.Version("5.8.0.0");
            // With server version 5.8, initialising again updates the database to 0.05 and fills
            // NummerAlpha from Nummer, so 4711 becomes "4711".
            Assert.True(AppHost.Run(db.InitLocalTortenixDatabase(AppSettings.CurrentUserID, user)));

            Assert.Equal(0.05m, db.getDBPorperties().localDBVersion);
            Assert.Equal("4711", db.GetAllFi().Single().NummerAlpha);
        }
    }
}
