/*
 * Builds a dialog around a StringPicker and reports the picked index on confirm. OnCreateDialog
 * always inflates the NumberpickerDialog layout and wires its confirm button. It then fills that
 * layout's frame either with the bound layout named by DialogLayoutResource or with a picker made
 * in code. IsIn decides which by looking the id up among the constants of the generated resource
 * classes. The button's click handler reads whichever picker was chosen there.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Android.App;
using Android.OS;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;

namespace Tortenix.Droid.Controls
{
    /// <summary>
    /// Dialog with a StringPicker. DialogLayoutResource is a layout holding the picker, inflated bound to the view
    /// model, or a string array whose items the picker shows. Confirm hands the picked index to ConfirmCommand.
    /// </summary>
    public sealed class StringPickerDialogFragment : BindableDialogFragment
    {
        StringPicker stringPicker;

        public string ConfirmButtonText { get; set; }

        public StringPickerDialogFragment(string title, int dialogLayoutResource, MvxViewModel viewModel, ICommand dismissedCommand, ICommand confirmCommand = null, string confirmButtonText = "Ok")
            : base(title, dialogLayoutResource)
        {
            ConfirmButtonText = confirmButtonText;
            ConfirmCommand = confirmCommand;
            DialogDismissedCommand = dismissedCommand;
            ViewModel = viewModel;
        }

        /// <summary>
        /// Without commands, confirm only dismisses the dialog.
        /// </summary>
        public StringPickerDialogFragment(string title, int dialogLayoutResource, MvxViewModel viewModel, string confirmButtonText = "Ok")
            : this(title, dialogLayoutResource, viewModel, null, null, confirmButtonText)
        {
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // BindingInflate needs the binding context, so it is set before any inflation.
            this.EnsureBindingContextIsSet();
            var inflatedView = this.BindingInflate(Resource.Layout.NumberpickerDialog, null);
            ConfirmButton = inflatedView.FindViewById<Button>(Resource.Id.confirmBtn);
            ConfirmButton.Click += ConfirmButton_Click;
            ConfirmButton.Text = ConfirmButtonText;

            var frame = inflatedView.FindViewById<FrameLayout>(Resource.Id.downloadDialogFrameLayout);
            frame.RemoveAllViews();
            // A layout id is inflated with bindings to the view model, and the picker is looked up
            // inside it.
            if (IsIn(typeof(Resource.Layout), DialogLayoutResource))
            {
                frame.AddView(this.BindingInflate(DialogLayoutResource, null));
                stringPicker = frame.FindView<StringPicker>();
            }
            else
            {
                // Any other id gets a picker made in code; only a string-array id gives it items,
                // otherwise it stays empty.
                stringPicker = new StringPicker(Activity);
                if (IsIn(typeof(Resource.Array), DialogLayoutResource))
                {
                    stringPicker.ItemsSource = Activity.Resources.GetStringArray(DialogLayoutResource).ToList();
                }
                frame.AddView(stringPicker);
            }

            var dialog = new Dialog(Activity);
            dialog.SetTitle(Title);
            dialog.SetContentView(inflatedView);
            return dialog;
        }

        private void ConfirmButton_Click(object sender, EventArgs e)
        {
            ConfirmCommand?.Execute(stringPicker.SelectedElementIndex);
            this.Dismiss();
        }

        /// <summary>
        /// Checks by reflection whether any constant field of the given resource class has the id
        /// as its value. For example, it returns true for Resource.Layout when one of its layout
        /// constants equals id.
        /// </summary>
        private static bool IsIn(Type resourceKind, int id) => resourceKind.GetFields().Any(f => f.IsLiteral && (int)f.GetValue(null) == id);
    }
}
