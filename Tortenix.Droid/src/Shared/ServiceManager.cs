/*
 * Registers one singleton per service interface in the MvvmCross IoC container, through the shared
 * ServiceManager instance. RegisterSingleton with a factory builds the object on the first Resolve
 * of its interface, and later resolves get that same object. Anything that resolves one of these
 * interfaces before RegisterServices has run finds no registration.
 */
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.PictureChooser;
using MvvmCross.Plugin.PictureChooser.Platforms.Android;
using Tortenix.Core.Services;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Droid.Services;
using Tortenix.Services.DataService;
using Tortenix.Shared.Services;

namespace Tortenix.Shared
{
    /// <summary>
    /// Registers the app's services in the IoC container, each before the services whose
    /// constructors resolve it.
    /// </summary>
    public sealed class ServiceManager
    {
        /// <summary>
        /// Created once with the class, so every caller uses the same instance, and that instance
        /// holds no state of its own.
        /// </summary>
        public static ServiceManager Instance { get; } = new ServiceManager();

        public void RegisterServices()
        {
            var ioc = Mvx.IoCProvider;
            ioc.RegisterSingleton<IExceptionHandler>(() => new ExceptionHandler());
            ioc.RegisterSingleton<ISessionService>(() => new SessionService());
            ioc.RegisterSingleton<IFileService>(() => new FileService());
            ioc.RegisterSingleton<ISQLiteService>(() => new SQLiteService());
            ioc.RegisterSingleton<IAppService>(() => new AppService());
            ioc.RegisterSingleton<IDeviceService>(() => new DeviceService());
            // Every service that resolves IMvxMessenger gets this one hub, so they publish and
            // subscribe on the same messenger.
            ioc.RegisterSingleton<IMvxMessenger>(() => new MvxMessengerHub());
            ioc.RegisterSingleton<IDatabaseService>(() => new DBManager());
            ioc.RegisterSingleton<ISyncClientService>(() => new SyncRestClientService());
            ioc.RegisterSingleton<ISyncManagerService>(() => new SyncManagerService());
            ioc.RegisterSingleton<IExcelParserService>(() => new FlexCelExcelParserService());
            ioc.RegisterSingleton<ISearchService>(() => new SearchService());
            ioc.RegisterSingleton<IDataService>(() => new DataService());
            ioc.RegisterSingleton<IExcelLoaderService>(() => new ExcelLoaderService());
            ioc.RegisterSingleton<IShareService>(() => new AndroidShareService());
            ioc.RegisterSingleton<IEnsureSavedInGalery>(() => new EnsureSavedServiceAndroid());
            ioc.RegisterSingleton<IMvxPictureChooserTask>(() => new MvxPictureChooserTask());
        }
    }
}
