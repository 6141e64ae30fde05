// Replacement of MvvmCross (Android part): data binding — binding contexts, fluent binding sets, target bindings and
// their factories. A binding carries view-model changes to the view (INotifyPropertyChanged along the source path) and
// view changes back to the view model where the target has a "<Property>Changed"/"<Property>Change" event or a
// registered two-way target binding.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;

namespace MvvmCross.Binding
{
    /// <summary>
    /// Only two modes are defined, while MvvmCross also has Default, OneTime and OneWayToSource.
    /// </summary>
    public enum MvxBindingMode { OneWay, TwoWay }

    internal sealed class MvxFullBinding : IDisposable
    {
        readonly object target;
        readonly PropertyInfo targetProperty;
        readonly string[] path;
        readonly IMvxValueConverter converter;
        readonly IMvxTargetBinding targetBinding;
        readonly EventInfo targetEvent;
        readonly Delegate targetHandler;
        readonly List<Action> unsubscribe = new List<Action>();
        object dataContext;
        bool updatingTarget;

        public MvxFullBinding(object target, string targetName, string sourcePath, IMvxValueConverter converter = null)
        {
            this.target = target;
            this.converter = converter;
            path = sourcePath.Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            targetProperty = target.GetType().GetProperty(targetName);
            if (targetProperty == null && target.GetType().GetEvent(targetName) is EventInfo command)
            {
                // An event target ("Click") runs the bound command.
                targetEvent = command;
                targetHandler = Delegate.CreateDelegate(targetEvent.EventHandlerType, this, typeof(MvxFullBinding).GetMethod(nameof(OnCommandEvent), BindingFlags.Instance | BindingFlags.NonPublic));
                targetEvent.AddEventHandler(target, targetHandler);
                return;
            }
            if (Mvx.IoCProvider.TryResolve(out IMvxTargetBindingFactoryRegistry registry) && registry.TryCreateBinding(target, targetName, out targetBinding))
            {
                if (targetBinding.DefaultMode == MvxBindingMode.TwoWay)
                    targetBinding.ValueChanged += (s, e) => UpdateSource(e.Value);
                return;
            }
            if (targetProperty == null) throw new ArgumentException($"{target.GetType().Name} has no property {targetName} to bind");
            targetEvent = target.GetType().GetEvent(targetName + "Changed") ?? target.GetType().GetEvent(targetName + "Change");
            if (targetEvent == null) return;
            targetHandler = Delegate.CreateDelegate(targetEvent.EventHandlerType, this, typeof(MvxFullBinding).GetMethod(nameof(OnTargetEvent), BindingFlags.Instance | BindingFlags.NonPublic));
            targetEvent.AddEventHandler(target, targetHandler);
        }

        public object DataContext
        {
            set
            {
                dataContext = value;
                Subscribe();
                UpdateTarget();
            }
        }

        void OnTargetEvent(object sender, EventArgs e) => UpdateSource(targetProperty.GetValue(target));

        void OnCommandEvent(object sender, EventArgs e)
        {
            var owner = Owner(out var property);
            if (owner != null && property.GetValue(owner) is System.Windows.Input.ICommand command && command.CanExecute(null))
                command.Execute(null);
        }

        // Listens to every object along the source path; a change anywhere re-subscribes and updates the target.
        void Subscribe()
        {
            unsubscribe.ForEach(u => u());
            unsubscribe.Clear();
            var source = dataContext;
            for (var i = 0; i < path.Length && source != null; i++)
            {
                if (source is INotifyPropertyChanged notifier)
                {
                    var name = path[i];
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                        {
                            Subscribe();
                            UpdateTarget();
                        }
                    };
                    notifier.PropertyChanged += handler;
                    unsubscribe.Add(() => notifier.PropertyChanged -= handler);
                }
                source = i < path.Length - 1 ? source.GetType().GetProperty(path[i])?.GetValue(source) : null;
            }
        }

        // The object holding the last property of the path, or null while the path is broken.
        object Owner(out PropertyInfo property)
        {
            var owner = dataContext;
            for (var i = 0; i < path.Length - 1 && owner != null; i++)
                owner = owner.GetType().GetProperty(path[i])?.GetValue(owner);
            property = owner?.GetType().GetProperty(path[path.Length - 1]);
            return property == null ? null : owner;
        }

        void UpdateTarget()
        {
            var owner = Owner(out var property);
            if (owner == null || targetProperty == null && targetBinding == null) return;
            var targetType = targetBinding?.TargetValueType ?? targetProperty.PropertyType;
            object value;
            try { value = property.GetValue(owner); }
            catch (TargetInvocationException) { return; } // a source getter that throws leaves the target unset
            // The converter parameter is always null here, unlike MvvmCross, which passes the
            // binding's ConverterParameter.
            if (converter != null) value = converter.Convert(value, targetType, null, CultureInfo.CurrentUICulture);
            updatingTarget = true;
            try
            {
                value = Coerce(value, targetType);
                if (targetBinding != null) targetBinding.SetValue(value);
                else targetProperty.SetValue(target, value);
            }
            finally
            {
                updatingTarget = false;
            }
        }

        void UpdateSource(object value)
        {
            // Any converter stops target-to-source updates because ConvertBack is never called,
            // while MvvmCross calls ConvertBack to carry the view's value back.
            if (updatingTarget || converter != null) return;
            var owner = Owner(out var property);
            if (owner == null || !property.CanWrite) return;
            try { property.SetValue(owner, Coerce(value, property.PropertyType)); }
            catch (Exception e) when (e is FormatException || e is OverflowException) { } // text that is no number leaves the source as it was
        }

        static object Coerce(object value, Type type)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (type == typeof(string)) return value.ToString();
            return value is IConvertible ? Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.CurrentCulture) : value;
        }

        public void Dispose()
        {
            unsubscribe.ForEach(u => u());
            unsubscribe.Clear();
            targetEvent?.RemoveEventHandler(target, targetHandler);
            targetBinding?.Dispose();
        }
    }
}

namespace MvvmCross.Binding.BindingContext
{
    using MvvmCross.Binding;

    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    /// <summary>Holds the bindings made against it; a new DataContext rebinds them all.</summary>
    public class MvxBindingContext : IMvxBindingContext
    {
        readonly List<MvxFullBinding> bindings = new List<MvxFullBinding>();
        object dataContext;

        public object DataContext
        {
            get => dataContext;
            set
            {
                dataContext = value;
                bindings.ForEach(b => b.DataContext = value);
            }
        }

        internal void ClearAllBindings()
        {
            bindings.ForEach(b => b.Dispose());
            bindings.Clear();
        }

        internal void RegisterBinding(MvxFullBinding binding)
        {
            bindings.Add(binding);
            binding.DataContext = dataContext;
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwningTarget, TSource> CreateBindingSet<TOwningTarget, TSource>(this TOwningTarget owner)
            where TOwningTarget : class, IMvxBindingContextOwner
            => new MvxFluentBindingDescriptionSet<TOwningTarget, TSource>(owner);
    }

    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> where TOwningTarget : class, IMvxBindingContextOwner
    {
        readonly TOwningTarget owner;
        readonly List<IFluentBinding> descriptions = new List<IFluentBinding>();

        internal MvxFluentBindingDescriptionSet(TOwningTarget owner) { this.owner = owner; }

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget) where TChildTarget : class
        {
            var description = new MvxFluentBindingDescription<TChildTarget, TSource>(childTarget);
            descriptions.Add(description);
            return description;
        }

        public void Apply()
        {
            foreach (var d in descriptions)
                ((MvxBindingContext)owner.BindingContext).RegisterBinding(d.Create());
        }
    }

    internal interface IFluentBinding
    {
        MvxFullBinding Create();
    }

    public class MvxFluentBindingDescription<TTarget, TSource> : IFluentBinding where TTarget : class
    {
        readonly TTarget target;
        string targetName;
        string sourcePath;

        internal MvxFluentBindingDescription(TTarget target) { this.target = target; }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetPropertyPath)
        {
            targetName = Path(targetPropertyPath.Body);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(string targetPropertyName)
        {
            targetName = targetPropertyName;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourcePropertyPath)
        {
            sourcePath = Path(sourcePropertyPath.Body);
            return this;
        }

        /// <summary>
        /// No converter or mode can be given, as the description has only For and To, while
        /// MvvmCross's also offers WithConversion, TwoWay and OneTime.
        /// </summary>
        MvxFullBinding IFluentBinding.Create() => new MvxFullBinding(target, targetName, sourcePath);

        // x => x.A.B (boxed or not) gives "A.B".
        static string Path(Expression body)
        {
            var names = new List<string>();
            if (body is UnaryExpression { NodeType: ExpressionType.Convert } convert) body = convert.Operand;
            for (; body is MemberExpression member; body = member.Expression) names.Insert(0, member.Member.Name);
            return string.Join(".", names);
        }
    }
}

namespace MvvmCross.Binding.Bindings.Target
{
    using MvvmCross.Binding;

    public class MvxTargetChangedEventArgs : EventArgs
    {
        public MvxTargetChangedEventArgs(object value) { Value = value; }
        public object Value { get; }
    }

    public interface IMvxTargetBinding : IDisposable
    {
        Type TargetValueType { get; }
        MvxBindingMode DefaultMode { get; }
        void SetValue(object value);
        event EventHandler<MvxTargetChangedEventArgs> ValueChanged;
    }

    /// <summary>Sets a property of the target; subclasses report the view's own changes with FireValueChanged.</summary>
    public class MvxPropertyInfoTargetBinding : IMvxTargetBinding
    {
        public MvxPropertyInfoTargetBinding(object target, PropertyInfo targetPropertyInfo)
        {
            Target = target;
            TargetPropertyInfo = targetPropertyInfo;
        }

        protected object Target { get; }
        protected PropertyInfo TargetPropertyInfo { get; }
        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
        public virtual Type TargetValueType => TargetPropertyInfo.PropertyType;
        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        public virtual void SetValue(object value) => TargetPropertyInfo.SetValue(Target, value);

        protected void FireValueChanged(object newValue) => ValueChanged?.Invoke(this, new MvxTargetChangedEventArgs(newValue));

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }

    public class MvxPropertyInfoTargetBinding<TView> : MvxPropertyInfoTargetBinding where TView : class
    {
        public MvxPropertyInfoTargetBinding(object target, PropertyInfo targetPropertyInfo) : base(target, targetPropertyInfo)
        {
        }

        protected TView View => Target as TView;
    }
}

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxPluginTargetBindingFactory
    {
        /// <summary>Null when the target or property is not the factory's.</summary>
        IMvxTargetBinding CreateBinding(object target, string targetName);
    }

    public interface IMvxTargetBindingFactoryRegistry
    {
        void RegisterFactory(IMvxPluginTargetBindingFactory factory);
        bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding);
    }

    /// <summary>The first registered factory that takes the target and property makes its binding.</summary>
    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        readonly List<IMvxPluginTargetBindingFactory> factories = new List<IMvxPluginTargetBindingFactory>();

        public void RegisterFactory(IMvxPluginTargetBindingFactory factory) => factories.Add(factory);

        public bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding)
        {
            binding = factories.Select(f => f.CreateBinding(target, targetName)).FirstOrDefault(b => b != null);
            return binding != null;
        }
    }

    /// <summary>Makes a bindingType(target, PropertyInfo) for the property targetName of targetType instances.</summary>
    public class MvxSimplePropertyInfoTargetBindingFactory : IMvxPluginTargetBindingFactory
    {
        readonly Type bindingType;
        readonly Type targetType;
        readonly string targetName;

        public MvxSimplePropertyInfoTargetBindingFactory(Type bindingType, Type targetType, string targetName)
        {
            this.bindingType = bindingType;
            this.targetType = targetType;
            this.targetName = targetName;
        }

        public IMvxTargetBinding CreateBinding(object target, string targetName) =>
            targetName == this.targetName && targetType.IsInstanceOfType(target)
                ? (IMvxTargetBinding)Activator.CreateInstance(bindingType, target, target.GetType().GetProperty(targetName))
                : null;
    }
}

namespace MvvmCross.IoC
{
    /// <summary>Named by the app only so the linker keeps it; nothing is injected through it.</summary>
    public class MvxPropertyInjector
    {
    }
}
