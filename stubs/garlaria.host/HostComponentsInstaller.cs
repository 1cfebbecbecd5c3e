// Stand-in for the desktop shell that the Windows and macOS apps provide (this machine has neither):
// registers the native methods, idle monitor, notifications and tray icon below. ApplicationEngine's
// scan of the garlaria.* assemblies beside the program finds this installer.
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using garlaria.client.common;
using garlaria.engine;
using garlaria.engine.monitors.idle;

namespace garlaria.host
{
    public class HostComponentsInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(Component.For<INativeMethods>().ImplementedBy<NativeMethods>().LifeStyle.Singleton);
            container.Register(Component.For<IIdleMonitor>().ImplementedBy<IdleMonitor>().LifeStyle.Singleton);
            container.Register(Component.For<ISystemNotification>().ImplementedBy<SystemNotification>().LifeStyle.Singleton);
            container.Register(Component.For<IApplicationNativeUI>().ImplementedBy<ApplicationNativeUI>().LifeStyle.Singleton);
        }
    }
}
