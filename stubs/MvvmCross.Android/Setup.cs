// Replacement of MvvmCross (Android part): the setup that builds the IoC container, the app and the Android services,
// and the dispatcher that runs view-model notifications on the host's main loop.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.OS;
using MvvmCross.Base;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Core
{
    public abstract class MvxAndroidSetup
    {
        public Context ApplicationContext { get; private set; }

        /// <summary>
        /// Starts from an empty IoC container: registers navigation, main-thread dispatching, the view presenter and the
        /// target-binding registry, creates and initialises the app, then adds the app's target bindings and converters.
        /// The app start (IMvxAppStart) is left to the caller.
        /// </summary>
        public virtual void Initialize(Context applicationContext = null)
        {
            ApplicationContext = applicationContext ?? global::Android.App.Application.Context;
            var ioc = Mvx.IoCProvider = new MvxIoCProvider();
            ioc.RegisterSingleton<IMvxMainThreadDispatcher>(new MvxAndroidMainThreadDispatcher());
            ioc.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService());
            ioc.RegisterSingleton<IMvxViewPresenter>(new MvxAndroidViewPresenter(AndroidViewAssemblies, ApplicationContext));
            var registry = new MvxTargetBindingFactoryRegistry();
            ioc.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(registry);

            var app = CreateApp();
            app.Initialize();
            ioc.RegisterSingleton(app);
            FillTargetFactories(registry);
            ioc.RegisterSingleton(new MvxValueConverterLookup(ValueConverterAssemblies));
            if (!ioc.TryResolve(out IMvxMessenger _)) ioc.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
        }

        protected abstract IMvxApplication CreateApp();

        /// <summary>The app adds its target bindings, then calls this for MvvmCross's own (ImageView "Bitmap").</summary>
        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterFactory(new MvxSimplePropertyInfoTargetBindingFactory(typeof(MvvmCross.Platforms.Android.Binding.Target.MvxImageViewBitmapTargetBinding), typeof(global::Android.Widget.ImageView), "Bitmap"));
        }

        protected virtual IEnumerable<Assembly> ValueConverterAssemblies => new[] { GetType().Assembly };

        /// <summary>Where the presenter looks for the activity of a view model.</summary>
        protected virtual IEnumerable<Assembly> AndroidViewAssemblies => new[] { GetType().Assembly };
    }

    public abstract class MvxAndroidSetup<TApplication> : MvxAndroidSetup where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp() => new TApplication();
    }

    // Runs inline on the main loop's thread, otherwise posts to the loop.
    internal sealed class MvxAndroidMainThreadDispatcher : IMvxMainThreadDispatcher
    {
        public void RequestMainThreadAction(Action action)
        {
            if (Looper.MyLooper() == Looper.MainLooper) action();
            else new Handler(Looper.MainLooper).Post(action);
        }
    }
}
