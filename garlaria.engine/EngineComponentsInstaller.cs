/*
 * Wires the engine's services into a Castle Windsor container. Install first registers the API
 * client and authentication as singletons, then the game catalog, then a process helper chosen by
 * the running OS, then transient drive and system-info providers. Last, it hands the session
 * submission queue, scanning engine, user catalog, gameplay monitor, status engine, settings
 * manager, catalog fetcher and file monitor to ServiceContainer.RegisterEventHandlerType. Some of
 * these are passed with a service interface and some with only their concrete type.
 */
using System.Runtime.InteropServices;

using garlaria.engine.api;
using garlaria.engine.authentication;
using garlaria.engine.catalog;
using garlaria.engine.config;
using garlaria.engine.data.sessions;
using garlaria.engine.files;
using garlaria.engine.monitors.files;
using garlaria.engine.monitors.gameplay;
using garlaria.engine.monitors.idle;
using garlaria.engine.monitors.process;
using garlaria.engine.scanning;
using garlaria.engine.sessions.submission;
using garlaria.engine.status;
using garlaria.engine.system;

using Castle.Core;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using garlaria.engine.messaging;
using garlaria.engine.settings;

namespace garlaria
{
    public class EngineComponentsInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            InstallServer(container);

            container.Register(Component.For<IGameCatalog>().ImplementedBy<Catalog>().LifeStyle.Singleton);

            // Linux shares the Windows process helper below. On any other platform this installer
            // registers no IProcessHelper at all.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                container.Register(Component.For<IProcessHelper>().ImplementedBy<OSXProcessHelper>().LifeStyle.Transient);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                container.Register(Component.For<IProcessHelper>().ImplementedBy<WindowsProcessHelper>().LifeStyle.Transient);
            }

            // Transient lifestyle means Windsor builds a new instance on every resolve, unlike the
            // singletons registered above.
            container.Register(Component.For<IMonitoredDrives>().ImplementedBy<MonitoredDrives>().LifeStyle.Transient);
            container.Register(Component.For<ISystemInfoProvider>().ImplementedBy<SystemInfoProvider>().LifeStyle.Transient);

            // We can register event handlers for worker blocks here so they're connected to the message bus
            ServiceContainer.RegisterEventHandlerType(container, typeof(SessionSubmissionQueue), typeof(ISessionSubmissionQueue));
            ServiceContainer.RegisterEventHandlerType(container, typeof(ScanningEngine), typeof(IScanningEngine));
            ServiceContainer.RegisterEventHandlerType(container, typeof(UserGameCatalog));
            ServiceContainer.RegisterEventHandlerType(container, typeof(GameplayMonitor), typeof(IGameplayMonitor));
            ServiceContainer.RegisterEventHandlerType(container, typeof(SystemStatusEngine), typeof(ISystemStatusEngine));
            ServiceContainer.RegisterEventHandlerType(container, typeof(SystemSettingsManager), typeof(ISystemSettingsManager));
            ServiceContainer.RegisterEventHandlerType(container, typeof(CatalogFetcher));
            ServiceContainer.RegisterEventHandlerType(container, typeof(FileMonitor));
        }

        private void InstallServer(IWindsorContainer container)
        {
            // Configuration.ApiServer is read when this line runs and fills the Server constructor
            // parameter named baseUrl. Windsor matches the dependency by that parameter name, so
            // renaming the parameter breaks this wiring.
            var baseUrlDependency = Castle.MicroKernel.Registration.Dependency.OnValue("baseUrl", Configuration.ApiServer);
            container.Register(Component.For<IApi>().ImplementedBy<Server>().DependsOn(baseUrlDependency).LifeStyle.Singleton);
            container.Register(Component.For<IAuthentication>().ImplementedBy<Authentication>().LifeStyle.Singleton);
        }
    }
}
