/*
 * Settings screen for SettingsViewModel. Once the view model is set, it inflates the layout, binds
 * the toolbar title, and wires two setting rows so that a tap opens a string-picker dialog with
 * the picker layout mapped to that row. It listens for the view model's LanguageChanged flag and
 * reruns toolbar setup so the title binding is rebuilt, then clears the flag.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Tortenix.Droid.Controls;
using Tortenix.Core.ViewModels;
using System.Collections.Generic;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using System.ComponentModel;
using Tortenix.Core;

using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Tortenix.Droid.Views.Activities
{
    [Activity()]
    public class SettingsView : BaseToolbarActivity<SettingsViewModel, object>
    {
        /// <summary>
        /// Maps each clickable setting TextView to the picker layout handed to the picker dialog for
        /// that setting.
        /// </summary>
        Dictionary<TextView, int> stringPickerTextViews;

        public override void SetToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (Toolbar != null)
            {
                // The binding keeps the toolbar title in step with NavigationBarTitle on the view
                // model.
                var set = this.CreateBindingSet<SettingsView, SettingsViewModel>();

                set.Bind(Toolbar).For(t => t.Title).To(vm => vm.NavigationBarTitle);

                set.Apply();

                SetSupportActionBar(Toolbar);
                // Shows the up arrow and makes the home button respond to taps.
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);

                SupportActionBar.SetHomeButtonEnabled(true);
            }
            base.SetToolbar();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.Settings, menu);
            return base.OnCreateOptionsMenu(menu);
        }
        protected override void OnViewModelSet()
        {
            // Content must be inflated first, or the FindViewById lookups below return null.
            SetContentView(Resource.Layout.settings_view);
            base.OnViewModelSet();

            stringPickerTextViews = new Dictionary<TextView, int>()
            {
                {FindViewById<TextView>(Resource.Id.settings_text_view_language), Resource.Layout.fragment_dialog_picker_languages},
                {FindViewById<TextView>(Resource.Id.settings_text_view_theme), Resource.Layout.fragment_dialog_picker_data_languages},
            };

            foreach (var textView in stringPickerTextViews)
            {
                // Both rows share one handler, which tells them apart by the sender.
                textView.Key.Click += ShowStringPicker;
            }

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }


        private void ShowStringPicker(object sender, System.EventArgs e)
        {
            // The sender is the tapped TextView, which is a key in the dictionary, so the lookup
            // below finds its picker layout.
            var textView = sender as TextView;

            // The dialog gets the row's picker layout and the view model it works on.
            var dialog = new StringPickerDialogFragment("", stringPickerTextViews[textView], ViewModel, "Ok");

            dialog.Show(SupportFragmentManager, "StringPicker");
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // Reacts only when the flag is true; clearing it afterwards readies it for the next
            // language change.
            if (e.PropertyName == "LanguageChanged" && ViewModel.LanguageChanged)
            {
                // Rerunning SetToolbar creates a fresh title binding.
                SetToolbar();
                ViewModel.LanguageChanged = false;
            }
        }

    }
}
