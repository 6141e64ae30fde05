using System;
using System.Windows.Input;
using Android.App;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Tortenix.Core.ViewModels;
using Tortenix.Droid.Adapters;
using Tortenix.Droid.Controls;
using Tortenix.Droid.Utils;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Tortenix.Droid.Views
{
    /// <summary>
    /// Pages through the questions of a checklist: the selected question's cell, and buttons for the previous and
    /// next question, text modules, history, photos and articles.
    /// </summary>
    [Activity]
    public class QuestionDetailContainerView : BaseToolbarActivity<QuestionDetailContainerViewModel, object>
    {
        private BaseQuestionViewModel question;

        /// <summary>
        /// The question's container layout with the cell of its type inside, both bound to the question; a tapped
        /// decision is saved through Update, a tapped follow-up date or reminder opens the date dialog, a score takes
        /// keys only while it stays within 0 to 100.
        /// </summary>
        public BaseQuestionViewModel Question
        {
            get { return question; }
            set
            {
                question = value;
                var frame = FindViewById<FrameLayout>(Resource.Id.questionFrame);
                frame.RemoveAllViews();
                if (value == null)
                    return;
                var adapter = new RowAdapter(this, (IMvxAndroidBindingContext)BindingContext);
                adapter.Fill(frame, new[] { value }, Constants.QuestionContainerLayoutIds[value.Type]);
                adapter.Fill(frame.FindViewById<FrameLayout>(Resource.Id.questionCell), new[] { value }, Constants.QuestionLayoutIds[value.Type]);
                frame.FindViewById<TextView>(Resource.Id.appointmentTextView).Click += (s, e) => ShowDatePicker(value.Appointment, value.AppointmentValue, value.AppointmentDateSelectedCommand);
                frame.FindViewById<TextView>(Resource.Id.reminderTextView).Click += (s, e) => ShowDatePicker(value.Reminder, value.ReminderValue, value.ReminderDateSelectedCommand);
                frame.FindViewById<EditText>(Resource.Id.evaluationEditText)?.SetFilters(new Android.Text.IInputFilter[] { new EvaluationInputFilter(0, 100) });
                if (value is DecisionQuestionViewModel decision)
                    adapter.Fill(frame.FindViewById<RadioGroup>(Resource.Id.decisionGroup), decision.DecisionItems, Resource.Layout.item_decision, item => decision.Update.Execute());
            }
        }

        /// <summary>
        /// The date dialog as DetailsView opens it: at the current moment while no date is shown, else at the date.
        /// </summary>
        void ShowDatePicker(string shown, DateTime date, ICommand dateSelectedCommand)
        {
            var fragment = new DatePickerDialogFragment(string.IsNullOrEmpty(shown) ? DateTime.Now : date, dateSelectedCommand);
            fragment.Show(SupportFragmentManager, "Date");
        }

        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (Toolbar != null)
            {
                SetSupportActionBar(Toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
            }
            base.SetToolbar();
        }

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.question_detail);
            base.OnViewModelSet();
            FindViewById<Button>(Resource.Id.previousButton).Click += (s, e) => ViewModel.PreviousQuestion.Execute();
            FindViewById<Button>(Resource.Id.nextButton).Click += (s, e) => ViewModel.NextQuestion.Execute();
            FindViewById<Button>(Resource.Id.textModuleButton).Click += (s, e) => ViewModel.SelectedQuestion.TextModuleCommand.Execute();
            FindViewById<Button>(Resource.Id.historyButton).Click += (s, e) => ViewModel.SelectedQuestion.HistoryCommand.Execute();
            FindViewById<Button>(Resource.Id.auditTrackButton).Click += (s, e) => ViewModel.SelectedQuestion.OnAudittrack();
            FindViewById<Button>(Resource.Id.cameraButton).Click += (s, e) => ViewModel.CameraButtonPressed.Execute();
            FindViewById<Button>(Resource.Id.barcodeButton).Click += (s, e) => ViewModel.BarcodeButtonPressed.Execute();
            var set = this.CreateBindingSet<QuestionDetailContainerView, QuestionDetailContainerViewModel>();
            set.Bind(this).For(v => v.Question).To(vm => vm.SelectedQuestion);
            set.Apply();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.empty, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Back from the camera or the articles, the question is read anew.
        /// </summary>
        protected override void OnResume()
        {
            ViewModel.IsVisible(true);
            base.OnResume();
        }
    }
}
