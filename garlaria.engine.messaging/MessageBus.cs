/*
 * Delivers a message to each IEventHandler<T> resolved from the shared ServiceContainer, skipping
 * the sender, and installs itself in Windsor as the singleton IMessageBus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.MicroKernel.Registration;

namespace garlaria.engine.messaging
{
    public class MessageBus : IMessageBus, IWindsorInstaller
    {
        public void SendMessage<T>(T message, object sender = null) where T : EventArgs
        {
            // Handlers are looked up on every send, so handlers registered later still receive
            // messages.
            List<IEventHandler<T>> handlers = ServiceContainer.Instance.ResolveAll<IEventHandler<T>>().ToList();

            if (sender != null)
            {
                // Reference comparison removes the sender, so a handler that publishes its own
                // message type does not receive it back.
                handlers = handlers.Where(x => x != sender).ToList();
            }

            foreach (IEventHandler<T> handler in handlers)
            {
                handler.HandleMessage(message);
            }
        }


        /// <summary>
        /// Windsor calls this when the installer is applied to a container.
        /// </summary>
        public void Install(Castle.Windsor.IWindsorContainer container, Castle.MicroKernel.SubSystems.Configuration.IConfigurationStore store)
        {
            container.Register(       
                Component.For<IMessageBus>()
                    .ImplementedBy<MessageBus>()
                    .LifestyleSingleton()
            );
        }
    }
}
