// Replacement of MvvmCross (Android part): binding on Android — binding contexts that inflate layouts and apply their
// MvxBind attributes ("Target Path; Target2 Converter(Path2)") against the DataContext, the view factory, adapters,
// the Mvx widgets the app derives from and the ImageView "Bitmap" target.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Android.Content;
using Bitmap = Android.Graphics.Bitmap;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Converters;
using MvvmCross.Platforms.Android.Binding.Views;

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        IMvxLayoutInflaterHolder LayoutInflaterHolder { get; set; }
        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot);
    }

    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        const string ResAuto = "http://schemas.android.com/apk/res-auto";
        /// <summary>
        /// Takes only a target with a dotted path or with Converter(path). Other MvvmCross syntax,
        /// such as ConverterParameter, FallbackValue or Mode, fails the match and throws.
        /// </summary>
        static readonly Regex Description = new Regex(@"^(\w+)\s+(?:(\w+)\(\s*([\w.]+)\s*\)|([\w.]+))$");
        readonly Context context;

        public MvxAndroidBindingContext(Context droidContext, IMvxLayoutInflaterHolder layoutInflaterHolder, object source = null)
        {
            context = droidContext;
            LayoutInflaterHolder = layoutInflaterHolder;
            DataContext = source;
        }

        public IMvxLayoutInflaterHolder LayoutInflaterHolder { get; set; }

        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot)
        {
            var inflater = new BindingLayoutInflater(LayoutInflaterHolder?.LayoutInflater?.Context ?? context);
            var view = inflater.Inflate(resourceId, viewGroup, attachToRoot);
            Mvx.IoCProvider.TryResolve(out MvxValueConverterLookup converters);
            foreach (var (target, text) in inflater.Found)
                foreach (var part in text.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    var m = Description.Match(part);
                    if (!m.Success) throw new FormatException($"MvxBind \"{part}\" is not \"Target Path\" or \"Target Converter(Path)\"");
                    var converter = m.Groups[2].Success ? converters?.Find(m.Groups[2].Value) ?? throw new KeyNotFoundException("Converter " + m.Groups[2].Value) : null;
                    RegisterBinding(new MvxFullBinding(target, m.Groups[1].Value, m.Groups[2].Success ? m.Groups[3].Value : m.Groups[4].Value, converter));
                }
            return view;
        }

        // Notes each view that carries an MvxBind attribute while the host inflates the layout.
        sealed class BindingLayoutInflater : LayoutInflater
        {
            internal readonly List<(View, string)> Found = new List<(View, string)>();

            public BindingLayoutInflater(Context context) : base(context)
            {
            }

            public override View OnCreateView(Context context, View parent, string name, IAttributeSet attrs)
            {
                var view = base.OnCreateView(context, parent, name, attrs);
                if (attrs?.GetAttributeValue(ResAuto, "MvxBind") is string text) Found.Add((view, text));
                return view;
            }
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup, bool attachToRoot = false)
            => ((IMvxAndroidBindingContext)owner.BindingContext).BindingInflate(resourceId, viewGroup, attachToRoot);
    }
}

namespace MvvmCross.Converters
{
    // The value converters of the setup's ValueConverterAssemblies by name ("BoolToVisibilityConverter" is
    // "BoolToVisibility"), made when first used.
    internal sealed class MvxValueConverterLookup
    {
        readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        readonly Dictionary<string, IMvxValueConverter> made = new Dictionary<string, IMvxValueConverter>();

        public MvxValueConverterLookup(IEnumerable<Assembly> assemblies)
        {
            foreach (var type in assemblies.Distinct().SelectMany(a => a.GetExportedTypes()))
                if (!type.IsAbstract && typeof(IMvxValueConverter).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                    types[Regex.Replace(type.Name, "(Value)?Converter$", "")] = type;
        }

        public IMvxValueConverter Find(string name)
        {
            lock (made)
            {
                if (!made.TryGetValue(name, out var converter) && types.TryGetValue(name, out var type))
                    made[name] = converter = (IMvxValueConverter)Activator.CreateInstance(type);
                return converter;
            }
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding.Binders
{
    public class MvxAndroidViewFactory
    {
        /// <summary>Creates the view a layout tag names, as the host's inflater does.</summary>
        public virtual View CreateView(View parent, string name, Context context, IAttributeSet attrs)
            => LayoutInflater.From(context).OnCreateView(context, parent, name, attrs);
    }
}

namespace MvvmCross.Platforms.Android.Binding.Views
{
    using MvvmCross.Platforms.Android.Binding.BindingContext;

    public interface IMvxLayoutInflaterHolder
    {
        LayoutInflater LayoutInflater { get; }
    }

    public interface IMvxAdapter
    {
        IEnumerable ItemsSource { get; set; }
    }

    public interface IMvxAdapterWithChangedEvent : IMvxAdapter
    {
    }

    /// <summary>Inflates an item template bound to the item.</summary>
    public class MvxAdapter : Java.Lang.Object, IMvxAdapter
    {
        public MvxAdapter(Context context, IMvxAndroidBindingContext bindingContext)
        {
            Context = context;
            BindingContext = bindingContext;
        }

        protected Context Context { get; }
        protected IMvxAndroidBindingContext BindingContext { get; }
        /// <summary>
        /// This class is no Android adapter and has no Count or GetView, unlike MvvmCross's
        /// MvxAdapter, which is a BaseAdapter.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }

        /// <summary>
        /// The convertView is never reused, so each call inflates and binds a new view, while
        /// MvvmCross reuses a view it made before.
        /// </summary>
        protected virtual View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            => new MvxAndroidBindingContext(Context, BindingContext.LayoutInflaterHolder, dataContext).BindingInflate(templateId, parent, false);
    }

    /// <summary>One row per item of ItemsSource, made from MvxItemTemplate and bound to its item; a tapped row runs ItemClick with it.</summary>
    public class MvxListView : LinearLayout
    {
        readonly int templateId;
        IEnumerable itemsSource;

        public MvxListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var template = attrs?.GetAttributeValue(null, "MvxItemTemplate");
            templateId = template == null ? 0 : context.Resources.GetIdentifier(template.Substring(template.IndexOf('/') + 1), "layout", null);
        }

        public ICommand ItemClick { get; set; }

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= Refill;
                itemsSource = value;
                if (value is INotifyCollectionChanged changing) changing.CollectionChanged += Refill;
                Refill(null, null);
            }
        }

        /// <summary>
        /// Any collection change rebuilds every row, while MvvmCross's MvxListView is a ListView
        /// whose adapter reuses rows.
        /// </summary>
        void Refill(object sender, NotifyCollectionChangedEventArgs e)
        {
            RemoveAllViews();
            foreach (var item in itemsSource ?? Array.Empty<object>())
            {
                var row = new MvxAndroidBindingContext(Context, null, item).BindingInflate(templateId, this, false);
                row.Click += (s, a) => { if (ItemClick?.CanExecute(item) == true) ItemClick.Execute(item); };
                AddView(row);
            }
        }
    }

    public class MvxSpinner : Spinner
    {
        /// <summary>
        /// Leaves Adapter null, while MvvmCross's MvxSpinner makes its own MvxAdapter when none is
        /// given.
        /// </summary>
        public MvxSpinner(Context context, IAttributeSet attrs) : this(context, attrs, null)
        {
        }

        public MvxSpinner(Context context, IAttributeSet attrs, IMvxAdapter adapter) : base(context, attrs)
        {
            Adapter = adapter;
        }

        protected MvxSpinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public IMvxAdapter Adapter { get; }
    }

    public class MvxRadioGroup : RadioGroup
    {
        public MvxRadioGroup(Context context, IAttributeSet attrs) : this(context, attrs, null)
        {
        }

        public MvxRadioGroup(Context context, IAttributeSet attrs, IMvxAdapterWithChangedEvent adapter) : base(context, attrs)
        {
            Adapter = adapter;
        }

        protected MvxRadioGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public IMvxAdapterWithChangedEvent Adapter { get; }
        /// <summary>
        /// Only stores the sequence, so no radio buttons are made from it, unlike MvvmCross, where
        /// the adapter adds one per item.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }
    }
}

namespace MvvmCross.Platforms.Android.Binding.Target
{
    using MvvmCross.Binding.Bindings.Target;

    /// <summary>"Bitmap" of an ImageView: shows the bound bitmap.</summary>
    public class MvxImageViewBitmapTargetBinding : MvxPropertyInfoTargetBinding<ImageView>
    {
        public MvxImageViewBitmapTargetBinding(object target, PropertyInfo targetPropertyInfo) : base(target, targetPropertyInfo)
        {
        }

        public override Type TargetValueType => typeof(Bitmap);

        public override void SetValue(object value) => View.SetImageBitmap((Bitmap)value);
    }
}

namespace MvvmCross.DroidX.RecyclerView
{
    public class MvxRecyclerView : AndroidX.RecyclerView.Widget.RecyclerView
    {
        /// <summary>
        /// Has no ItemsSource, ItemTemplateId or adapter, which MvvmCross's MvxRecyclerView
        /// provides.
        /// </summary>
        public MvxRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
