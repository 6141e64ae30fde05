/*
 * Sets up the MvvmCross Android layer: it creates the App, registers services, hooks a
 * process-wide unhandled-exception handler and can relaunch the app's launch activity. It also
 * registers custom two-way target bindings for edit-text focus and picker selection, and adds
 * assemblies to the lists searched for value converters and views. On KitKat and older it replaces
 * some widget tag names with AppCompat widgets. Extension methods search a view tree depth first.
 * The picker index binding reports the picker's raw integer value, and the formatter uses that
 * integer as a position in its string list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.DrawerLayout.Widget;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.IoC;
using MvvmCross.Localization;
using MvvmCross.Platforms.Android.Binding.Binders;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Plugin.Visibility;
using MvvmCross.ViewModels;
using Tortenix.Core;
using Tortenix.Core.Utils.Settings;
using Tortenix.Droid.Converter;
using Tortenix.Droid.Controls;
using Tortenix.Shared;
using Tortenix.Shared.Services;
using CheckBox = Android.Widget.CheckBox;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using MvvmCross.Binding;
using MvvmCross;
using Tortenix.Core.Services.Interfaces;

namespace Tortenix.Droid
{
    public class Setup : MvxAndroidSetup<App>
    {
        /// <summary>
        /// Services are registered before the exception hook and before the background check, so
        /// later steps can resolve them from the container.
        /// </summary>
        protected override IMvxApplication CreateApp()
        {
            IMvxApplication app = null;
            app = new App();
            ServiceManager.Instance.RegisterServices();
            // The handler is resolved only when an exception is raised, not during setup, so
            // IExceptionHandler only needs to be registered by the time something fails.
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Mvx.IoCProvider.Resolve<IExceptionHandler>().ErrorHandling(e.ExceptionObject);
            InitPlugins();

            // The flag is cleared before the relaunch, so the next pass through CreateApp sees it
            // as false and does not start the activity again. ClearTop together with ClearTask
            // starts the launch activity in a fresh task, with no earlier activities left on the
            // back stack.
            if (AppSettings.MovedToBrackground)
            {
                AppSettings.MovedToBrackground = false;

                AppSettings.AppRestarted = true;

                Intent intent = ApplicationContext.PackageManager.GetLaunchIntentForPackage(ApplicationContext.PackageName);
                intent.AddFlags(ActivityFlags.ClearTop);
                intent.AddFlags(ActivityFlags.ClearTask);
                ApplicationContext.StartActivity(intent);
            }

            return app;
        }

        void InitPlugins()
        {

        }

        /// <summary>
        /// Each factory maps a property name on a view type to the binding class that handles it,
        /// so a layout binding to, for example, IsInFocus on a CustomEditText uses HasFocusBinding.
        /// The custom factories are registered before the base call.
        /// </summary>
        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterFactory(new MvxSimplePropertyInfoTargetBindingFactory(
                typeof(HasFocusBinding),
                typeof(CustomEditText),
                "IsInFocus"));

            registry.RegisterFactory(new MvxSimplePropertyInfoTargetBindingFactory(
                typeof(StringPickerSelectedIndexBinding),
                typeof(StringPicker),
                "SelectedElementIndex"));

            registry.RegisterFactory(new MvxSimplePropertyInfoTargetBindingFactory(
                typeof(StringPickerStateSelectedIndexBinding),
                typeof(StringPickerState),
                "SelectedElementIndex"));

            registry.RegisterFactory(new MvxSimplePropertyInfoTargetBindingFactory(
                typeof(StringPickerSelectedStringBinding),
                typeof(StringPicker),
                "SelectedElement"));

            base.FillTargetFactories(registry);
        }

        /// <summary>
        /// Starts from the base list and appends the assembly of each listed converter type. If
        /// several types live in one assembly, that assembly appears more than once, and the list
        /// is returned unchanged.
        /// </summary>
        protected override IEnumerable<Assembly> ValueConverterAssemblies
        {
            get
            {
                var toReturn = base.ValueConverterAssemblies.ToList();
                toReturn.Add(typeof(MvxVisibilityValueConverter).Assembly);
                toReturn.Add(typeof(MvxLanguageConverter).Assembly);
                toReturn.Add(typeof(StringToVisibilityConverter).Assembly);
                toReturn.Add(typeof(BoolToVisibilityConverter).Assembly);
                toReturn.Add(typeof(BoolToInVisibleConverter).Assembly);
                toReturn.Add(typeof(InvertedBoolToVisibilityConverter).Assembly);
                toReturn.Add(typeof(BoolToCameraImageConverter).Assembly);
                toReturn.Add(typeof(ResizeImageByteArrayConverter).Assembly);
                return toReturn;
            }
        }

        /// <summary>
        /// Adds the assemblies holding DrawerLayout and the AppCompat Toolbar, so their tag names
        /// in layouts can be resolved as views.
        /// </summary>
        protected override IEnumerable<Assembly> AndroidViewAssemblies
        {
            get
            {
                var toReturn = base.AndroidViewAssemblies.ToList();
                toReturn.Add(typeof(DrawerLayout).Assembly);
                toReturn.Add(typeof(Toolbar).Assembly);
                return toReturn;
            }
        }

        public class AppCompatViewFactory : MvxAndroidViewFactory
        {
            public override View CreateView(View parent, string name, Context context, IAttributeSet attrs)
            {
                // Bug in Android 4.4 (Kitkat), AppCompat themes only work with the AppCompat widgets. 
                // Source: http://stackoverflow.com/questions/25120968/appcompat-v21-and-appcompat-for-kitkat-losing-the-holo-theme
                if (Build.VERSION.SdkInt <= BuildVersionCodes.Kitkat)
                {
                    // Matches only the bare widget names shown. Fully qualified tags and any other
                    // name fall through to the base factory, which is also used on every newer
                    // Android version.
                    switch (name)
                    {
                        case "EditText":
                            return new AppCompatEditText(context, attrs);
                        case "Spinner":
                            return new AppCompatSpinner(context, attrs);
                        case "CheckBox":
                            return new AppCompatCheckBox(context, attrs);
                        case "RadioButton":
                            return new AppCompatRadioButton(context, attrs);
                        case "CheckedTextView":
                            return new AppCompatCheckedTextView(context, attrs);
                        case "AutoCompleteTextView":
                            return new AppCompatAutoCompleteTextView(context, attrs);
                        case "MultiAutoCompleteTextView":
                            return new AppCompatMultiAutoCompleteTextView(context, attrs);
                        case "RatingBar":
                            return new AppCompatRatingBar(context, attrs);
                        case "Button":
                            return new AppCompatButton(context, attrs);
                        default:
                            break;
                    }
                }

                return base.CreateView(parent, name, context, attrs);
            }
        }
    }

    /// <summary>
    /// Each method subscribes to an event or assigns a property on its parameter, so these members
    /// of each type are referenced in compiled code. The handler bodies only read or write values
    /// back.
    /// </summary>
    public class LinkerPleaseInclude
    {
        public void Include(FileService fileService)
        {
        }

        public void Include(Button button)
        {
            button.Click += (s, e) => { button.Text = button.Text ?? ""; };
        }

        public void Include(CheckBox checkBox)
        {
            checkBox.CheckedChange += (sender, args) => { checkBox.Checked = !checkBox.Checked; };
        }

        public void Include(Switch @switch)
        {
            @switch.CheckedChange += (sender, args) => { @switch.Checked = !@switch.Checked; };
        }

        public void Include(View view)
        {
            view.Click += (s, e) => { view.ContentDescription = view.ContentDescription ?? ""; };
        }

        public void Include(TextView text)
        {
            text.TextChanged += (sender, args) => { text.Text = text.Text ?? ""; };
            text.Hint = text.Hint ?? "";
        }

        public void Include(CheckedTextView text)
        {
            text.TextChanged += (sender, args) => { text.Text = text.Text ?? ""; };
            text.Hint = text.Hint ?? "";
        }

        public void Include(CompoundButton cb)
        {
            cb.CheckedChange += (sender, args) => { cb.Checked = !cb.Checked; };
        }

        public void Include(SeekBar sb)
        {
            sb.ProgressChanged += (sender, args) => { sb.Progress = sb.Progress + 1; };
        }

        public void Include(Activity act)
        {
            act.Title = act.Title ?? "";
        }

        /// <summary>
        /// The formatted string is built and then discarded. Only the reads of the event-argument
        /// members count.
        /// </summary>
        public void Include(INotifyCollectionChanged changed)
        {
            changed.CollectionChanged += (s, e) =>
            {
                var test = string.Format("{0}{1}{2}{3}{4}", e.Action, e.NewItems, e.NewStartingIndex, e.OldItems, e.OldStartingIndex);
            };
        }

        /// <summary>
        /// On each CanExecuteChanged the command is run with a null parameter, but only if it
        /// reports that it can execute.
        /// </summary>
        public void Include(ICommand command)
        {
            command.CanExecuteChanged += (s, e) =>
            {
                if (command.CanExecute(null))
                    command.Execute(null);
            };
        }

        public void Include(MvxPropertyInjector injector)
        {
            injector = new MvxPropertyInjector();
        }

        public void Include(INotifyPropertyChanged changed)
        {
            changed.PropertyChanged += (sender, e) =>
            {
                var test = e.PropertyName;
            };
        }
    }

    public static class ViewExtensions
    {
        /// <summary>
        /// Searches depth first, in pre-order, and returns the first match. A matching child is
        /// returned before its own children are examined. Returns null when nothing matches or the
        /// parent has no children.
        /// </summary>
        public static TView FindView<TView>(this ViewGroup parent) where TView : class
        {
            for (int i = 0; i < parent.ChildCount; i++)
            {
                var child = parent.GetChildAt(i);
                if (child is TView)
                    return child as TView;
                if (child is ViewGroup)
                {
                    var found = FindView<TView>(child as ViewGroup);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike FindView, this visits every match. It does not descend into a child that already
        /// matches TView. For example, with TView = ViewGroup, only the top-level child groups get
        /// the action, not the groups nested inside them.
        /// </summary>
        public static void CascadeAllViews<TView>(this ViewGroup parent, Action<TView> action) where TView : class
        {
            for (int i = 0; i < parent.ChildCount; i++)
            {
                var child = parent.GetChildAt(i);
                if (child is TView)
                    action(child as TView);
                else if (child is ViewGroup)
                    CascadeAllViews<TView>(child as ViewGroup, action);
            }
        }
    }

    /// <summary>
    /// Binds a view-model property to the focus state of a CustomEditText. View is the binding
    /// target, typed as CustomEditText.
    /// </summary>
    public class HasFocusBinding : MvxPropertyInfoTargetBinding<CustomEditText>
    {
        public HasFocusBinding(object target, PropertyInfo targetPropertyInfo) : base(target, targetPropertyInfo)
        {
            View.FocusChange += View_FocusChange;
        }

        /// <summary>
        /// With two-way mode, focus changes on the view flow back to the view-model property.
        /// </summary>
        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        void View_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            FireValueChanged(e.HasFocus);
        }

        /// <summary>
        /// The base dispose runs first, then the FocusChange handler is removed, but only on
        /// explicit disposal, so the view no longer holds a reference to this binding.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
            if (isDisposing)
            {
                View.FocusChange -= View_FocusChange;
            }
        }
    }

    /// <summary>
    /// The ValueChanged event and its NumberPicker argument type show that StringPicker exposes the
    /// NumberPicker change event.
    /// </summary>
    public class StringPickerSelectedIndexBinding : MvxPropertyInfoTargetBinding<StringPicker>
    {
        public StringPickerSelectedIndexBinding(object target, PropertyInfo targetPropertyInfo) : base(target, targetPropertyInfo)
        {
            View.ValueChanged += View_ValueChanged;
        }

        private void View_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            // Reports the picker's new integer value as the selected index, taken straight from
            // the event arguments.
            FireValueChanged(e.NewVal);
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
            if (isDisposing)
            {
                View.ValueChanged -= View_ValueChanged;
            }
        }
    }

    /// <summary>
    /// Binds to the selected string rather than its position. Like the index binding, it defaults
    /// to two-way and unsubscribes on disposal.
    /// </summary>
    public class StringPickerSelectedStringBinding : MvxPropertyInfoTargetBinding<StringPicker>
    {
        public StringPickerSelectedStringBinding(object target, PropertyInfo targetPropertyInfo) : base(target, targetPropertyInfo)
        {
            View.ValueChanged += View_ValueChanged;
        }

        private void View_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            // Reads SelectedElement from the view after the change, instead of converting e.NewVal
            // here, so the string comes from the picker's own mapping.
            FireValueChanged(View.SelectedElement);
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
            if (isDisposing)
            {
                View.ValueChanged -= View_ValueChanged;
            }
        }
    }

    /// <summary>
    /// Derives from Java.Lang.Object because it implements a Java interface that the Android
    /// NumberPicker calls into.
    /// </summary>
    public class ValueToStringPickerFormatter : Java.Lang.Object, NumberPicker.IFormatter
    {
        public List<string> Values { get; set; }

        public ValueToStringPickerFormatter(List<string> values)
        {
            Values = values;
        }

        /// <summary>
        /// Returns the entry at position value. For example, with Values = ["a", "b"], Format(1)
        /// gives "b", while Format(2) or Format(-1) gives "".
        /// </summary>
        string NumberPicker.IFormatter.Format(int value)
        {
            if (Values != null && value >= 0 && value < Values.Count)
            {
                return Values[value];
            }

            // Also reached when Values is null, so the picker shows an empty label instead of a
            // failed lookup.
            return "";
        }
    }
}
