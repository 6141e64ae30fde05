/*
 * End-to-end tests of sending, syncing, reports and mail: each logs the app in against a local
 * server host, drives the screens and checks the local database, the server's state files and its
 * outbox. The console output is caught in a StringWriter for the test's lifetime, so messages the
 * app writes for the user can be asserted; Dispose restores it and stops the server. Create builds
 * two checklists on the first store for the send and report tests, while the sync test logs in on
 * its own data folder, which AddStore changes between syncs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;
using AndroidX.DrawerLayout.Widget;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.Utils.Settings;
using Tortenix.Core.ViewModels;
using Tortenix.Droid;
using Tortenix.Droid.Views;
using TortenixServer;
using Xunit;

namespace Tortenix.Tests
{
    /// <summary>
    /// Shares the serial "App" collection with the audit tests.
    /// </summary>
    [Collection("App")]
    public class SyncJobsTests : IDisposable
    {
        private ServerHost server;
        private IDatabaseService db;
        /// <summary>
        /// Collects everything the app writes to the console during one test.
        /// </summary>
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter console = Console.Out;

        /// <summary>
        /// Redirected in the constructor, so output from login onwards is caught.
        /// </summary>
        public SyncJobsTests() => Console.SetOut(output);

        public void Dispose()
        {
            // The console is restored before the server is stopped.
            Console.SetOut(console);
            AppHost.Run(server.StopAsync());
        }

        /// <summary>A copy of the server's data folder with one store more in Fi.xml.</summary>
        private static void AddStore(string dataDir, int id, string name)
        {
            // Fi.xml is changed in the data folder it is given.
            string fi = Path.Combine(dataDir, "Fi.xml");
            // The new store goes before the closing NewDataSet tag; for id 3 the number is 103 and
            // the alpha number F103.
            File.WriteAllText(fi, File.ReadAllText(fi).Replace("</NewDataSet>",
                $"<Fi><ID>{id}</ID><Nummer>{100 + id}</Nummer><NummerAlpha>F{100 + id}</NummerAlpha><Bezeichnung>{name}</Bezeichnung><Statuspassiv>false</Statuspassiv></Fi></NewDataSet>"));
        }

        private static ViewGroup Rows(Activity view) => view.FindViewById<ViewGroup>(Resource.Id.listContainer);

        /// <summary>
        /// Clicks the row's first child, its check box.
        /// </summary>
        private static void Tick(Activity view, int row) => ((ViewGroup)Rows(view).GetChildAt(row)).GetChildAt(0).PerformClick();

        /// <summary>Logs in and creates a checklist of each template for the first store on the app's screens; returns the overview.</summary>
        private RootView Create()
        {
            var root = AppHost.LogIn(out server);
            db = Mvx.IoCProvider.Resolve<IDatabaseService>();
            AppHost.Until(() => root.ViewModel.bListloaded);
            AppHost.Menu(root, 0);
            var stores = AppHost.Top<StoreListView>();
            AppHost.Until(() => Rows(stores).ChildCount == 2);
            // The first of the two stores is taken without a search.
            Rows(stores).GetChildAt(0).PerformClick();
            var templates = AppHost.Top<ChecklistTemplateListView>();
            AppHost.Until(() => Rows(templates).ChildCount == 2);
            Tick(templates, 0);
            Tick(templates, 1);
            templates.SelectMenuItem(Resource.Id.action_save);
            var create = AppHost.Top<CreateChecklistView>();
            // Waits for the inspectors to load; the picker is left on its default.
            AppHost.Until(() => create.ViewModel.InspectorDescriptions != null);
            create.SelectMenuItem(Resource.Id.action_save);
            AppHost.Until(() => Application.Activities.LastOrDefault() is RootView overview && overview != root);
            root = AppHost.Top<RootView>();
            // The new overview must show both checklists before a test uses it.
            AppHost.Until(() => Rows(root).ChildCount == 2);
            return root;
        }

        /// <summary>
        /// The live list behind the overview rows; row i matches item i.
        /// </summary>
        private static List<ChecklistDescriptionViewModel> Shown(RootView root) => root.ViewModel.Model.ChecklistsViewModel.ItemsSource;

        [Fact]
        public void Sent_checklists_show_their_server_numbers_and_come_back_from_the_server_when_deleted_here()
        {
            var root = Create();
            Tick(root, 0);
            Tick(root, 1);
            // Refresh sends the ticked checklists; each then gets a positive server ID.
            root.SelectMenuItem(Resource.Id.refresh);
            AppHost.Until(() => Shown(root).All(c => c.Model.IdServer > 0));
            var sent = Shown(root).Select(c => db.GetPkById(c.Model.Pk.ID)).ToList();
            // The export date is set during the send.
            Assert.All(sent, pk => Assert.True(pk.DatumExport > DateTime.Today.AddDays(-1)));
            for (int i = 0; i < 2; i++)
                Assert.StartsWith(sent[i].IdServer + ", ", ((TextView)((ViewGroup)Rows(root).GetChildAt(i)).GetChildAt(1)).Text);
            string held = File.ReadAllText(Path.Combine(server.StateDir, "checklists.json"));
            // The server's state file holds each checklist's GUID.
            Assert.All(sent, pk => Assert.Contains(pk.ClGuid.ToString(), held));

            Tick(root, 0);
            // Answers yes to the delete confirmation.
            Console.SetIn(new StringReader("y\n"));
            root.SelectMenuItem(Resource.Id.deleteChecklist);
            AppHost.Until(() => Rows(root).ChildCount == 1);
            // The deleted checklist is the one whose local row is gone.
            int deleted = sent.Single(pk => db.GetPkById(pk.ID) == null).IdServer;

            // A sync with "unprocessed checklists" (phase 4) brings the deleted open checklist back.
            AppHost.Menu(root, 1);
            var sync = AppHost.Top<SyncView>();
            // Ticks the offline box before syncing.
            sync.FindViewById<View>(Resource.Id.syncOfflineCheckBox).PerformClick();
            sync.FindViewById<View>(Resource.Id.syncButton).PerformClick();
            AppHost.Until(() => Rows(root).ChildCount == 2 && !sync.ViewModel.IsSyncing);
            // The checklist is back as a local row with status 0.
            Assert.Equal(0, db.GetPkByIdServer(deleted).Status);
            sync.OnBackPressed();
            AppHost.Until(() => Application.Activities.LastOrDefault() == root);
            // Row index found by server number, since the restored row may sit anywhere.
            Tick(root, Shown(root).FindIndex(c => c.Model.IdServer == deleted));
            Console.SetIn(new StringReader("y\n"));
            root.SelectMenuItem(Resource.Id.deleteChecklist);
            AppHost.Until(() => Rows(root).ChildCount == 1);

            Tick(root, 0);
            root.SelectMenuItem(Resource.Id.toggleHistory);
            // The history list now holds the checklist deleted again, stored with status -20; the
            // open list still shows one row.
            AppHost.Until(() => root.ViewModel.Model.ChecklistsViewModel.Model.ItemsSource.Any(c => c.Model.IdServer == deleted));
            Assert.Equal(-20, db.GetPkByIdServer(deleted).Status);
            Assert.Equal(1, Rows(root).ChildCount);
            // This item adds history rows to the overview; toggled again it hides them.
            root.SelectMenuItem(Resource.Id.toggleHistoryType);
            AppHost.Until(() => Rows(root).ChildCount == 2);
            Assert.Contains(Shown(root), c => c.IsHistory && c.Model.IdServer == deleted);
            root.SelectMenuItem(Resource.Id.toggleHistoryType);
            AppHost.Until(() => Rows(root).ChildCount == 1);

            // With the server gone, sending tells the user so.
            AppHost.Run(server.StopAsync());
            // Only output after this offset is searched, so older messages can't satisfy the wait.
            int shownBefore = output.ToString().Length;
            Tick(root, 0);
            root.SelectMenuItem(Resource.Id.refresh);
            AppHost.Until(() => output.ToString().Substring(shownBefore).Contains("Server nicht erreichbar"));
        }

        [Fact]
        public void The_report_of_a_sent_checklist_opens_and_is_mailed_with_the_store_as_recipient()
        {
            var root = Create();
            // The audit is complete: its status (30) mails the report.
            var pk = Shown(root)[0].Model.Pk;
            // Stored before the send so the server gets the complete status.
            pk.Status = 30;
            db.UpdatePkState(pk);
            Tick(root, 0);
            root.SelectMenuItem(Resource.Id.refresh);
            AppHost.Until(() => Shown(root)[0].Model.IdServer > 0);
            int idServer = db.GetPkById(pk.ID).IdServer;

            // Cleared so index 0 is the intent started by opening the report.
            Application.StartedIntents.Clear();
            root.SelectMenuItem(Resource.Id.getReport);
            var report = AppHost.Top<ReportView>().ViewModel;
            // Opening the report starts a PDF viewer on the local file.
            var viewer = Application.StartedIntents[0];
            Assert.Equal((Intent.ActionView, "application/pdf"), (viewer.Action, viewer.Type));
            // The report folder holds exactly this one file.
            string pdf = Directory.GetFiles(Mvx.IoCProvider.Resolve<IFileService>().ReportDirectory).Single();
            Assert.EndsWith(pdf, viewer.Data.ToString());
            Assert.StartsWith("%PDF", File.ReadAllText(pdf));
            // The web address is the server's base URL, the report path and the file name.
            Assert.Equal((pdf, server.BaseUrl + "/Daten/Berichte/" + Path.GetFileName(pdf), idServer, pk.CKBezeichnung),
                (report.ReportLocalPath, report.ReportWebUrl, report.IdServer, report.ChecklistTitle));

            var reportView = AppHost.Top<ReportView>();
            reportView.SelectMenuItem(Resource.Id.action_share);
            var shared = Application.StartedIntents.Last();
            // Sharing sends the PDF through a content URI of the app's file provider with a read
            // grant.
            Assert.Equal((Intent.ActionSend, "application/pdf", ActivityFlags.GrantReadUriPermission), (shared.Action, shared.Type, shared.Flags));
            Assert.Equal("content://" + Application.Context.PackageName + ".fileprovider" + pdf, shared.Extras.GetParcelable(Intent.ExtraStream).ToString());
            reportView.SelectMenuItem(Resource.Id.action_mail);
            var mail = AppHost.Top<MailView>();
            // The store's address is the default recipient; there is no Bcc.
            Assert.Equal(("filiale-nord@example.invalid", null), (mail.ViewModel.MailTo, mail.ViewModel.MailBcc));
            // The body ends with the user's signature.
            Assert.EndsWith(db.GetSyAnmByName("demo").Signatur, mail.ViewModel.MailBody);
            mail.FindViewById<View>(Resource.Id.ccButton).PerformClick();
            var users = AppHost.Top<AuditTrackListView>().ViewModel;
            AppHost.Until(() => users.ItemsSource != null);
            // The user picked from the list becomes the CC address.
            Rows(AppHost.Top<AuditTrackListView>()).GetChildAt(users.ItemsSource.FindIndex(u => u.Aname == "pruefer")).PerformClick();
            AppHost.Until(() => Application.Activities.LastOrDefault() == mail && mail.ViewModel.MailCC != null);
            Assert.Equal("pruefer@example.invalid", mail.ViewModel.MailCC);
            mail.SelectMenuItem(Resource.Id.action_send);
            string outbox = Path.Combine(server.StateDir, "Outbox");
            // Waits until the outbox holds a PDF as long as the local report.
            AppHost.Until(() => Directory.GetFiles(outbox, "*.pdf", SearchOption.AllDirectories).Any(f => new FileInfo(f).Length == new FileInfo(pdf).Length));
            string sentMail = Directory.GetDirectories(outbox).Single();
            // One folder per sent mail; its mail.txt carries the To and Cc lines.
            Assert.Contains("To: filiale-nord@example.invalid\nCc: pruefer@example.invalid", File.ReadAllText(Path.Combine(sentMail, "mail.txt")));
            Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(Path.Combine(sentMail, Path.GetFileName(pdf))));

            mail.ViewModel.MailTo = "";
            mail.SelectMenuItem(Resource.Id.action_send);
            // With no recipient the send prints the "no address" text and writes no second mail.
            Assert.Contains(mail.ViewModel.GetText("MailView_ErrorNoAdress"), output.ToString());
            Assert.Single(Directory.GetDirectories(outbox));

            // Back from the mail screen, the report screen shows its viewer again after the share.
            mail.OnBackPressed();
            AppHost.Until(() => Application.Activities.LastOrDefault() == reportView);
            var container = reportView.FindViewById<FrameLayout>(Resource.Id.web_view_container);
            Assert.Equal(1, container.ChildCount);
            // The web view's URL ends with the escaped report address.
            Assert.EndsWith(Uri.EscapeDataString(report.ReportWebUrl), ((Android.Webkit.WebView)container.GetChildAt(0)).Url);
        }

        [Fact]
        public void Sync_from_the_root_menu_brings_a_new_store_and_a_cancelled_sync_keeps_the_old_data()
        {
            // A data folder of the test's own, passed to the server so AddStore can change it
            // between syncs.
            string data = AppHost.ServerData();
            var root = AppHost.LogIn(out server, serverData: data);
            db = Mvx.IoCProvider.Resolve<IDatabaseService>();
            AppHost.Until(() => root.ViewModel.bListloaded);
            var menu = root.FindViewById<ViewGroup>(Resource.Id.mainMenuList);
            Assert.Equal(new[] { "Neue Checkliste", "Synchronisieren", "Info", "Einstellungen", "Abmelden" }, Enumerable.Range(0, menu.ChildCount).Select(i => ((TextView)menu.GetChildAt(i)).Text));
            Assert.Equal(("Frau", "demo@example.invalid"), (root.FindViewById<TextView>(Resource.Id.menuUserName).Text, root.FindViewById<TextView>(Resource.Id.menuUserMail).Text));
            AppHost.Menu(root, 1);
            // Picking a menu entry closes the drawer.
            Assert.False(root.FindViewById<DrawerLayout>(Resource.Id.drawer_layout).IsDrawerOpen(GravityCompat.Start));
            var screen = AppHost.Top<SyncView>();
            var sync = screen.ViewModel;
            Assert.Equal(server.BaseUrl, screen.FindViewById<EditText>(Resource.Id.syncServerUrlEdit).Text);
            Assert.StartsWith(DateTime.Today.ToString("d"), screen.FindViewById<TextView>(Resource.Id.lastSyncTextView).Text);
            Assert.True(screen.FindViewById<View>(Resource.Id.syncOfflineCheckBox).Enabled);
            var before = sync.LastSync;
            var steps = new List<string>();
            // Collects each non-empty status line the sync reports.
            sync.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(sync.SyncStatus) && sync.SyncStatus != "") steps.Add(sync.SyncStatus); };
            bool finished = false;
            sync.SyncFinished += (s, e) => finished = true;

            AddStore(data, 3, "Filiale West");
            // The line shows seconds: the sync starts in a later second than the first login's, so the new time shows.
            AppHost.Until(() => DateTime.Now.ToString() != before.ToString());
            screen.FindViewById<View>(Resource.Id.syncButton).PerformClick();
            AppHost.Until(() => finished);
            AppHost.Until(() => screen.FindViewById<TextView>(Resource.Id.lastSyncTextView).Text == sync.LastSync.ToString());
            Assert.Contains("Filiale West", db.GetAllFi().Select(f => f.Bezeichnung));
            Assert.True(sync.LastSync > before);
            // A completed sync is recorded and its backup database removed.
            Assert.True(AppSettings.LastSyncCompleted);
            Assert.False(File.Exists(Mvx.IoCProvider.Resolve<IFileService>().GetCurrentUserBackupTortenixDatabasePath(AppSettings.CurrentUserID)));
            Assert.NotEmpty(steps);
            // Every status line is numbered out of eleven steps.
            Assert.All(steps, step => Assert.Matches(@"^\d+/11: ", step));

            AddStore(data, 4, "Filiale Ost");
            // Cancelled in the last step, while the tables go into the backup database (run 0), and as the sync service
            // begins to read the server's data (run 1); run 2 brings the store and tells of no cancelled sync. Cancelled as a
            // user does, once a run: a tap on the popup's cancel line (run 0); the back key, and yes to the question it asks
            // (run 1), where the sync waits until it is answered.
            int run = 0, cancelled = -1;
            // Cancels at most once per run, and only while a sync runs.
            void Cancel()
            {
                if (cancelled == run || !sync.IsSyncing)
                    return;
                cancelled = run;
                if (run == 0)
                {
                    // Run 0 cancels through the popup's cancel line.
                    AppHost.Tap(PopupWindow.Showing.Last().ContentView.FindViewById<View>(Resource.Id.btn_Cancel));
                    return;
                }
                var answer = new StringReader("y\n");
                Console.SetIn(answer);
                screen.OnBackPressed();
                // Waits up to ten seconds until the queued answer has been read, so the sync has
                // asked before the run goes on.
                Assert.True(SpinWait.SpinUntil(() => answer.Peek() < 0, 10000));
                Thread.Sleep(100);
            }
            // Triggers run 0's cancel once step 11 is reached.
            sync.PropertyChanged += (s, e) => { if (run == 0 && steps.Count > 0 && steps.Last().StartsWith("11/")) Cancel(); };
            // Triggers run 1's cancel on the first progress message.
            var reading = Mvx.IoCProvider.Resolve<IMvxMessenger>().Subscribe<SyncProgressChanged>(m => { if (run == 1) Cancel(); });
            for (; run < 3; run++)
            {
                finished = false;
                steps.Clear();
                // Cleared each run, so the cancelled text is checked per run.
                output.GetStringBuilder().Clear();
                screen.FindViewById<View>(Resource.Id.syncButton).PerformClick();
                AppHost.Until(() => finished);
                // Only the uncancelled run 2 brings the new store; the store from the first sync
                // stays in every run.
                Assert.Equal(run == 2, db.GetAllFi().Any(f => f.Bezeichnung == "Filiale Ost"));
                Assert.Contains("Filiale West", db.GetAllFi().Select(f => f.Bezeichnung));
                // Runs 0 and 1 print the cancelled text; run 2 does not.
                Assert.Equal(run < 2, output.ToString().Contains(sync.SyncCancledText));
            }
            // Keeps the subscription alive through all three runs.
            GC.KeepAlive(reading);
        }
    }
}
