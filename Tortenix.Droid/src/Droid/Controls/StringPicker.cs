using Android.Content;
using Android.Util;

namespace Tortenix.Droid.Controls
{
    /// <summary>
    /// The picker of StringPickerDialogFragment: a NumberPicker over a list of strings, like StringPickerState.
    /// </summary>
    public class StringPicker : StringPickerState
    {
        public StringPicker(Context context) : base(context)
        {
        }

        public StringPicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
