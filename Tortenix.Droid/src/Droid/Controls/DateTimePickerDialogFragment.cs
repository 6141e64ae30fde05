/*
 * Shows a date or time as editable text in a plain dialog and, on confirm, parses the text back
 * and hands the DateTime to a command. The base class builds the dialog from the value, command
 * and format it was given. The two subclasses only choose the standard format string: "d" for a
 * short date and "t" for a short time.
 */
using System;
using System.Windows.Input;
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.Fragment.App;

namespace Tortenix.Droid.Controls
{
    /// <summary>
    /// Dialog whose edit field shows a date or time; confirm parses the field and hands the DateTime to the selected
    /// command.
    /// </summary>
    public abstract class DateTimePickerDialogFragment : DialogFragment
    {
        readonly DateTime value;
        readonly ICommand selectedCommand;
        readonly string format;

        protected DateTimePickerDialogFragment(DateTime value, ICommand selectedCommand, string format)
        {
            this.value = value;
            this.selectedCommand = selectedCommand;
            this.format = format;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Formatted under the current culture, so the parse on confirm reads it back in the
            // same culture.
            var text = new EditText(Activity) { Text = value.ToString(format) };
            var confirm = new Button(Activity) { Text = "Ok" };
            confirm.Click += (sender, e) =>
            {
                // Text that does not parse leaves the dialog open and runs no command. A time
                // alone, such as 14:30, parses to that time on the current day.
                if (DateTime.TryParse(text.Text, out var picked))
                {
                    selectedCommand?.Execute(picked);
                    Dismiss();
                }
            };
            var layout = new LinearLayout(Activity);
            layout.AddView(text);
            layout.AddView(confirm);
            var dialog = new Dialog(Activity);
            dialog.SetContentView(layout);
            return dialog;
        }
    }

    public class DatePickerDialogFragment : DateTimePickerDialogFragment
    {
        public DatePickerDialogFragment(DateTime date, ICommand dateSelectedCommand) : base(date, dateSelectedCommand, "d")
        {
        }
    }

    public class TimePickerDialogFragment : DateTimePickerDialogFragment
    {
        public TimePickerDialogFragment(DateTime time, ICommand timeSelectedCommand) : base(time, timeSelectedCommand, "t")
        {
        }
    }
}
