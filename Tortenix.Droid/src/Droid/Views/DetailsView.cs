/*
 * Backs the screen that edits one inspection's fields through dialog pickers. Once MvvmCross sets
 * the view model, OnViewModelSet loads the layout, looks up each field view and attaches click
 * handlers. Each click builds a fresh dialog fragment and hands it the view model plus a selected
 * command, so the chosen value flows back to the view model through that command. When the view
 * model disallows edits, most picker fields are disabled before their handlers attach, so their
 * clicks do nothing. The date and time fields use named handlers so that OnDestroy can detach
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using AndroidX.AppCompat.Widget;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using Tortenix.Core.Utils;
using Tortenix.Core.ViewModels;
using Tortenix.Droid.Controls;
using Android.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Tortenix.Droid.Views
{
    /// <summary>
    /// Screen for editing one inspection. Each list field opens a string picker bound to the
    /// view model's list, and the chosen value goes to the matching view-model command.
    /// </summary>
    [Activity]
    public class DetailsView : BaseToolbarActivity<DetailsViewModel, DetailsParameters>
    {
        /// <summary>
        /// Kept as a field so OnDestroy can detach TimeTextView_Click from the same view it was
        /// attached to.
        /// </summary>
        TextView timeTextView;
        /// <summary>
        /// Held for the same reason as timeTextView, here for the date handler.
        /// </summary>
        TextView inspectionDateTimeTextView;
        /// <summary>
        /// Keys are the twelve picker fields and values the picker layout each one shows. It is
        /// filled in OnViewModelSet, so it stays null until that runs.
        /// </summary>
        Dictionary<Android.Widget.TextView, int> stringPickerTextViews;

        #region UI Setup

        /// <summary>
        /// Finds the toolbar, binds its title to the view model and installs it as the action bar
        /// with an up button. base.SetToolbar runs even when no toolbar is found.
        /// </summary>
        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (Toolbar != null)
            {
                var set = this.CreateBindingSet<DetailsView, DetailsViewModel>();
                set.Bind(Toolbar).For(t => t.Title).To(vm => vm.NavigationBarTitle);

                // Bindings described on the set only take effect once Apply is called, so without
                // this call the title stays unbound.
                set.Apply();

                // The two calls below configure the action bar installed here, so they have to
                // come after it.
                SetSupportActionBar(Toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
            }
            base.SetToolbar();
        }
        #endregion

        #region Lifecycle
        /// <summary>
        /// Builds the screen once the view model exists: layout, then view lookups, edit locking
        /// and one click handler per picker field. The layout must be set before any FindViewById
        /// here, because that call searches the content view.
        /// </summary>
        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.details_view);
            base.OnViewModelSet();


            inspectionDateTimeTextView = FindViewById<TextView>(Resource.Id.DateTime);
            inspectionDateTimeTextView.Click+= InspectionDateTimeTextView_Click;


            timeTextView = FindViewById<TextView>(Resource.Id.TextTime);
            timeTextView.Click += TimeTextView_Click;



            // Maps each picker field to the picker layout its handler below opens. A view missing from the
            // layout gives a null key, and Add then throws. Two entries resolving to the same view
            // make Add throw on the duplicate key.
            this.stringPickerTextViews = new Dictionary<TextView, int>{
                {FindViewById<TextView>(Resource.Id.StoreTextView),Resource.Layout.fragment_dialog_picker_stores},
                {FindViewById<TextView>(Resource.Id.DepartmentTextView),Resource.Layout.fragment_dialog_picker_departments},            
                {FindViewById<TextView>(Resource.Id.InspectorTextView),Resource.Layout.fragment_dialog_picker_inspectors},
                {FindViewById<TextView>(Resource.Id.TestTypeTextView),Resource.Layout.fragment_dialog_picker_test_types},
                {FindViewById<TextView>(Resource.Id.StatusTextView),Resource.Layout.fragment_dialog_picker_statuses},
                {FindViewById<TextView>(Resource.Id.TestSystemTextView),Resource.Layout.fragment_dialog_picker_test_systems},
                {FindViewById<TextView>(Resource.Id.DistributionChanelTextView),Resource.Layout.fragment_dialog_picker_distribution_channels},
                {FindViewById<TextView>(Resource.Id.ClientTextView),Resource.Layout.fragment_dialog_picker_clients},
                {FindViewById<TextView>(Resource.Id.ReportOptionsTextView),Resource.Layout.fragment_dialog_picker_report_options},
                {FindViewById<TextView>(Resource.Id.ChecklistOptionTextView),Resource.Layout.fragment_dialog_picker_checklist_options},
                {FindViewById<TextView>(Resource.Id.TestLevelTextView),Resource.Layout.fragment_dialog_picker_test_levels},
                {FindViewById<TextView>(Resource.Id.ApTextView),Resource.Layout.fragment_dialog_picker_ap_profiles}
             };


            // In read-only mode each listed field gets Enabled set to false, which is the flag's
            // value in this branch, and alpha 0.66 so it looks greyed. A disabled Android view
            // delivers no Click, so its picker below never opens even though the handler is still
            // attached.
            if (!this.ViewModel.EditFieldsAllowed)
            {
                this.FindViewById<TextView>(Resource.Id.StoreTextView).Enabled = this.ViewModel.EditFieldsAllowed;
                this.FindViewById<TextView>(Resource.Id.StoreTextView).Alpha = 0.66f;

                this.FindViewById<TextView>(Resource.Id.DepartmentTextView).Enabled = this.ViewModel.EditFieldsAllowed;
                this.FindViewById<TextView>(Resource.Id.DepartmentTextView).Alpha = 0.66f;

                this.FindViewById<TextView>(Resource.Id.InspectorTextView).Enabled = this.ViewModel.EditFieldsAllowed;
                this.FindViewById<TextView>(Resource.Id.InspectorTextView).Alpha = 0.66f;

                this.FindViewById<TextView>(Resource.Id.StatusTextView).Enabled = this.ViewModel.EditFieldsAllowed;
                this.FindViewById<TextView>(Resource.Id.StatusTextView).Alpha = 0.66f;

                this.FindViewById<TextView>(Resource.Id.TestTypeTextView).Enabled = this.ViewModel.EditFieldsAllowed;
                this.FindViewById<TextView>(Resource.Id.TestTypeTextView).Alpha = 0.66f;

                this.FindViewById<TextView>(Resource.Id.StatusTextView).Enabled = this.ViewModel.EditFieldsAllowed;
                this.FindViewById<TextView>(Resource.Id.StatusTextView).Alpha = 0.66f;

                this.FindViewById<TextView>(Resource.Id.TestSystemTextView).Enabled = this.ViewModel.EditFieldsAllowed;
                this.FindViewById<TextView>(Resource.Id.TestSystemTextView).Alpha = 0.66f;

                this.FindViewById<TextView>(Resource.Id.DistributionChanelTextView).Enabled = this.ViewModel.EditFieldsAllowed;
                this.FindViewById<TextView>(Resource.Id.DistributionChanelTextView).Alpha = 0.66f;

                this.FindViewById<TextView>(Resource.Id.TestLevelTextView).Enabled = this.ViewModel.EditFieldsAllowed;
                this.FindViewById<TextView>(Resource.Id.TestLevelTextView).Alpha = 0.66f;

                this.FindViewById<TextView>(Resource.Id.ClientTextView).Enabled = this.ViewModel.EditFieldsAllowed;
                this.FindViewById<TextView>(Resource.Id.ClientTextView).Alpha = 0.66f;

                this.FindViewById<TextView>(Resource.Id.ApTextView).Enabled = this.ViewModel.EditFieldsAllowed;
                this.FindViewById<TextView>(Resource.Id.ApTextView).Alpha = 0.66f;



            }



            // Snapshot of the keys so each handler below can be attached by position. Index 0 is
            // the store field, 4 the status field and 11 the AP field, which assumes Keys returns
            // them in the listing order above. Moving, adding or removing an entry changes which
            // field opens which picker and command.
            var pickerTextViews = this.stringPickerTextViews.Keys.ToArray();
            pickerTextViews[0].Click += delegate (object sender, EventArgs args)
            {
                // A new fragment is built on every click and receives the view model and
                // StoreSelectedCommand, which gets the chosen value. These pickers share the tag
                // StringPicker in the support fragment manager.
                var stringPicker = new StringPickerDialogFragment("", Resource.Layout.fragment_dialog_picker_stores, ViewModel, null, ViewModel.StoreSelectedCommand);
                stringPicker.Show(SupportFragmentManager, "StringPicker");
            };

            pickerTextViews[1].Click += delegate (object sender, EventArgs args)
            {

                var stringPicker = new StringPickerDialogFragment("", Resource.Layout.fragment_dialog_picker_departments, ViewModel, null, ViewModel.DepartmentSelectedCommand);
                stringPicker.Show(SupportFragmentManager, "StringPicker");
            };

            pickerTextViews[2].Click += delegate (object sender, EventArgs args)
            {
                var stringPicker = new StringPickerDialogFragment("", Resource.Layout.fragment_dialog_picker_inspectors, ViewModel, null, ViewModel.InspectorSelectedCommand);
                stringPicker.Show(SupportFragmentManager, "StringPicker");
            };
            pickerTextViews[3].Click += delegate (object sender, EventArgs args)
            {
                var stringPicker = new StringPickerDialogFragment("", Resource.Layout.fragment_dialog_picker_test_types, ViewModel, null, ViewModel.TestTypeSelectedCommand);
                stringPicker.Show(SupportFragmentManager, "StringPicker");
            };


            // The status field uses its own picker type and fragment tag. It reads its layout from
            // the dictionary through the sender rather than a literal id. The sender must be one
            // of the dictionary's keys, or the lookup throws.
            pickerTextViews[4].Click += delegate (object sender, EventArgs args)
            {
                TextView _sender = sender as TextView;
                var stringPicker = new StringPickerDialogFragmentState("", this.stringPickerTextViews[_sender], ViewModel, null, ViewModel.StatusSelectedCommand);
                stringPicker.Show(SupportFragmentManager, "StatusPicker");
            };
            pickerTextViews[5].Click += delegate (object sender, EventArgs args)
            {
                var stringPicker = new StringPickerDialogFragment("", Resource.Layout.fragment_dialog_picker_test_systems, ViewModel, null, ViewModel.TestSystemSelectedCommand);
                stringPicker.Show(SupportFragmentManager, "StringPicker");
            };
            pickerTextViews[6].Click += delegate (object sender, EventArgs args)
            {
                var stringPicker = new StringPickerDialogFragment("", Resource.Layout.fragment_dialog_picker_distribution_channels, ViewModel, null, ViewModel.DistributionChanelSelectedCommand);
                stringPicker.Show(SupportFragmentManager, "StringPicker");
            };

            pickerTextViews[7].Click += delegate (object sender, EventArgs args)
            {
                var stringPicker = new StringPickerDialogFragment("", Resource.Layout.fragment_dialog_picker_clients, ViewModel, null, ViewModel.ClientSelectedCommand);
                stringPicker.Show(SupportFragmentManager, "StringPicker");
            };
            pickerTextViews[8].Click += delegate (object sender, EventArgs args)
            {
                var stringPicker = new StringPickerDialogFragment("", Resource.Layout.fragment_dialog_picker_report_options, ViewModel, null, ViewModel.ReportOptionsSelectedCommand);
                stringPicker.Show(SupportFragmentManager, "StringPicker");
            };

            pickerTextViews[9].Click += delegate (object sender, EventArgs args)
            {
                var stringPicker = new StringPickerDialogFragment("", Resource.Layout.fragment_dialog_picker_checklist_options, ViewModel, null, ViewModel.ChecklistOptionsSelectedCommand);
                stringPicker.Show(SupportFragmentManager, "StringPicker");
            };
            pickerTextViews[10].Click += delegate (object sender, EventArgs args)
            {
                var stringPicker = new StringPickerDialogFragment("", Resource.Layout.fragment_dialog_picker_test_levels, ViewModel, null, ViewModel.TestLevelSelectedCommand);
                stringPicker.Show(SupportFragmentManager, "StringPicker");
            };
            pickerTextViews[11].Click += delegate (object sender, EventArgs args)
            {
                // Same pattern as the store field, except that the AP field reports through
                // APProfilFollowUpSelectedCommand.
                var stringPicker = new StringPickerDialogFragment("", Resource.Layout.fragment_dialog_picker_ap_profiles, ViewModel, null, ViewModel.APProfilFollowUpSelectedCommand);
                stringPicker.Show(SupportFragmentManager, "StringPicker");
            };

        }
        #endregion
        /// <summary>
        /// Inflates template_menu into the given menu and returns the base result, which decides
        /// whether the menu is shown.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            this.MenuInflater.Inflate(Resource.Menu.template_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }
        



        /// <summary>
        /// Detaches the handlers that OnViewModelSet attached by method name, before the base
        /// teardown. This assumes OnViewModelSet ran, because both fields are null otherwise.
        /// </summary>
        protected override void OnDestroy()
        {
            timeTextView.Click -= TimeTextView_Click;
            inspectionDateTimeTextView.Click -= InspectionDateTimeTextView_Click;

            base.OnDestroy();
        }



        /// <summary>
        /// Opens a time picker seeded with the view model's TimeValue, and the picked time goes
        /// back through TimeSelectedCommand.
        /// </summary>
        void TimeTextView_Click(object sender, EventArgs e)
        {
            TimePickerDialogFragment fragment = new TimePickerDialogFragment(this.ViewModel.TimeValue, this.ViewModel.TimeSelectedCommand);
            fragment.Show(SupportFragmentManager, "Time");
        }

        /// <summary>
        /// Opens a date picker for the inspection date, and whichever branch runs, the result goes
        /// to InpsectionDateTimeSelectedCommand.
        /// </summary>
        void InspectionDateTimeTextView_Click(object sender, EventArgs e)
        {
            DatePickerDialogFragment fragment=null;

            // The text form InspectionDateTime picks the seed. When it is null or empty, the
            // dialog starts from DateTime.Now passed through ToUtc. Any other text makes
            // InspectionDateTimeValue the seed.
            if (string.IsNullOrEmpty(ViewModel.InspectionDateTime))
            {
                fragment = new DatePickerDialogFragment(DateTime.Now.ToUtc(), this.ViewModel.InpsectionDateTimeSelectedCommand);
            }
            else
            {
                fragment = new DatePickerDialogFragment(ViewModel.InspectionDateTimeValue, this.ViewModel.InpsectionDateTimeSelectedCommand);
            }

            fragment.Show(SupportFragmentManager, "InspectoreTime");
        }
        private void ShowStringPicker(object sender, EventArgs e)
        {
            var textView = sender as TextView;

            var stringPicker = new StringPickerDialogFragment("", this.stringPickerTextViews[textView], ViewModel, null, ViewModel.DepartmentSelectedCommand);
            stringPicker.Show(SupportFragmentManager, "StringPicker");
        }
    }
}
