// Stand-in for the Android host (Mono.Android): Android.Widget — widgets keeping their state and raising their change events.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class TextView : View
    {
        string text;
        IOnEditorActionListener editorActionListener;
        IInputFilter[] filters = new IInputFilter[0];

        public TextView(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr)
        {
            text = ResourceTable.Text(attrs?.GetAttributeValue(ResourceTable.AndroidNs, "text")) ?? "";
            Hint = ResourceTable.Text(attrs?.GetAttributeValue(ResourceTable.AndroidNs, "hint"));
        }

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { text = ""; }

        public string Hint { get; set; }
        public Typeface Typeface { get; set; }
        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => text;
            set
            {
                value ??= "";
                // Setting the same text raises no event, unlike Android, whose setText notifies
                // text watchers even when the text is unchanged.
                if (value == text) return;
                var before = text.Length;
                text = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, before, value.Length));
            }
        }

        public void SetText(char[] text, int start, int len) => Text = new string(text, start, len);
        /// <summary>
        /// Filters act only in Append, unlike Android, which also applies them to text set through
        /// setText.
        /// </summary>
        public void SetFilters(IInputFilter[] filters) => this.filters = filters;

        // A typed key: each filter may replace the text added at the end (null keeps it), as the editable text does.
        public void Append(string added)
        {
            foreach (var filter in filters)
                added = filter.FilterFormatted(new Java.Lang.String(added), 0, added.Length, new SpannedString(text), text.Length, text.Length)?.ToString() ?? added;
            Text = text + added;
        }
        public void SetOnEditorActionListener(IOnEditorActionListener l) => editorActionListener = l;

        // The keyboard's action key (Done, Next, Go ...).
        public virtual void OnEditorAction(ImeAction actionCode) => editorActionListener?.OnEditorAction(this, actionCode, null);

        public interface IOnEditorActionListener : IJavaObject
        {
            bool OnEditorAction(TextView v, ImeAction actionId, KeyEvent e);
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
    }

    public abstract class CompoundButton : Button
    {
        bool isChecked;

        protected CompoundButton(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr)
        {
            isChecked = attrs?.GetAttributeValue(ResourceTable.AndroidNs, "checked") == "true";
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (value == isChecked) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                if (value && this is RadioButton radio && Parent is RadioGroup group) group.OnChildChecked(radio);
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
        public override void Toggle() => Checked = true;
    }

    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public Drawable Drawable { get; private set; }
        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
        public void SetImageBitmap(Bitmap bm) => Drawable = new BitmapDrawable(bm);
        public void SetImageResource(int resId) => Drawable = new ResourceDrawable(resId);
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
        protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ProgressBar : View
    {
        int progress;
        public ProgressBar(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }

        public int Progress
        {
            get => progress;
            // Progress is not clamped, unlike Android, which keeps it between 0 and the maximum.
            set
            {
                if (value == progress) return;
                progress = value;
                OnProgressChanged();
            }
        }

        private protected virtual void OnProgressChanged() { }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        private protected override void OnProgressChanged() => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(Progress));

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(int progress) { Progress = progress; }
            public int Progress { get; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
        protected ScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class NumberPicker : LinearLayout
    {
        int min, max, current;
        public NumberPicker(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
        protected NumberPicker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<ValueChangeEventArgs> ValueChanged;
        public string[] DisplayedValues { get; private set; }
        public void SetDisplayedValues(string[] displayedValues) => DisplayedValues = displayedValues;
        /// <summary>
        /// The formatter is ignored, unlike Android, which uses it to show the values.
        /// </summary>
        public void SetFormatter(IFormatter formatter) { }

        public int MinValue
        {
            get => min;
            set { min = value; if (current < min) Value = min; }
        }

        public int MaxValue
        {
            get => max;
            set { max = value; if (current > max) Value = max; }
        }

        public int Value
        {
            get => current;
            // ValueChanged is raised here on every change, unlike Android, where setting Value
            // from code does not notify the value-change listener.
            set
            {
                var v = Math.Clamp(value, min, Math.Max(min, max));
                if (v == current) return;
                var old = current;
                current = v;
                ValueChanged?.Invoke(this, new ValueChangeEventArgs(old, v));
            }
        }

        public class ValueChangeEventArgs : EventArgs
        {
            public ValueChangeEventArgs(int oldVal, int newVal) { OldVal = oldVal; NewVal = newVal; }
            public int OldVal { get; }
            public int NewVal { get; }
        }

        public interface IFormatter : IJavaObject
        {
            string Format(int value);
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
        protected RadioGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int CheckedRadioButtonId { get; private set; } = NoId;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        internal void OnChildChecked(RadioButton button)
        {
            for (var i = 0; i < ChildCount; i++)
                if (GetChildAt(i) is RadioButton other && other != button) other.Checked = false;
            CheckedRadioButtonId = button.Id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(button.Id));
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; }
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public interface IOnItemClickListener : IJavaObject
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context, IAttributeSet attrs = null, int defStyleAttr = 0) : base(context, attrs, defStyleAttr) { }
        protected Spinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class PopupWindow : Java.Lang.Object
    {
        /// <summary>
        /// The width and height are dropped, and ShowAtLocation below ignores gravity and position,
        /// unlike Android.
        /// </summary>
        public PopupWindow(View contentView, int width, int height) { ContentView = contentView; }
        public View ContentView { get; }
        public bool IsShowing { get; private set; }
        // The popups on the screen, above the activities, as the window manager holds them.
        public static List<PopupWindow> Showing { get; } = new List<PopupWindow>();
        public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y) { IsShowing = true; Showing.Add(this); }
        public void Dismiss() { IsShowing = false; Showing.Remove(this); }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        /// <summary>
        /// The text goes to the console and the duration is ignored, unlike Android, which shows it
        /// on screen.
        /// </summary>
        public void Show() => Console.WriteLine("[Toast] " + text);
    }
}
