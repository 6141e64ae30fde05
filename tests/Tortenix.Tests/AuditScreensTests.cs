using System.Linq;
using Android.App;
using Android.Views;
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
    public class AuditScreensTests
    {
        /// <summary>Turns the main loop until the list of the view holds rows, then taps the first.</summary>
        private static void TapFirstRow(Activity view)
        {
            AppHost.Until(() => view.FindViewById<ViewGroup>(Resource.Id.listContainer).ChildCount > 0);
            view.FindViewById<ViewGroup>(Resource.Id.listContainer).GetChildAt(0).PerformClick();
        }

        [Fact]
        public void The_screens_of_the_audit_path_open_from_the_screen_before()
        {
            AppHost.Start();
            var db = Mvx.IoCProvider.Resolve<IDatabaseService>();
            var user = new LocalUser { Name = "anna", Password = "pw", ServerUrl = "", IDSyAnm = 1 };
            AppSettings.CurrentUserID = db.InsertLocalUserIfNotExist(user);
            Assert.True(AppHost.Run(db.InitLocalTortenixDatabase(AppSettings.CurrentUserID, user)));
            Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser = user;
            foreach (var row in new object[] { new SyAnm { Anrede = "Anna" }, new St(), new Fi { Nummer = 1, Bezeichnung = "Nord" }, new Rv { Bezeichnung = "Prüfer" },
                new Ck { Bezeichnung = "Hygiene", IDLt = 1, IDAb = 1, IDPt = 1, IDVl = 1, IDBk = 1, IdOptionenWebErfassung = 1, IDOptionenWebBericht = 1 },
                new Ab_Bez { IDAb = 1, Bezeichnung = "Markt" }, new PT_Bez { IDPT = 1, Bezeichnung = "Audit" }, new VL_Bez { IDVL = 1 }, new BK_Bez { IDBK = 1 },
                new Fr { Nummer = 1 }, new Fr_Bez { IDFr = 1, Kurztext = "Sauber?" }, new Cl { IDCk = 1, IDFr = 1, Art = "E" },
                new OptionenWeb { Status = 3 }, new OptionenWebPos { IDOptionenWeb = 1, Bezeichnung = "BilderKomprimieren" } })
                db.InsertEntry(row, row.GetType());
            AppHost.Run(Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<RootViewModel>());
            var root = AppHost.Top<RootView>();
            AppHost.Until(() => root.ViewModel.bListloaded);

            root.ViewModel.ItemSelectedCommand.Execute(root.ViewModel.MainMenuItems[0]);
            TapFirstRow(AppHost.Top<StoreListView>());
            var templates = AppHost.Top<ChecklistTemplateListView>();
            AppHost.Until(() => templates.FindViewById<ViewGroup>(Resource.Id.listContainer).ChildCount > 0);
            ((ViewGroup)templates.FindViewById<ViewGroup>(Resource.Id.listContainer).GetChildAt(0)).GetChildAt(0).PerformClick();
            templates.SelectMenuItem(Resource.Id.action_save);
            var create = AppHost.Top<CreateChecklistView>();
            AppHost.Until(() => create.ViewModel.InspectorDescriptions != null);
            create.SelectMenuItem(Resource.Id.action_save);
            AppHost.Until(() => Application.Activities.Last() is RootView overview && overview != root);

            TapFirstRow(AppHost.Top<RootView>());
            var questions = AppHost.Top<QuestionListView>();
            Assert.Equal("Hygiene", questions.ViewModel.Parameter.ChecklistTemplateName);
            TapFirstRow(questions);
            var pager = AppHost.Top<QuestionDetailContainerView>();
            Assert.Equal(3, pager.FindViewById<ViewGroup>(Resource.Id.decisionGroup).ChildCount);
            pager.FindViewById<View>(Resource.Id.cameraButton).PerformClick();
            Assert.Equal(pager.ViewModel.SelectedQuestion.Model.Pl.ID, AppHost.Top<CameraView>().ViewModel.Model.SelectedPl.ID);

            var pk = db.GetAllPk().Single();
            AppHost.Run(Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<ReportViewModel, ReportViewModelParameters>(
                new ReportViewModelParameters { IdServer = pk.IdServer, ChecklistTitle = "Hygiene Nord", ReportLocalPath = "r.pdf" }));
            AppHost.Top<ReportView>().ViewModel.OpenMail();
            Assert.Equal("Hygiene Nord", AppHost.Top<MailView>().ViewModel.MailSubject);
        }
    }
}
