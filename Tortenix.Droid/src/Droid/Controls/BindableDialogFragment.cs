/*
 * Base for dialog fragments whose derived classes pass a title and a layout resource id to the
 * constructor; the confirm command, confirm button and dismiss command are set afterwards through
 * public properties, and dismissal forwards to the dismiss command.
 */
using System.Windows.Input;
using Android.Content;
using Android.Widget;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace Tortenix.Droid.Controls
{
    /// <summary>
    /// Dialog fragment whose layouts bind to its view model. DialogDismissedCommand runs whenever the dialog goes away.
    /// </summary>
    public abstract class BindableDialogFragment : MvxDialogFragment
    {
        protected BindableDialogFragment(string title, int dialogLayoutResource)
        {
            Title = title;
            DialogLayoutResource = dialogLayoutResource;
        }

        public string Title { get; set; }

        public int DialogLayoutResource { get; set; }

        public ICommand ConfirmCommand { get; set; }

        public ICommand DialogDismissedCommand { get; set; }

        public Button ConfirmButton { get; set; }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // Runs only after the base dismissal has finished; an unset command is skipped, and
            // the command always receives a null parameter.
            DialogDismissedCommand?.Execute(null);
        }
    }
}
