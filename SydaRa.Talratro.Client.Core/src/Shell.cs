/*
 * Builds the TinyIoC container the client core runs on. Start, under a lock and guarded by
 * IsInitialized, registers the core services, repositories, operations and managers as singletons,
 * then lets the caller add the platform's registrations. It exposes the container through
 * CommonServiceLocator and then starts the push and operation managers. Because the platform
 * callback runs after the core registrations, a platform registration for the same interface and
 * name replaces the core one in TinyIoC. LoggingService moves from the stub to the platform's
 * logger only when one is registered.
 */
using System;
using CommonServiceLocator;
using SydaRa.Talratro.Client.Core.Crosscutting.Logging;
using SydaRa.Talratro.Client.Core.Crosscutting.Logging.Interfaces;
using SydaRa.Talratro.Client.Core.DataAccess;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using SydaRa.Talratro.Client.Core.OperationManagement;
using SydaRa.Talratro.Client.Core.OperationManagement.Interfaces;
using SydaRa.Talratro.Client.Core.PushNotification;
using SydaRa.Talratro.Client.Core.PushNotification.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;
using TinyIoC;

namespace SydaRa.Talratro.Client.Core
{
    /// <summary>
    /// Starts the core once: registers its classes and then the platform's, points the service
    /// locator at the container, and starts the push manager and the operation manager.
    /// </summary>
    public static class Shell
    {
        /// <summary>
        /// Serializes concurrent Start calls, so only one of them builds and starts a container.
        /// </summary>
        private static readonly object SyncObject = new object();

        private static ILoggingService loggingService = new StubLoggingService();

        /// <summary>
        /// Set only after both managers have started. If any earlier step throws, it stays false,
        /// and a later Start builds everything again in a new container.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// The silent stub until the platform registers an ILoggingService.
        /// </summary>
        public static ILoggingService LoggingService
        {
            get { return loggingService; }
        }

        public static void Start(Action<TinyIoCContainer> registerPlatform)
        {
            lock (SyncObject)
            {
                if (IsInitialized)
                {
                    return;
                }

                var container = new TinyIoCContainer();
                container.Register<ISerializationManager, SerializationManager>().AsSingleton();
                container.Register<INetworkStateManager, NetworkStateManager>().AsSingleton();
                container.Register<IServerDateProvider, ServerDateProvider>().AsSingleton();
                container.Register<IFlightsService, FlightsService>().AsSingleton();
                container.Register<IHotelService, HotelService>().AsSingleton();
                container.Register<ITaxiService, TaxiService>().AsSingleton();
                container.Register<IPushNotificationService, PushNotificationService>().AsSingleton();
                container.Register<IAzureFileDownloadService, AzureFileDownloadService>().AsSingleton();
                container.Register<IFlightsRepository, FlightsRepository>().AsSingleton();
                container.Register<IHotelRepository, HotelRepository>().AsSingleton();
                container.Register<ITaxiRepository, TaxiRepository>().AsSingleton();
                container.Register<IBannerRepository, BannerRepository>().AsSingleton();
                container.Register<ILocalSiteRepository, LocalSiteRepository>().AsSingleton();
                container.Register<IFavoritesRepository, FavoritesRepository>().AsSingleton();
                container.Register<IPushNotificationManager, PushNotificationManager>().AsSingleton();
                // Each IOperation gets its own name because TinyIoC keeps one registration per
                // interface and name; a second unnamed IOperation would replace the first.
                container.Register<IOperation, FavoritesOperation>("FavoritesOperation").AsSingleton();
                container.Register<IOperation, HotelOperation>("HotelOperation").AsSingleton();
                container.Register<IOperation, TaxiOperation>("TaxiOperation").AsSingleton();
                container.Register<IOperation, FlightsDashboardOperation>("FlightsDashboardOperation").AsSingleton();
                container.Register<IOperation, BannerOperation>("BannerOperation").AsSingleton();
                container.Register<IOperationManager, DefaultOperationManager>().AsSingleton();

                // A null registerPlatform throws here, after the core registrations but before the
                // locator is set.
                registerPlatform(container);

                var locator = new TinyIoCServiceLocator(container);
                // Set before the managers are resolved and started, so code they run during Start
                // already finds ServiceLocator.Current.
                ServiceLocator.SetLocatorProvider(() => locator);

                if (container.CanResolve(typeof(ILoggingService)))
                {
                    loggingService = container.Resolve<ILoggingService>();
                }

                // Resolving creates these singletons and their dependencies for the first time, so
                // a constructor failure surfaces here, before IsInitialized is set.
                container.Resolve<IPushNotificationManager>().Start();
                container.Resolve<IOperationManager>().Start();
                IsInitialized = true;
            }
        }
    }
}
