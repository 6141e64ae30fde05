using System.Linq;
using Android.App;
using Android.Views;
using MvvmCross;
using MvvmCross.Navigation;
using Tortenix.Core.ViewModels;
using Tortenix.Droid;
using Tortenix.Droid.Views;
using Xunit;

namespace Tortenix.Tests
{
    [Collection("App")]
    public class AuditScreensTests
    {
        /// <summary>Turns the main loop until the list of the view holds rows; the first row.</summary>
        private static ViewGroup FirstRow(Activity view)
        {
            AppHost.Until(() => view.FindViewById<ViewGroup>(Resource.Id.listContainer).ChildCount > 0);
            return (ViewGroup)view.FindViewById<ViewGroup>(Resource.Id.listContainer).GetChildAt(0);
        }

        [Fact]
        public void The_screens_of_the_audit_path_open_from_the_screen_before()
        {
            var root = AppHost.LogIn(out var server);
            AppHost.Until(() => root.ViewModel.bListloaded);

            AppHost.Menu(root, 0);
            FirstRow(AppHost.Top<StoreListView>()).PerformClick();
            var templates = AppHost.Top<ChecklistTemplateListView>();
            FirstRow(templates).GetChildAt(0).PerformClick();
            string template = templates.ViewModel.ItemsSource[0].FirstRow;
            templates.SelectMenuItem(Resource.Id.action_save);
            var create = AppHost.Top<CreateChecklistView>();
            AppHost.Until(() => create.ViewModel.InspectorDescriptions != null);
            create.SelectMenuItem(Resource.Id.action_save);
            AppHost.Until(() => Application.Activities.LastOrDefault() is RootView overview && overview != root);

            FirstRow(AppHost.Top<RootView>()).PerformClick();
            var questions = AppHost.Top<QuestionListView>();
            Assert.Equal(template, questions.ViewModel.Parameter.ChecklistTemplateName);
            FirstRow(questions).PerformClick();
            var pager = AppHost.Top<QuestionDetailContainerView>();
            Assert.Equal(1, pager.FindViewById<ViewGroup>(Resource.Id.questionCell).ChildCount);
            pager.FindViewById<View>(Resource.Id.cameraButton).PerformClick();
            Assert.Equal(pager.ViewModel.SelectedQuestion.Model.Pl.ID, AppHost.Top<CameraView>().ViewModel.Model.SelectedPl.ID);

            AppHost.Run(Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<ReportViewModel, ReportViewModelParameters>(
                new ReportViewModelParameters { IdServer = questions.ViewModel.Parameter.PkIdServer, ChecklistTitle = template, ReportLocalPath = "r.pdf" }));
            AppHost.Top<ReportView>().SelectMenuItem(Resource.Id.action_mail);
            Assert.Equal(template, AppHost.Top<MailView>().ViewModel.MailSubject);
            AppHost.Run(server.StopAsync());
        }
    }
}
