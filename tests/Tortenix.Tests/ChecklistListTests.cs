using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Tortenix.Core;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils.Settings;
using Tortenix.Core.ViewModels;
using Tortenix.Shared;
using Xunit;

namespace Tortenix.Tests
{
    [Collection("App")]
    public class ChecklistListTests
    {
        private readonly List<IMvxViewModel> shown = new List<IMvxViewModel>();
        private IDatabaseService db;

        /// <summary>A fresh app data folder, the app's services, a logged-in user with stores "Nord" (Bonn) and "Süd" (Aachen).</summary>
        private async Task Start()
        {
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("tortenix").FullName);
            Mvx.IoCProvider = new MvxIoCProvider();
            ServiceManager.Instance.RegisterServices();
            Mvx.IoCProvider.RegisterSingleton<IMvxTextProvider>(new MvxDictionaryTextProvider(true));
            Mvx.IoCProvider.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService());
            Mvx.IoCProvider.RegisterSingleton<IMvxViewPresenter>(new Presenter(shown));
            db = Mvx.IoCProvider.Resolve<IDatabaseService>();
            db.CreateDBPropertiesTable();
            var user = new LocalUser { Name = "anna", Password = "pw", ServerUrl = "", IDSyAnm = 1 };
            AppSettings.CurrentUserID = db.InsertLocalUserIfNotExist(user);
            Assert.True(await db.InitLocalTortenixDatabase(AppSettings.CurrentUserID, user));
            Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser = user;
            db.InsertEntry(new SyAnm { Anrede = "Anna" }, typeof(SyAnm));
            db.InsertEntry(new St { Status = 0 }, typeof(St));
            db.InsertEntry(new Fi { Nummer = 1, Bezeichnung = "Nord", Ort = "Bonn" }, typeof(Fi));
            db.InsertEntry(new Fi { Nummer = 2, Bezeichnung = "Süd", Ort = "Aachen" }, typeof(Fi));
        }

        private static async Task Until(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }

        private async Task<ChecklistDescriptionListViewModel> Overview()
        {
            return (await Mvx.IoCProvider.Resolve<IDataService>().CreateRootModelAsync(true)).ChecklistsViewModel;
        }

        [Fact]
        public async Task Overview_lists_the_checklists_and_searches_sorts_and_shows_history()
        {
            await Start();
            db.InsertPk(new Pk { IDFi = 1, CKBezeichnung = "Hygiene" });
            db.InsertPk(new Pk { IDFi = 2, CKBezeichnung = "Kasse" });
            db.InsertPk(new Pk { IDFi = 2, CKBezeichnung = "Kasse", Status = -20 });

            var list = await Overview();
            Assert.Equal(new[] { "Hygiene", "Kasse" }, list.ItemsSource.Select(c => c.Model.Template));

            await list.OnSearchTextChanged("AACHEN");
            Assert.Equal("Süd", Assert.Single(list.ItemsSource).Model.StoreDescription);

            await list.OnSearchTextChanged("");
            list.SortChecklistCommand.Execute(list.Model.SortItems.FindIndex(s => s.SortType == SortItem.SortTypes.STORE_CITY));
            Assert.Equal(new[] { "Aachen", "Bonn" }, list.ItemsSource.Select(c => c.Model.StoreCity));

            list.ToggleHistoryCommand.Execute(null);
            Assert.Equal(3, list.ItemsSource.Count);
        }

        [Fact]
        public async Task Deleting_a_selected_checklist_removes_its_rows_and_its_template_history()
        {
            await Start();
            int keep = db.InsertPk(new Pk { IDFi = 1, CKBezeichnung = "Hygiene" });
            int delete = db.InsertPk(new Pk { IDFi = 2, CKBezeichnung = "Kasse" });
            int history = db.InsertPk(new Pk { IDFi = 2, CKBezeichnung = "Kasse", Status = -20 });
            db.InsertPl(new Pl { IDPk = delete });
            var list = await Overview();

            list.ItemsSource.Single(c => c.Model.Pk.ID == delete).IsSelected = true;
            Assert.True(list.NavigationBarMenuItems.Single(m => m.Type == MenuItemModel.OptionType.DELETE).Active);
            Console.SetIn(new StringReader("y\n"));
            list.DeleteChecklistsCommand.Execute(null);

            Assert.Null(db.GetPkById(delete));
            Assert.Null(db.GetPkById(history));
            Assert.Empty(db.GetPlListByIdPk(delete));
            await Until(() => list.ItemsSource.Count == 1);
            Assert.Equal(keep, list.ItemsSource[0].Model.Pk.ID);
        }

        [Fact]
        public async Task Ticking_two_templates_and_confirming_creates_two_checklists()
        {
            await Start();
            db.InsertEntry(new Rv { Bezeichnung = "Prüfer" }, typeof(Rv));
            foreach (var name in new[] { "Hygiene", "Kasse" })
                db.InsertEntry(new Ck { Bezeichnung = name, IDAb = 1, IDPt = 1, IDVl = 1, IDBk = 1, IdOptionenWebErfassung = 1, IDOptionenWebBericht = 1 }, typeof(Ck));
            db.InsertEntry(new Ab_Bez { IDAb = 1, Bezeichnung = "Markt" }, typeof(Ab_Bez));
            db.InsertEntry(new PT_Bez { IDPT = 1, Bezeichnung = "Audit" }, typeof(PT_Bez));
            db.InsertEntry(new VL_Bez { IDVL = 1, Bezeichnung = "Filiale" }, typeof(VL_Bez));
            db.InsertEntry(new BK_Bez { IDBK = 1, Bezeichnung = "Noten" }, typeof(BK_Bez));
            var dataService = Mvx.IoCProvider.Resolve<IDataService>();
            dataService.CreateChecklistData.NewPk = new Pk { IDFi = 2 };

            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<ChecklistTemplateListViewModel>();
            var templates = (ChecklistTemplateListViewModel)shown.Last();
            await Until(() => templates.ItemsSource?.Count == 2);
            templates.ItemsSource.ForEach(t => t.NextClicked.Execute(null));
            templates.CheckPressed.Execute(null);
            var create = Assert.IsType<CreateChecklistViewModel>(shown.Last());
            await Until(() => create.Model != null && !create.IsLoading);
            await create.CreateChecklistsAsync();

            var root = Assert.IsType<RootViewModel>(shown.Last());
            await Until(() => root.bListloaded);
            Assert.Equal(new[] { "Hygiene 2", "Kasse 2" }, root.Model.ChecklistsViewModel.ItemsSource.Select(c => c.Model.Template + " " + c.Model.Pk.IDFi));
        }

        /// <summary>Records the view models the navigation shows.</summary>
        private class Presenter : IMvxViewPresenter
        {
            private readonly List<IMvxViewModel> shown;

            public Presenter(List<IMvxViewModel> shown) => this.shown = shown;

            public Task Show(MvxViewModelRequest request)
            {
                shown.Add(request.ViewModelInstance);
                return Task.CompletedTask;
            }

            public Task Close(IMvxViewModel viewModel) => Task.CompletedTask;

            public Task ChangePresentation(MvxPresentationHint hint) => Task.CompletedTask;
        }
    }
}
