/*
 * Drives the app through its screens as a user would, one test per job on a checklist. Each test
 * logs in against a freshly started server, creates one checklist through the store and template
 * screens, ticks it in the overview, then opens one menu item and checks both what the screen
 * shows and what lands in the local database. The server a test starts is kept in a field and
 * stopped when xUnit disposes the test instance. Console input and output are replaced where the
 * app asks a yes/no question or reports a refusal, so answers are scripted and messages can be
 * checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using Android.App;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using MvvmCross;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Droid;
using Tortenix.Droid.Views;
using Tortenix.Droid.Views.Activities;
using Xamarin.Controls;
using Xunit;

namespace Tortenix.Tests
{
    /// <summary>The jobs on a checklist ticked in the overview: additional fields, signatures, details, comment, status, delete.</summary>
    [Collection("App")]
    public class ChecklistJobsTests : IDisposable
    {
        /// <summary>
        /// Set by Open through LogIn's out parameter.
        /// </summary>
        private TortenixServer.ServerHost server;
        private IDatabaseService db;
        /// <summary>
        /// The single checklist row Open creates; the tests read and compare its saved state by its
        /// ID.
        /// </summary>
        private Pk pk;

        /// <summary>
        /// xUnit disposes each test's instance after the test; the main loop is turned until the
        /// server has stopped.
        /// </summary>
        public void Dispose() => AppHost.Run(server.StopAsync());

        /// <summary>
        /// The same container id holds the rows of the overview, store, template and signature
        /// screens.
        /// </summary>
        private static ViewGroup Rows(Activity view) => view.FindViewById<ViewGroup>(Resource.Id.listContainer);

        /// <summary>
        /// Clicks the first child of the first row, which ticks that checklist so that the
        /// overview's menu items act on it; tests tick again before each further menu item.
        /// </summary>
        private static void Tick(RootView root) => ((ViewGroup)Rows(root).GetChildAt(0)).GetChildAt(0).PerformClick();

        private static void Back(Activity view)
        {
            // A key press is sent as both halves, down then up.
            view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Back));
            view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Back));
        }

        /// <summary>Taps the field of the view and picks the entry of the picker it opens.</summary>
        private static void Choose(FragmentActivity view, int field, int index)
        {
            view.FindViewById<TextView>(field).PerformClick();
            AppHost.Pick(view, index);
        }

        private static string Text(Activity view, int id) => view.FindViewById<TextView>(id).Text;

        /// <summary>
        /// The comment screen's editor is the second child of its view group without an id.
        /// </summary>
        private static EditText Comment(CommentView view) => (EditText)view.FindViewById<ViewGroup>(View.NoId).GetChildAt(1);

        /// <summary>Logs in, creates a checklist of the first template for the first store, ticks it in the overview.</summary>
        private RootView Open(string serverData = null)
        {
            // A null serverData lets the server use its own data folder; a test passes a changed
            // copy from ServerData.
            var root = AppHost.LogIn(out server, serverData: serverData);
            db = Mvx.IoCProvider.Resolve<IDatabaseService>();
            AppHost.Until(() => root.ViewModel.bListloaded);
            // Item 0 of the main menu is "Neue Checkliste".
            AppHost.Menu(root, 0);
            var stores = AppHost.Top<StoreListView>();
            // Rows are filled asynchronously, so clicking before they exist would find no child.
            AppHost.Until(() => Rows(stores).ChildCount > 0);
            Rows(stores).GetChildAt(0).PerformClick();
            var templates = AppHost.Top<ChecklistTemplateListView>();
            AppHost.Until(() => Rows(templates).ChildCount > 0);
            ((ViewGroup)Rows(templates).GetChildAt(0)).GetChildAt(0).PerformClick();
            // The first template row's first child is ticked, then saving moves on to the create
            // screen.
            templates.SelectMenuItem(Resource.Id.action_save);
            var create = AppHost.Top<CreateChecklistView>();
            // Saving before the inspector list is loaded would run before the screen has its data.
            AppHost.Until(() => create.ViewModel.InspectorDescriptions != null);
            create.SelectMenuItem(Resource.Id.action_save);
            // Creating opens a new overview instance on top, so the wait is for a RootView other
            // than the one from login.
            AppHost.Until(() => Application.Activities.LastOrDefault() is RootView overview && overview != root);
            root = AppHost.Top<RootView>();
            // Single fails if the database holds any checklist besides the new one.
            AppHost.Until(() => Rows(root).ChildCount == 1);
            pk = db.GetAllPk().Single();
            Tick(root);
            return root;
        }

        [Fact]
        public void Additional_fields_are_saved_on_back_and_mark_the_checklist_edited()
        {
            var root = Open();
            root.SelectMenuItem(Resource.Id.changeAdditional);
            var view = AppHost.Top<AdditionalFieldListView>();
            var fields = view.FindViewById<ViewGroup>(Resource.Id.additionalFieldsContainer);
            AppHost.Until(() => fields.ChildCount > 0);
            ((EditText)((ViewGroup)fields.GetChildAt(0)).GetChildAt(1)).Text = "Frau Koch";
            Back(view);
            Assert.Same(root, AppHost.Top<RootView>());
            Assert.Contains(db.GetPkZusatzfelder(), z => z.IDPK == pk.ID && z.Inhalt == "Frau Koch");
            // Status 10 is what the status picker stores for "In Bearbeitung", so editing a field
            // alone marks the checklist as edited.
            Assert.Equal(10, db.GetPkById(pk.ID).Status);
        }

        [Fact]
        public void An_additional_field_without_a_label_in_the_content_language_is_listed_and_saved()
        {
            string data = AppHost.ServerData();
            string labels = Path.Combine(data, "Zusatzfelder_Bez.xml");
            // In the server's copy the Ansprechpartner label is moved from IDSk 1 to IDSk 2, so
            // after the first sync the field has no label under IDSk 1.
            File.WriteAllText(labels, File.ReadAllText(labels).Replace("<IDSk>1</IDSk><Bezeichnung>Ansprechpartner", "<IDSk>2</IDSk><Bezeichnung>Ansprechpartner"));
            var root = Open(data);
            root.SelectMenuItem(Resource.Id.changeAdditional);
            var view = AppHost.Top<AdditionalFieldListView>();
            var fields = view.FindViewById<ViewGroup>(Resource.Id.additionalFieldsContainer);
            AppHost.Until(() => fields.ChildCount > 0);
            ((EditText)((ViewGroup)fields.GetChildAt(0)).GetChildAt(1)).Text = "Frau Koch";
            Back(view);
            Assert.Contains(db.GetPkZusatzfelder(), z => z.IDPK == pk.ID && z.Inhalt == "Frau Koch");
        }

        [Fact]
        public void A_signature_drawn_on_the_pad_is_stored_with_the_name_and_shown_in_the_list()
        {
            var root = Open();
            root.SelectMenuItem(Resource.Id.sign);
            var list = AppHost.Top<SignatureListView>();
            AppHost.Until(() => list.ViewModel.ItemsSource?.Count == 1);
            var row = (ViewGroup)Rows(list).GetChildAt(0);
            var image = (ImageView)row.GetChildAt(2);
            // Before signing, the image shows a drawable that is not a bitmap.
            Assert.False(Assert.IsAssignableFrom<Drawable>(image.Drawable) is BitmapDrawable);
            ((EditText)row.GetChildAt(1)).Text = "Anna Koch";
            AppHost.Tap(image);
            var pad = AppHost.Top<SignatureView>();
            // One stroke from (2,2) to (40,12) is enough for the pad to hold a signature.
            pad.FindViewById<SignaturePadView>(Resource.Id.signature_pad).AddStroke(new PointF(2, 2), new PointF(40, 12));
            Back(pad);
            Assert.Same(list, AppHost.Top<SignatureListView>());
            // The list refreshes asynchronously after back, so the wait is for the row's image to
            // become a bitmap.
            AppHost.Until(() => ((ImageView)((ViewGroup)Rows(list).GetChildAt(0)).GetChildAt(2)).Drawable is BitmapDrawable);
            var field = db.GetPkZusatzfelder().Single(z => z.IDPK == pk.ID && z.Anhang != null);
            // 0x89 followed by 'P' begins the PNG signature, so the attachment is stored as a PNG
            // image.
            Assert.Equal(new byte[] { 0x89, (byte)'P' }, field.Anhang.Take(2));
            Assert.Equal("Anna Koch", field.Inhalt);
            Assert.Equal(10, db.GetPkById(pk.ID).Status);
        }

        [Fact]
        public void Details_are_changed_through_the_pickers_and_read_only_without_right_165()
        {
            var root = Open();
            root.SelectMenuItem(Resource.Id.descriptionChecklist);
            var view = AppHost.Top<DetailsView>();
            AppHost.Until(() => view.ViewModel.StoreDescriptions != null);
            Choose(view, Resource.Id.StatusTextView, view.ViewModel.StateDescriptions.IndexOf("In Bearbeitung"));
            Choose(view, Resource.Id.InspectorTextView, view.ViewModel.InspectorDescriptions.IndexOf("Max Beispiel"));
            // Flips the store index between 0 and 1, so the chosen store always differs from the
            // current one.
            int other = 1 - view.ViewModel.SelectedStoreIndex;
            Choose(view, Resource.Id.StoreTextView, other);
            // The date and time are typed in the current culture's short formats, the form the
            // dialogs read back.
            AppHost.EnterInDialog(view, Resource.Id.DateTime, new DateTime(2026, 3, 2).ToString("d"));
            AppHost.EnterInDialog(view, Resource.Id.TextTime, new DateTime(1, 1, 1, 14, 30, 0).ToString("t"));

            var saved = db.GetPkById(pk.ID);
            Assert.Equal((10, 2, view.ViewModel.Model.FiList[other].ID), (saved.Status, saved.IDRv, saved.IDFi));
            Assert.Equal(new DateTime(2026, 3, 2), saved.Pruefdatum.Date);
            Assert.Equal("14:30", saved.Pruefuhrzeit.ToString("HH:mm"));
            Assert.Equal(("In Bearbeitung", "Max Beispiel", new DateTime(2026, 3, 2).ToString("d"), "14:30"),
                (Text(view, Resource.Id.StatusTextView), Text(view, Resource.Id.InspectorTextView), Text(view, Resource.Id.DateTime), Text(view, Resource.Id.TextTime)));

            Back(view);
            Assert.Same(root, AppHost.Top<RootView>());
            // Deleting the rights row for right 165 from the local database makes the details
            // screen, opened anew after ticking again, disable its three pickers.
            db.DeleteEntry(db.GetProgrammrechtPosByRight(1, 165));
            Tick(root);
            root.SelectMenuItem(Resource.Id.descriptionChecklist);
            view = AppHost.Top<DetailsView>();
            Assert.All(new[] { Resource.Id.StoreTextView, Resource.Id.InspectorTextView, Resource.Id.StatusTextView }, id => Assert.False(view.FindViewById<TextView>(id).Enabled));
        }

        [Fact]
        public void The_comment_is_saved_on_back_and_an_html_comment_is_read_only()
        {
            var root = Open();
            root.SelectMenuItem(Resource.Id.commentLayout);
            var view = AppHost.Top<CommentView>();
            AppHost.Until(() => view.ViewModel.Model != null);
            // Example: "Kühlung prüfen \nOK " is saved as "Kühlung prüfen\nOK", each line's
            // trailing spaces removed.
            Comment(view).Text = "Kühlung prüfen \nOK ";
            Back(view);
            Assert.Same(root, AppHost.Top<RootView>());
            Assert.Equal(("Kühlung prüfen\nOK", 10), (db.GetPkById(pk.ID).HtmlKommentar, db.GetPkById(pk.ID).Status));

            var html = db.GetPkById(pk.ID);
            (html.HtmlKommentar, html.isHtml_HtmlKommentar) = ("<p>Kühlung</p>", true);
            db.UpdateEntry(html);
            Tick(root);
            root.SelectMenuItem(Resource.Id.commentLayout);
            view = AppHost.Top<CommentView>();
            AppHost.Until(() => view.ViewModel.Model != null);
            // An HTML comment shows the view model's error text in a disabled editor instead of
            // the comment itself.
            Assert.Equal((false, view.ViewModel.CommentViewErrorText), (Comment(view).Enabled, Comment(view).Text));
            Back(view);
            Assert.Same(root, AppHost.Top<RootView>());
            // Back must leave the HTML comment unchanged.
            Assert.Equal("<p>Kühlung</p>", db.GetPkById(pk.ID).HtmlKommentar);
        }

        [Fact]
        public void The_status_picker_of_the_overview_sets_the_status_but_refuses_complete_while_questions_are_open()
        {
            var root = Open();
            var (output, stdout) = (new StringWriter(), Console.Out);
            Console.SetOut(output);
            // Empty input gives end of input to any prompt, while captured output holds the
            // message that names the refused status.
            Console.SetIn(new StringReader(""));
            var row = root.ViewModel.Model.ChecklistsViewModel.ItemsSource[0];
            root.SelectMenuItem(Resource.Id.changeStatus);
            AppHost.Pick(root, row.StateDescriptions.IndexOf("Komplett erfasst"));
            Console.SetOut(stdout);
            Assert.Contains("Komplett erfasst", output.ToString());
            // With questions still open, picking "Komplett erfasst" leaves the new checklist at
            // status 0.
            Assert.Equal(0, db.GetPkById(pk.ID).Status);

            Tick(root);
            root.SelectMenuItem(Resource.Id.changeStatus);
            AppHost.Pick(root, row.StateDescriptions.IndexOf("In Bearbeitung"));
            Assert.Equal(10, db.GetPkById(pk.ID).Status);
        }

        [Fact]
        public void Deleting_asks_first_cancelling_keeps_the_checklist_confirming_removes_all_its_rows()
        {
            var root = Open();
            // Answering "n" to the confirmation must keep the checklist and its additional-field
            // rows.
            Console.SetIn(new StringReader("n\n"));
            root.SelectMenuItem(Resource.Id.deleteChecklist);
            Assert.NotNull(db.GetPkById(pk.ID));
            Assert.NotEmpty(db.GetPkZusatzfelder());

            // A history checklist of the same template goes with it.
            db.InsertPk(new Pk { IDFi = pk.IDFi, CKBezeichnung = pk.CKBezeichnung, Status = -20 });
            Console.SetIn(new StringReader("y\n"));
            root.SelectMenuItem(Resource.Id.deleteChecklist);
            // After "y", every checklist goes, the history one included, along with the Pl rows
            // and additional fields of the ticked one.
            AppHost.Until(() => Rows(root).ChildCount == 0);
            Assert.Empty(db.GetAllPk());
            Assert.Empty(db.GetPlListByIdPk(pk.ID));
            Assert.Empty(db.GetPkZusatzfelder());
        }
    }
}
