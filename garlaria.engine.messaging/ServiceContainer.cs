/*
 * Holds one lazily created Windsor container and registers handler types or instances under every
 * closed IEventHandler<> interface they implement plus their own type. MessageBus then finds them
 * through ResolveAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.MicroKernel.Registration;
using Castle.Windsor;

namespace garlaria.engine.messaging
{
    public static class ServiceContainer
    {
        private static WindsorContainer container;

        public static WindsorContainer Instance
        {
            get
            {
                if (container == null)
                {
                    container = new WindsorContainer();
                }
                return container;
            }
        }


        /// <summary>
        /// Registers on the container passed in, which need not be Instance.
        /// </summary>
        public static void RegisterEventHandlerType(IWindsorContainer container, Type concreteType, Type defaultInterface = null)
        {
            // For a class implementing IEventHandler<A> and IEventHandler<B>, the services are
            // IEventHandler<A>, IEventHandler<B> and the class itself, so it can also be resolved
            // directly.
            IEnumerable<Type> implementedInterfaces = concreteType.GetInterfaces().Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IEventHandler<>)).Union(new Type[] { concreteType });

            if (defaultInterface != null)
            {
                // Union drops the default interface if it is already in the list.
                implementedInterfaces = implementedInterfaces.Union(new Type[] { defaultInterface });
            }


            container.Register(
                Component
                .For(implementedInterfaces)
                .ImplementedBy(concreteType)
                .LifeStyle.Singleton
                );
        }

        public static void RegisterEventHandlerType<T>(T instance) where T : class
        {
            // The runtime type is used rather than T, so interfaces declared on a derived class
            // are found.
            Type instanceType = instance.GetType();
            IEnumerable<Type> implementedInterfaces = instanceType.GetInterfaces().Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IEventHandler<>)).Union(new Type[] { instanceType });

            // The given object is registered on the shared container, so ResolveAll returns that
            // same instance.
            Instance.Register(
                Component
                .For(implementedInterfaces)
                .Instance(instance)
                );
        }
    }
}
