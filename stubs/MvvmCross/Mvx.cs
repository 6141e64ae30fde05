// Replacement of MvvmCross (Mvx, MvvmCross.IoC): the IoC container with constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        /// <summary>A setup (or a test) sets a new provider to start with an empty container.</summary>
        public static IMvxIoCProvider IoCProvider { get; set; } = new MvxIoCProvider();

        public static T Resolve<T>() where T : class => IoCProvider.Resolve<T>();

        public static void RegisterSingleton<T>(T instance) where T : class => IoCProvider.RegisterSingleton(instance);
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        T Resolve<T>() where T : class;

        /// <summary>Resolves only what is registered; false otherwise.</summary>
        bool TryResolve<T>(out T resolved) where T : class;

        void RegisterSingleton<T>(T instance) where T : class;

        void RegisterSingleton<T>(Func<T> constructor) where T : class;
    }

    public class MvxIoCProvider : IMvxIoCProvider
    {
        private readonly Dictionary<Type, Func<object>> registrations = new Dictionary<Type, Func<object>>();

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public bool TryResolve<T>(out T resolved) where T : class
        {
            Func<object> factory;
            lock (registrations)
            {
                registrations.TryGetValue(typeof(T), out factory);
            }
            resolved = (T)factory?.Invoke();
            return resolved != null;
        }

        public void RegisterSingleton<T>(T instance) where T : class => Register(typeof(T), () => instance);

        public void RegisterSingleton<T>(Func<T> constructor) where T : class
        {
            var lazy = new Lazy<T>(constructor);
            Register(typeof(T), () => lazy.Value);
        }

        private void Register(Type type, Func<object> factory)
        {
            lock (registrations)
            {
                registrations[type] = factory;
            }
        }

        /// <summary>Registered types come from their registration; other classes are built through their greediest public constructor.</summary>
        private object Resolve(Type type)
        {
            Func<object> factory;
            lock (registrations)
            {
                registrations.TryGetValue(type, out factory);
            }
            if (factory != null)
            {
                return factory();
            }

            var ctor = type.IsAbstract ? null : type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (ctor == null)
            {
                throw new InvalidOperationException($"Failed to resolve type {type.FullName}");
            }
            // Parameters are resolved recursively with no check for cycles, so a constructor chain
            // that leads back to its own type recurses without end; MvvmCross's container detects
            // such circular references by default and throws.
            var args = ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            return ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }
}
