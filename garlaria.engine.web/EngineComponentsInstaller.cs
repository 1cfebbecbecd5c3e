/*
 * A Windsor installer that registers SocketEventSource with the container as an event handler
 * type, so the engine's events can reach the web socket layer. Install performs only that one
 * registration, through InstallWebServerComponents.
 */
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using garlaria.engine.files;
using garlaria.engine.messaging;
using garlaria.engine.web;

namespace garlaria
{
    public class EngineComponentsInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            InstallWebServerComponents(container);
        }

        private void InstallWebServerComponents(IWindsorContainer container)
        {
            ServiceContainer.RegisterEventHandlerType(container, typeof(SocketEventSource), null);
        }
    }
}
