/*
 * End-to-end tests that log the app in against a local server host, create checklists through the
 * store, template and create screens, and then answer and edit them on the audit screens. They act
 * as a user would, by clicking views, typing into boxes and picking menu items, and at times by
 * setting view-model properties and running their Update commands. Results are read back straight
 * from the database service. LogIn sets the server and db fields; NewChecklists records the
 * inspector; Save waits for a fresh overview; Open, Page and Next walk from that overview into one
 * checklist's questions. Answers to the app's prompts are queued as console input before the step
 * that asks them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.ViewModels;
using Tortenix.Droid;
using Tortenix.Droid.Controls;
using Tortenix.Droid.Views;
using Xunit;
using static Tortenix.Droid.Resource;
using static Tortenix.Tests.AppHost;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace Tortenix.Tests
{
    /// <summary>
    /// In the xUnit "App" collection, so these tests never run in parallel with other tests of that
    /// collection that drive the same app host.
    /// </summary>
    [Collection("App")]
    public class AuditJobsTests : IDisposable
    {
        /// <summary>
        /// Set through LogIn's out parameter; Dispose stops it after each test.
        /// </summary>
        private TortenixServer.ServerHost server;
        private IDatabaseService db;
        /// <summary>
        /// ID of the last inspector on the create screen, recorded by NewChecklists so a test can
        /// check the inspector of the rows it created.
        /// </summary>
        private int inspector;

        /// <summary>
        /// Blocks until the server host has stopped, so the next test can start its own.
        /// </summary>
        public void Dispose() => Run(server.StopAsync());

        /// <summary>
        /// The list container holds one child view per row; the tests use it for stores, templates,
        /// checklists, questions, text modules, photos and articles.
        /// </summary>
        private static ViewGroup Rows(Activity view) => view.FindViewById<ViewGroup>(Id.listContainer);

        private static void Click(Activity view, int id) => view.FindViewById<View>(id).PerformClick();

        /// <summary>Taps the check box that leads the row.</summary>
        private static void Tick(Activity view, int row) => Tap(((ViewGroup)Rows(view).GetChildAt(row)).GetChildAt(0));

        /// <summary>
        /// Reads whether an options-menu item is visible; the overview shows and hides items as
        /// rows are ticked.
        /// </summary>
        private static bool Shown(Activity view, int id) => view.OptionsMenu.FindItem(id).IsVisible;

        /// <summary>The views of the article screen's fields: per field a label and a text box, the number's check button.</summary>
        private static IEnumerable<View> Fields(ArticleView view)
        {
            // The container holds a mix of views: a ViewGroup (label and text box) per field, plus
            // the number's check button.
            var fields = view.FindViewById<ViewGroup>(Id.articleFieldContainer);
            // Yields every child in place order; Field keeps only the ViewGroups and takes child
            // 1, the text box, while the check button is found with OfType<Button>.
            return Enumerable.Range(0, fields.ChildCount).Select(fields.GetChildAt);
        }

        /// <summary>The text box of the article's field at that place.</summary>
        private static EditText Field(ArticleView view, int field) => (EditText)Fields(view).OfType<ViewGroup>().ElementAt(field).GetChildAt(1);

        /// <summary>Presses Done on the keyboard of the field, which saves the question.</summary>
        private static void Done(Activity view, int field)
        {
            // Looked up as CustomEditText, so the id must belong to one.
            var text = view.FindViewById<CustomEditText>(field);
            // Calls the editor-action handler directly with ImeAction.Done and no key event, which
            // is how the tests save a question without a soft keyboard.
            text.OnEditorAction(text, ImeAction.Done, null);
        }

        /// <summary>
        /// Sets the query without submitting it, so only the live filter on text change acts.
        /// </summary>
        private static void Search(Activity view, int id, string text) => ((SearchView)view.OptionsMenu.FindItem(id).ActionView).SetQuery(text, false);

        /// <summary>Opens the overview's sort dialog, turns its picker from the entry it shows to the one of the sort type and
        /// confirms; returns the sort type shown first and the first row's template.</summary>
        private static (SortItem.SortTypes, string) Sort(RootView root, SortItem.SortTypes by)
        {
            // Reads sort state from the overview's checklist view model, both before and after the
            // dialog.
            var list = root.ViewModel.Model.ChecklistsViewModel;
            root.SelectMenuItem(Id.sortList);
            var dialog = Dialog(root);
            // The number picker is the first child of the dialog's frame layout.
            var picker = (Android.Widget.NumberPicker)dialog.FindViewById<ViewGroup>(Id.downloadDialogFrameLayout).GetChildAt(0);
            // The picker's value is used as an index into SortItems, so the sort type returned is
            // the entry the dialog opened on.
            var shown = list.Model.SortItems[picker.Value].SortType;
            // Finds the wanted entry by its description in the picker's displayed values and turns
            // the picker there.
            picker.Value = picker.DisplayedValues.ToList().IndexOf(list.Model.SortItems.Single(s => s.SortType == by).Description);
            dialog.FindViewById<View>(Id.confirmBtn).PerformClick();
            // Read after confirm, so it is the first row's template under the new sort.
            return (shown, list.ItemsSource[0].Model.Template);
        }

        /// <summary>
        /// Reloads the row by ID, so asserts see what was stored and not the view model's state.
        /// </summary>
        private Pl Saved(BaseQuestionViewModel question) => db.GetPlById(question.Model.Pl.ID);

        private RootView LogIn()
        {
            // Starts with empty console input, so no answer queued by an earlier test is read
            // here.
            Console.SetIn(new StringReader(""));
            var root = AppHost.LogIn(out server);
            // Resolved after login; the tests use it to read and change rows directly.
            db = Mvx.IoCProvider.Resolve<IDatabaseService>();
            // Waits until the overview has loaded its list before any row is touched.
            Until(() => root.ViewModel.bListloaded);
            return root;
        }

        /// <summary>
        /// Shorthand that logs in and uses the "Süd" store.
        /// </summary>
        private RootView Create(params int[] templateRows) => Create(LogIn(), "Süd", templateRows);

        /// <summary>Creates checklists of the templates at the given rows for the store (last inspector), returns the new overview.</summary>
        private RootView Create(RootView root, string store, params int[] templateRows) => Save(root, NewChecklists(root, store, templateRows));

        /// <summary>The create screen for the templates at the given rows and the store, its inspector picker turned to the last.</summary>
        private CreateChecklistView NewChecklists(RootView root, string store, params int[] templateRows)
        {
            // Menu entry 0 of the drawer opens the store list.
            AppHost.Menu(root, 0);
            var stores = Top<StoreListView>();
            // The server data used here holds two stores; the search below narrows them to the one
            // named.
            Until(() => Rows(stores).ChildCount == 2);
            Search(stores, Id.search, store);
            Until(() => Rows(stores).ChildCount == 1);
            Rows(stores).GetChildAt(0).PerformClick();
            var templates = Top<ChecklistTemplateListView>();
            // Two templates are listed; templateRows picks among rows 0 and 1.
            Until(() => Rows(templates).ChildCount == 2);
            foreach (int row in templateRows)
                Tick(templates, row);
            templates.SelectMenuItem(Id.action_save);
            var create = Top<CreateChecklistView>();
            var picker = create.FindViewById<StringPicker>(Id.inspectorPicker);
            // The picker is filled once the inspectors have loaded; turning it earlier would have
            // nothing to index.
            Until(() => picker.DisplayedValues != null);
            picker.Value = picker.DisplayedValues.Length - 1;
            // Taken from the view model's list, matching the picker's last entry.
            inspector = create.ViewModel.Model.Inspectors.Last().ID;
            return create;
        }

        private static RootView Save(RootView root, CreateChecklistView create)
        {
            // Saving creates the checklists and opens a new overview activity.
            create.SelectMenuItem(Id.action_save);
            // Waits for a RootView that is not the old one, since the old overview is left behind
            // and must not be used again.
            Until(() => Application.Activities.LastOrDefault() is RootView overview && overview != root);
            return Top<RootView>();
        }

        private static QuestionListView Open(RootView root, string template = "Hygienekontrolle")
        {
            // FindLastIndex gives the last row of that template under the current sort; the row
            // view at that index is clicked, so rows follow ItemsSource order.
            Until(() => Rows(root).ChildCount > 0);
            Rows(root).GetChildAt(root.ViewModel.Model.ChecklistsViewModel.ItemsSource.FindLastIndex(c => c.Model.Template == template)).PerformClick();
            var questions = Top<QuestionListView>();
            // Waits until the question rows are laid out.
            Until(() => Rows(questions).ChildCount > 0);
            return questions;
        }

        private static QuestionDetailContainerView Page(QuestionListView questions, int row)
        {
            // Clicking a question row opens the pager on that question.
            Rows(questions).GetChildAt(row).PerformClick();
            return Top<QuestionDetailContainerView>();
        }

        private static T Next<T>(QuestionDetailContainerView pager) where T : BaseQuestionViewModel
        {
            // Moves the pager forward; if the app holds the question, SelectedQuestion stays the
            // same.
            Click(pager, Id.nextButton);
            // Cast with as, so a question of another type yields null.
            return pager.ViewModel.SelectedQuestion as T;
        }

        [Fact]
        public void Created_checklists_have_their_rows_and_the_overview_searches_sorts_and_selects_them()
        {
            var root = LogIn();
            // Templates 0 and 1 for the "Süd" store, the last inspector picked.
            var create = NewChecklists(root, "Süd", 0, 1);
            // With this box ticked, the new checklists get some questions marked done at 100.
            Tap(create, Id.hundredPercentCheckBox);
            // A second tap on save while the first run creates makes no second set.
            create.SelectMenuItem(Id.action_save);
            // Save waits for the overview the first run opens.
            root = Save(root, create);
            var pks = db.GetAllPk().OrderBy(p => p.CKBezeichnung).ToList();
            Assert.Equal(new[] { "Hygienekontrolle", "Kühlkette Wiederholung" }, pks.Select(p => p.CKBezeichnung));
            // Store 2 is "Süd"; a negative server ID and status 0 mark checklists not yet sent.
            Assert.All(pks, p => Assert.True(p.IDFi == 2 && p.IDRv == inspector && p.IdServer < 0 && p.Status == 0));
            // One string per checklist, true where a question is done at 100: in the five-question
            // template positions 0, 2 and 4 are, in the two-question one neither is.
            Assert.Equal(new[] { "True False True False True", "False False" }, pks.Select(p => string.Join(" ", db.GetPlListByIdPk(p.ID).Select(pl => pl.Durchgefuehrt && pl.Bewertung == 100))));
            // Three extra-field rows are created for the two checklists together.
            Assert.Equal(3, db.GetPkZusatzfelder().Count);

            // Lower-case "kühlkette" still matches, so the search ignores case.
            Search(root, Id.actionSearch, "kühlkette");
            Until(() => Rows(root).ChildCount == 1);
            Search(root, Id.actionSearch, "");
            // The dialog opens on checklist number; sorted by template, "Hygienekontrolle" comes
            // first.
            Assert.Equal((SortItem.SortTypes.CHECKLIST_NUMBER, "Hygienekontrolle"), Sort(root, SortItem.SortTypes.TEMPLATE));
            // The dialog now opens on the template sort chosen last; sorted by number, the other
            // checklist comes first.
            Assert.Equal((SortItem.SortTypes.TEMPLATE, "Kühlkette Wiederholung"), Sort(root, SortItem.SortTypes.CHECKLIST_NUMBER));
            // After clearing the search both rows are back and the sort item shows.
            Until(() => Rows(root).ChildCount == 2 && Shown(root, Id.sortList));
            Assert.False(Shown(root, Id.deleteChecklist));
            Tick(root, 0);
            // With one row ticked the status change is offered.
            Assert.True(Shown(root, Id.changeStatus));
            Tick(root, 1);
            // With two rows ticked, only delete remains of these three items.
            Assert.Equal((false, true, false), (Shown(root, Id.changeStatus), Shown(root, Id.deleteChecklist), Shown(root, Id.sortList)));
        }

        [Fact]
        public void Each_question_type_saves_its_answer_and_a_checklist_is_captured_only_when_all_are_answered()
        {
            // Both templates are created; Open goes into the "Hygienekontrolle" checklist.
            var questions = Open(Create(0, 1));
            // "kühl" matches one of its five questions.
            Search(questions, Id.search, "kühl");
            Until(() => Rows(questions).ChildCount == 1);
            Search(questions, Id.search, "");
            Until(() => Rows(questions).ChildCount == 5);
            int idPk = questions.ViewModel.Parameter.IdPk;
            // Tapping "Erfasst" while questions are unanswered leaves the checklist at status 0.
            Assert.Equal("Erfasst", questions.FindViewById<Button>(Id.erfasstButton).Text);
            Tap(questions, Id.erfasstButton);
            Assert.Equal(0, db.GetPkById(idPk).Status);

            var pager = Page(questions, 0);
            var evaluation = (EvaluationQuestionViewModel)pager.ViewModel.SelectedQuestion;
            var score = pager.FindViewById<EditText>(Id.evaluationEditText);
            // Sent key by key, the third key is dropped and the box holds "15".
            foreach (char key in "150")
                score.Append(key.ToString());
            Assert.Equal("15", score.Text);
            // Replaces the text with "2", which is stored as a rating of 50 (see the ratings
            // asserted below).
            Type(pager, Id.evaluationEditText, "2");
            Done(pager, Id.evaluationEditText);
            // With rating 2 and no finding, the pager does not move on.
            Assert.Same(evaluation, Next<BaseQuestionViewModel>(pager));
            // Once a finding is set and saved, Next moves to the count question.
            evaluation.Diaognosis = "Boden verschmutzt";
            evaluation.Update.Execute(null);
            var count = Next<CountQuestionViewModel>(pager);
            (count.NumTests, count.NumSubjectiveErrors, count.NumForeignErrors) = ("10", "2", "1");
            count.Update.Execute(null);
            Next<DecisionQuestionViewModel>(pager);
            // Picking the first option of the decision question stores a rating of 100.
            pager.FindViewById<ViewGroup>(Id.decisionGroup).GetChildAt(0).PerformClick();
            var comment = Next<CommentQuestionViewModel>(pager);
            comment.Action = "Kühlung warten";
            comment.Update.Execute(null);
            var last = Next<EvaluationQuestionViewModel>(pager);
            // Input "1" is stored as a rating of 100.
            last.EvaluationInput = "1";
            last.Update.Execute(null);
            // The fifth question is the last; going back lands on the comment question.
            Assert.False(pager.ViewModel.HasNext);
            Click(pager, Id.previousButton);
            Assert.Same(comment, pager.ViewModel.SelectedQuestion);
            pager.OnBackPressed();

            var pls = db.GetPlListByIdPk(idPk);
            Assert.All(pls, pl => Assert.True(pl.Durchgefuehrt));
            // Ratings per question: input 2 gives 50, the count and comment questions 0, the
            // decision 100, input 1 gives 100.
            Assert.Equal(new[] { 50f, 0, 100, 0, 100 }, pls.Select(pl => pl.Bewertung));
            Assert.Equal(("Boden verschmutzt", 10m, 2m, 1m, "Kühlung warten"), (pls[0].Beanstandungen, pls[1].Pruefungen, pls[1].Marktfehler, pls[1].Sonstige, pls[3].Massnahme));
            var pk = db.GetPkById(idPk);
            // With all five answered the checklist reaches status 10, stamped with the user's name
            // and today's date.
            Assert.Equal((10, "demo", DateTime.Now.Date), (pk.Status, pk.AeNam, pk.AeDat.Date));
            // Now the button moves the checklist on to status 20.
            Click(Top<QuestionListView>(), Id.erfasstButton);
            Until(() => db.GetPkById(idPk).Status == 20);

            // The other checklist's first question is a repeat question; its three counts are
            // stored as integers.
            var repeat = (RepeatQuestionViewModel)Page(Open(Top<RootView>(), "Kühlkette Wiederholung"), 0).ViewModel.SelectedQuestion;
            (repeat.NumControls, repeat.NumOk, repeat.NumRejected) = ("24", "20", "4");
            repeat.Update.Execute(null);
            var done = Saved(repeat);
            Assert.Equal((24, 20, 4, true), (done.Sollkontrollen, done.InOrdnung, done.Beanstandet, done.Durchgefuehrt));
        }

        [Fact]
        public void The_common_fields_and_the_follow_up_of_a_question_are_saved()
        {
            // A single "Hygienekontrolle" checklist, first question.
            var pager = Page(Open(Create(0)), 0);
            var q = pager.ViewModel.SelectedQuestion;
            Type(pager, Id.riskFactorEditText, "3");
            // Ticks all seven boxes, including the risk factor knockout box.
            foreach (int box in new[] { Id.notTestableCheckBox, Id.actionsCompatibleCheckBox, Id.actionsImplementedCheckBox, Id.importantCheckBox, Id.flag1CheckBox, Id.flag2CheckBox, Id.useRiskFactorKOCheckBox })
                Tap(pager, box);
            // Typed with the current culture's decimal separator, as the app parses it.
            Type(pager, Id.inspectionEffortEditText, 1.5f.ToString());
            foreach (var (field, text) in new[] { (Id.diagnosisEditText, "Etikett fehlt"), (Id.diagnosis2EditText, "Label missing"), (Id.actionEditText, "Nachdrucken"),
                (Id.action2EditText, "Reprint"), (Id.riskEditText, "Reklamation"), (Id.responsibleEditText, "Marktleitung"), (Id.priorityEditText, "2") })
                Type(pager, field, text);
            // Done on the last box saves every field of the question at once.
            Done(pager, Id.priorityEditText);
            var pl = Saved(q);
            Assert.Equal((true, 1.5f, true, true, true, true, true), (pl.Entfaellt, pl.Pruefdauer, pl.MassnahmeVereinbart, pl.LetzteMassnahmeUmgesetzt, pl.Wichtig, pl.KZ1, pl.KZ2));
            // With the knockout box ticked, the stored risk factor is 5 while the typed 3 is kept
            // in RisikofaktorTemp; the box then shows 5.
            Assert.Equal((true, 5, 3), (pl.KoKriterium, pl.Risikofaktor, pl.RisikofaktorTemp));
            Assert.Equal("5", pager.FindViewById<EditText>(Id.riskFactorEditText).Text);
            Assert.Equal(("Etikett fehlt", "Label missing", "Nachdrucken", "Reprint", "Reklamation", "Marktleitung", 2),
                (pl.Beanstandungen, pl.BeanstandungenSprache2, pl.Massnahme, pl.MassnahmeSprache2, pl.Argumentation, pl.Verantwortlich, pl.Prioritaet));

            var day = new DateTime(2027, 1, 15);
            // Dates are entered through the date dialogs in the short date format; the reminder is
            // a week before the appointment.
            EnterInDialog(pager, Id.appointmentTextView, day.ToString("d"));
            EnterInDialog(pager, Id.reminderTextView, day.AddDays(-7).ToString("d"));
            Assert.Equal((day, day.AddDays(-7)), (Saved(q).Termin.Date, Saved(q).Erinnerungstermin.Date));
            Assert.Equal(day.ToString("d"), pager.FindViewById<TextView>(Id.appointmentTextView).Text);
            Tap(pager, Id.deleteAppointmentButton);
            Tap(pager, Id.deleteReminderButton);
            // Deleting resets both stored dates to year 1899 and empties their texts.
            Assert.Equal((1899, 1899, "", ""), (Saved(q).Termin.Year, Saved(q).Erinnerungstermin.Year, pager.FindViewById<TextView>(Id.appointmentTextView).Text, pager.FindViewById<TextView>(Id.reminderTextView).Text));
            Tap(pager, Id.lastAuditTrackerButton);
            // The last-tracker button sets tracker 2 and moves the appointment to two weeks from
            // today.
            Assert.Equal((2, DateTime.Today.AddDays(14)), (Saved(q).IDAuditTrackBearbeiter, Saved(q).Termin.Date));
            Assert.NotEmpty(pager.FindViewById<TextView>(Id.auditTrackAgentTextView).Text);
            Tap(pager, Id.deleteAuditTrackerButton);
            // Deleting the tracker resets the ID to 0 and clears its name.
            Assert.Equal((0, ""), (Saved(q).IDAuditTrackBearbeiter, pager.FindViewById<TextView>(Id.auditTrackAgentTextView).Text));

            Tap(pager, Id.auditTrackButton);
            var trackers = Top<AuditTrackListView>().ViewModel;
            Until(() => trackers.ItemsSource != null);
            // The search leaves one tracker; picking it stores ID 1 and returns to the same pager.
            Search(Top<AuditTrackListView>(), Id.search, "demo");
            Until(() => trackers.ItemsSource.Count == 1);
            Rows(Top<AuditTrackListView>()).GetChildAt(0).PerformClick();
            Assert.Same(pager, Top<QuestionDetailContainerView>());
            Assert.Equal(1, Saved(q).IDAuditTrackBearbeiter);

            // The foreign-error box is hidden on this evaluation question and shown on the
            // decision question below.
            Assert.Equal(ViewStates.Gone, pager.FindViewById<View>(Id.foreignErrorCheckBox).Visibility);
            var count = Next<CountQuestionViewModel>(pager);
            Tap(pager, Id.notTestableCheckBox);
            // Saved at once by the tap, with no Done needed.
            Assert.True(Saved(count).Entfaellt);
            var decision = Next<DecisionQuestionViewModel>(pager);
            Tap(pager, Id.foreignErrorCheckBox);
            Assert.True(Saved(decision).FremdFehler);

            // Opened again, the count question is still not testable.
            pager.OnBackPressed();
            Top<QuestionListView>().OnBackPressed();
            // Row 1 is the count question; its box shows the stored state after reopening.
            var reopened = Page(Open(Top<RootView>()), 1);
            Assert.True(reopened.FindViewById<CheckBox>(Id.notTestableCheckBox).Checked);
            Assert.True(Saved(count).Entfaellt);
        }

        [Fact]
        public void Picked_text_modules_are_appended_to_finding_and_action_in_multi_and_single_pick_mode()
        {
            var pager = Page(Open(Create(0, 1)), 0);
            var q = pager.ViewModel.SelectedQuestion;
            Click(pager, Id.textModuleButton);
            var modules = Top<TextModuleListView>().ViewModel;
            // The first checklist's question offers two text modules.
            Until(() => modules.TextModules?.Count == 2);
            // In multi-pick mode the row click and ticks select modules; leaving with back appends
            // them.
            Rows(Top<TextModuleListView>()).GetChildAt(0).PerformClick();
            Tick(Top<TextModuleListView>(), 0);
            Tick(Top<TextModuleListView>(), 1);
            Top<TextModuleListView>().OnBackPressed();
            Assert.Same(pager, Top<QuestionDetailContainerView>());
            var pl = Saved(q);
            // Picked texts are joined by line breaks in both finding and action; the question is
            // stored as done with rating 0.
            Assert.Equal(("Regale stark verstaubt.\nBoden im Eingangsbereich verschmutzt.", "Sofort reinigen.\nReinigungsplan einhalten.", 0f, true),
                (pl.Beanstandungen, pl.Massnahme, pl.Bewertung, pl.Durchgefuehrt));
            // The link table ends with one row, tying this question to module 2.
            Assert.Equal(new[] { (pl.ID, 2) }, db.ExecuteTortenixDbQuery<PL_TB>("PL_TB", "select * from PL_TB").Result.Select(t => (t.IDPL, t.IDTB)));

            pager.OnBackPressed();
            Top<QuestionListView>().OnBackPressed();
            pager = Page(Open(Top<RootView>(), "Kühlkette Wiederholung"), 0);
            Click(pager, Id.textModuleButton);
            modules = Top<TextModuleListView>().ViewModel;
            // The other template's question offers one module.
            Until(() => modules.TextModules?.Count == 1);
            // In single-pick mode the row's check box is gone and a click picks the module and
            // returns at once.
            Assert.Equal(ViewStates.Gone, ((ViewGroup)Rows(Top<TextModuleListView>()).GetChildAt(0)).GetChildAt(0).Visibility);
            Rows(Top<TextModuleListView>()).GetChildAt(0).PerformClick();
            Assert.Same(pager, Top<QuestionDetailContainerView>());
            Assert.Equal("Protokoll lückenhaft.", Saved(pager.ViewModel.SelectedQuestion).Beanstandungen);
        }

        [Fact]
        public void Photos_taken_or_chosen_are_stored_shown_and_deleted_after_confirmation()
        {
            // A fresh temporary folder, so the picture path is unique per run.
            string image = Path.Combine(Directory.CreateTempSubdirectory("photo").FullName, "p.jpg");
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0, 11, 8, 0, 64, 0, 48, 1, 1, 0x11, 0, 0xFF, 0xD9 }; // 48 x 64 pixels
            File.WriteAllBytes(image, jpeg);
            var pager = Page(Open(Create(0)), 0);
            var q = pager.ViewModel.SelectedQuestion;
            Click(pager, Id.cameraButton);
            var camera = Top<CameraView>();
            // Queued answers in order: the photo path for taking, the path for choosing, then "n",
            // "y", "y" for the three delete confirmations below.
            Console.SetIn(new StringReader(image + "\n" + image + "\nn\ny\ny\n"));
            Click(camera, Id.takePictureButton);
            Click(camera, Id.chosePictureButton);
            Until(() => Rows(camera).ChildCount == 2);
            var pictures = db.ExecuteTortenixDbQuery<PLAnhang>("PLAnhang", "select * from PLAnhang").Result;
            // Every attachment belongs to this question and holds the whole file.
            Assert.All(pictures, p => Assert.Equal((q.Model.Pl.ID, jpeg.Length), (p.IDPL, p.Anhang.Length)));
            // The question stores that it has a picture and takes the first picture's name.
            Assert.Equal((true, pictures[0].DateiName), (Saved(q).BildVorhanden, Saved(q).BildName));

            Rows(camera).GetChildAt(1).PerformClick();
            Assert.Equal(pictures[1].DateiName, Top<CameraDetailView>().PictureItem.DateiName);
            // The detail screen decodes the file into a bitmap.
            Assert.NotNull(Assert.IsType<BitmapDrawable>(Top<CameraDetailView>().FindViewById<ImageView>(Id.pictureImageView).Drawable).Bitmap);
            Top<CameraDetailView>().OnBackPressed();
            Assert.Same(camera, Top<CameraView>());
            // Kept to show that a declined delete leaves the checklist's change date as it was.
            var changed = db.GetPkById(q.Model.Pl.IDPk).AeDat;
            // The first delete is answered "n", so both rows stay.
            Rows(camera).GetChildAt(0).FindViewById<View>(Id.deleteButton).PerformClick();
            Assert.Equal((2, changed), (Rows(camera).ChildCount, db.GetPkById(q.Model.Pl.IDPk).AeDat));
            // Trace: at 2 the flag is set and a delete answered "y" leaves 1; again leaves 0, and
            // the flag is cleared.
            foreach (int left in new[] { 2, 1, 0 })
            {
                Until(() => Rows(camera).ChildCount == left);
                Assert.Equal(left > 0, Saved(q).BildVorhanden);
                if (left > 0)
                    Rows(camera).GetChildAt(0).FindViewById<View>(Id.deleteButton).PerformClick();
            }
        }

        [Fact]
        public void Articles_scanned_looked_up_edited_and_deleted_are_written_to_the_question_workbook()
        {
            // Row 4 is the question that holds an article list.
            var pager = Page(Open(Create(0)), 4);
            Click(pager, Id.barcodeButton);
            var list = Top<ArticleListView>();
            // The list starts with one article.
            Until(() => list.ViewModel.ItemsSource?.Count == 1);
            // Lines taken in turn by the prompts raised in the loop and by the delete below.
            Console.SetIn(new StringReader("y\n4001234500029\n\ny\n"));
            int saved = 0;
            // Counts saves of the checklist; each article save or delete sends one. The token is
            // kept alive to the end, since the messenger drops a subscription once its token is
            // collected.
            var token = Mvx.IoCProvider.Resolve<IMvxMessenger>().Subscribe<ChecklistChangedMessage>(m => saved++);
            // Run 1 adds a scanned article, run 2 one typed by number.
            foreach (var (scan, name) in new[] { (true, "Butter 250 g"), (false, "Joghurt natur 500 g") })
            {
                list.SelectMenuItem(Id.action_create);
                var added = Top<ArticleView>();
                Until(() => added.ViewModel.Fields != null);
                if (scan)
                    added.SelectMenuItem(Id.scan_barcode);
                else
                {
                    // With only a name typed, back does not leave the screen.
                    Field(added, 1).Text = "Joghurt";
                    added.OnBackPressed();
                    Assert.Same(added, Top<ArticleView>());
                    Field(added, 0).Text = "1003";
                    // Tapping the number's check button looks up the article for number 1003.
                    Tap(Fields(added).OfType<Button>().Single());
                }
                // Both ways end with the looked-up name in field 1.
                Until(() => added.ViewModel.Fields[1].Content == name);
                added.OnBackPressed();
                // One save per added article: 1, then 2.
                Until(() => saved == (scan ? 1 : 2));
                Top<ArticleListView>();
            }
            Rows(list).GetChildAt(0).PerformClick();
            // Field 2 of the first article is changed; leaving saves it (count 3).
            Field(Top<ArticleView>(), 2).Text = "1.29";
            Top<ArticleView>().OnBackPressed();
            Until(() => saved == 3);
            Assert.Same(list, Top<ArticleListView>());
            // Row 1, the scanned article, is ticked and deleted (count 4).
            Tick(list, 1);
            list.SelectMenuItem(Id.action_delete);
            Until(() => saved == 4);
            GC.KeepAlive(token);
            list.OnBackPressed();

            Click(pager, Id.barcodeButton);
            list = Top<ArticleListView>();
            Until(() => list.ViewModel.ItemsSource?.Count == 2);
            // Reopened, the list shows the changed price on the first article and the typed one;
            // the scanned one is gone.
            Assert.Equal(new[] { "4001234500012 Vollmilch 1 l 1.29 ", "1003 Joghurt natur 500 g 0.99 " }, list.ViewModel.ItemsSource.Select(a => a.Content));
        }

        /// <summary>Answers the first question of the newest "Hygienekontrolle" checklist, returns to the overview.</summary>
        private static RootView Answer(RootView root, string input, string finding)
        {
            // Open takes the last "Hygienekontrolle" row; its question 0 is an evaluation
            // question.
            var pager = Page(Open(root), 0);
            var q = (EvaluationQuestionViewModel)pager.ViewModel.SelectedQuestion;
            (q.EvaluationInput, q.Diaognosis) = (input, finding);
            q.Update.Execute(null);
            pager.OnBackPressed();
            Top<QuestionListView>().OnBackPressed();
            return Top<RootView>();
        }

        [Fact]
        public void A_questions_history_lists_the_earlier_answers_in_its_store_newest_first()
        {
            // First a checklist for "Nord", rated 1 with no finding.
            var root = Answer(Create(LogIn(), "Nord", 0), "1", "");
            root = Answer(Create(root, "Süd", 0), "2", "Boden verschmutzt");
            // The second overview row is ticked and its inspection date set a week back on the
            // details screen.
            Tick(root, 1);
            root.SelectMenuItem(Id.descriptionChecklist);
            var details = Top<DetailsView>();
            Until(() => details.ViewModel.Model != null);
            details.ViewModel.InpsectionDateTimeSelectedCommand.Execute(DateTime.Today.AddDays(-7));
            details.OnBackPressed();
            // Third checklist for "Süd", rated 3 with a stronger finding.
            root = Answer(Create(Top<RootView>(), "Süd", 0), "3", "Boden stark verschmutzt");

            // The fourth checklist's history lists the two earlier "Süd" answers; the "Nord" one
            // and the open checklist itself are not shown.
            var pager = Page(Open(Create(root, "Süd", 0)), 0);
            Tap(pager, Id.historyButton);
            var history = Top<HistoryListView>();
            Until(() => Rows(history).ChildCount == 2);
            var rows = Enumerable.Range(0, 2).Select(r => (ViewGroup)Rows(history).GetChildAt(r)).ToList();
            // Child 5 of a row holds the finding; the newest answer comes first.
            Assert.Equal(new[] { "Boden stark verschmutzt", "Boden verschmutzt" }, rows.Select(r => ((TextView)r.GetChildAt(5)).Text));
            // Values sit at the odd child positions 1 to 15, each after its label.
            var values = Enumerable.Range(0, 8).Select(v => ((TextView)rows[1].GetChildAt(2 * v + 1)).Text).ToList();
            var pk = history.ViewModel.Histories[1].Model.Pl.Pk;
            // The older row shows the moved date, rating 50 from input 2, its finding and the
            // checklist's server number.
            Assert.Equal(new[] { DateTime.Today.AddDays(-7).ToString("d"), "50", "Boden verschmutzt", "", "", "Max Beispiel", "", pk.IdServer.ToString() }, values);
            history.OnBackPressed();
            Next<BaseQuestionViewModel>(pager);
            // The next question has no earlier answers, so its history button is disabled.
            Assert.False(pager.FindViewById<View>(Id.historyButton).Enabled);
        }
    }
}
