/*
 * Registers the settings, session and catalog data adapters with a Windsor container when the
 * installer runs. Install delegates to one private method, which maps each adapter interface to
 * its concrete class as a singleton.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using garlaria.engine.data;
using garlaria.engine.data.catalog;
using garlaria.engine.data.sessions;
using garlaria.engine.data.settings;

namespace garlaria
{
    public class EngineComponentsInstaller : IWindsorInstaller
    {
        #region Public Methods

        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            this.InstallDatabaseAdapters(container);
        }

        #endregion Public Methods

        #region Private Methods

        private void InstallDatabaseAdapters(IWindsorContainer container)
        {
            Dependency.OnValue("databaseFileName", RepositoryFactory.DatabaseConnectionString);
            // Singleton lifestyle gives every resolver the same instance per container; the
            // adapters hold no per-instance state and all go through RepositoryFactory's shared
            // repository.
            container.Register(Component.For<IApplicationSettingsAdapter>().ImplementedBy<ApplicationSettingsAdapter>()
                .LifeStyle.Singleton);
            container.Register(Component.For<ISessionAdapter>().ImplementedBy<SessionAdapter>().LifeStyle.Singleton);
            container.Register(Component.For<ICatalogAdapter>().ImplementedBy<CatalogAdapter>().LifeStyle.Singleton);
        }

        #endregion Private Methods
    }
}
