using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using FlexCel.XlsAdapter;
using MvvmCross;
using MvvmCross.IoC;
using Newtonsoft.Json;
using NPOI.XSSF.UserModel;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Network.Models;
using Tortenix.Core.Network.Synchronization.ServerModels;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils.Settings;
using Tortenix.Core.ViewModels;
using Tortenix.Shared;
using Xunit;

namespace Tortenix.Tests
{
    [Collection("App")]
    public class SharedServicesTests
    {
        private static string home;

        /// <summary>A new app data folder (HOME) and the app's own service registrations.</summary>
        private static IDatabaseService Start()
        {
            home = Directory.CreateTempSubdirectory("tortenix").FullName;
            Environment.SetEnvironmentVariable("HOME", home);
            Mvx.IoCProvider = new MvxIoCProvider();
            ServiceManager.Instance.RegisterServices();
            return Mvx.IoCProvider.Resolve<IDatabaseService>();
        }

        /// <summary>What SplashScreen and Login do: DB properties, local user, the user's database.</summary>
        private static async Task<LocalUser> Login(IDatabaseService db)
        {
            db.CreateDBPropertiesTable();
            var user = new LocalUser { Name = "anna", Password = "pw", ServerUrl = "" };
            AppSettings.CurrentUserID = db.InsertLocalUserIfNotExist(user);
            Assert.True(await db.InitLocalTortenixDatabase(AppSettings.CurrentUserID, user));
            return user;
        }

        [Fact]
        public async Task Checklist_is_stored_in_the_users_database_and_deleted_with_its_rows()
        {
            var db = Start();
            await Login(db);
            Assert.Equal(Mvx.IoCProvider.Resolve<IFileService>().GetCurrentUserTortenixDatabasePath(AppSettings.CurrentUserID), db.GetCurrentUserTortenixDbPath());
            Assert.Equal(0.04m, db.getDBPorperties().localDBVersion);

            db.InsertEntry(new Fr { ID = 1, Nummer = 2 }, typeof(Fr));
            db.InsertEntry(new Fr { ID = 2, Nummer = 1 }, typeof(Fr));
            int idPk = db.InsertPk(new Pk { IDFi = 1 });
            db.InsertPl(new Pl { IDPk = idPk, IDFr = 1 });
            db.InsertPl(new Pl { IDPk = idPk, IDFr = 2 });
            Assert.Equal(new[] { 2, 1 }, db.GetPkById(idPk).Pl.Select(pl => pl.IDFr));

            Assert.True(db.DeletePk(idPk));
            Assert.Null(db.GetPkById(idPk));
            Assert.Empty(db.GetPlListByIdPk(idPk));
        }

        [Fact]
        public async Task Update_to_005_for_server_58_keeps_stores_with_NummerAlpha()
        {
            var db = Start();
            var user = await Login(db);
            db.InsertEntry(new Fi { Nummer = 4711, Bezeichnung = "Markt" }, typeof(Fi));

            AppSettings.ServerVersion = new Version("5.8.0.0");
            Assert.True(await db.InitLocalTortenixDatabase(AppSettings.CurrentUserID, user));

            Assert.Equal(0.05m, db.getDBPorperties().localDBVersion);
            Assert.Equal("4711", db.GetAllFi().Single().NummerAlpha);
        }

        [Fact]
        public async Task Master_data_zip_from_the_server_lands_in_the_database()
        {
            var db = Start();
            var user = await Login(db);
            // The server's files: art 1 (ids to keep) has none, art 2 has one store.
            string sync = Directory.CreateDirectory(Path.Combine(home, "server", "Daten", "Sync")).FullName;
            using (ZipFile.Open(Path.Combine(sync, "art1.zip"), ZipArchiveMode.Create)) { }
            using (var zip = ZipFile.Open(Path.Combine(sync, "art2.zip"), ZipArchiveMode.Create))
            using (var xml = new StreamWriter(zip.CreateEntry("Fi.xml").Open()))
                xml.Write("<NewDataSet><Fi><ID>7</ID><Nummer>4711</Nummer><Bezeichnung>Markt Nord</Bezeichnung></Fi></NewDataSet>");
            AppSettings.ServerUrl = new Uri(Path.Combine(home, "server")).AbsoluteUri;
            Mvx.IoCProvider.RegisterSingleton(FakeSyncClient.Create());

            var result = await Mvx.IoCProvider.Resolve<ISyncManagerService>().GetMasterDataFromServerAsync(user.Name, user.Password, false, true);

            Assert.True(result.Success);
            Assert.Equal("Markt Nord", db.GetFiById(7).Bezeichnung);
        }

        [Fact]
        public void Article_workbook_is_read_and_written_back()
        {
            Start();
            Mvx.IoCProvider.RegisterSingleton<IExcelLoaderService>(new XlsLoader());
            string path = Path.Combine(home, "Artikel.xlsx");
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet();
            string[][] rows = { new[] { "Nummer", "Name" }, new[] { "1", "Schraube" }, new[] { "2", "Dübel" } };
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < 2; c++)
                    row.CreateCell(c).SetCellValue(rows[r][c]);
            }
            using (var file = File.Create(path))
                book.Write(file);
            var parser = Mvx.IoCProvider.Resolve<IExcelParserService>();

            var articles = parser.CreateArticlesFromExcel(path, null).Result;
            articles[1].Fields[1].Content = "Mutter";
            Assert.True(parser.SaveArticlesToExcel(new ObservableCollection<ArticleViewModel>(articles), path));

            var saved = parser.CreateArticlesFromExcel(path, null).Result;
            Assert.Equal(new[] { "1 Schraube", "2 Mutter" }, saved.Select(a => a.Fields[0].Content + " " + a.Fields[1].Content));
        }

        /// <summary>Stands for the Droid ExcelLoaderService (built with the Droid issue).</summary>
        private class XlsLoader : IExcelLoaderService
        {
            public object GetXlsFile(string filePath) => new XlsFile(filePath, true);
            public object GetXlsFile(Stream stream) => new XlsFile(stream, true);
            public object GetDefaultCaptionsExcel() => null;
            public bool CheckFileVersion() => true;
        }

        /// <summary>The server's sync replies: session id = sync art (none for the log upload), one chunk naming art&lt;id&gt;.zip.</summary>
        public class FakeSyncClient : DispatchProxy
        {
            public static ISyncClientService Create() => Create<ISyncClientService, FakeSyncClient>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name == nameof(ISyncClientService.OfflineDatenServiceInit))
                {
                    var id = new TaskResult<int>();
                    id.SetResult((int)args[3] == 5 ? 0 : (int)args[3]);
                    return Task.FromResult(id);
                }
                var chunk = new TaskResult<GetOfflineDatenRestServiceResult>();
                chunk.SetResult(new GetOfflineDatenRestServiceResult { Data = JsonConvert.SerializeObject(new SyncData { DateiNameZipDatei = $"art{args[4]}.zip" }), Fertig = true });
                return Task.FromResult(chunk);
            }
        }
    }
}
