/*
 * Starts and stops the client's background engine. The static constructor points Serilog's global
 * logger at a shared file, with a switch controlling the level of "garlaria" sources. Initialize
 * runs each startup step on a pool thread and waits for it before the next: container setup,
 * credentials, tray icon, settings, web server, catalog, session reconciliation, then monitors and
 * scanning. Every later step resolves its services from ServiceContainer, so container setup must
 * come first. CleanUp stops those services, closes the repository and then releases and disposes
 * the container, while subclasses supply the splash and native cleanup.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Serilog;
using Serilog.Events;
using garlaria.engine.authentication;
using garlaria.engine.catalog;
using garlaria.engine.data;
using garlaria.engine.data.sessions;
using garlaria.engine.data.settings;
using garlaria.engine.messaging;
using garlaria.engine.monitors.files;
using garlaria.engine.monitors.gameplay;
using garlaria.engine.scanning;
using garlaria.engine.sessions;
using garlaria.engine.sessions.submission;
using garlaria.engine.system;
using garlaria.engine.web;

namespace garlaria.client.common
{
    public abstract class ApplicationEngine
    {
        private static readonly ILogger logger;
        /// <summary>
        /// The same switch instance is given to the file logger and registered in the container, so
        /// setting its MinimumLevel later changes which "garlaria" events reach the file without
        /// rebuilding the logger.
        /// </summary>
        private static readonly Serilog.Core.LoggingLevelSwitch fileLoggingSwitch;
        /// <summary>
        /// Assigned only in StartClientWebServer, so CleanUp expects Initialize to have reached
        /// that step before it calls Stop.
        /// </summary>
        private UIWebServer webServer;

        public abstract void NativeCodeCleanup();
        public abstract void ShowSplash();
        public abstract void CloseSplash();

        static ApplicationEngine()
        {
            // Starts at Information and is lowered to Debug in ApplySystemSettings when debug
            // logging is on in the settings.
            fileLoggingSwitch = new Serilog.Core.LoggingLevelSwitch(LogEventLevel.Information);
            var location = SystemInfoProvider.LogFilePath;

            // Sources outside "garlaria" are held at Information, while "garlaria" ones follow the
            // switch. The sink itself accepts Verbose, so these minimums do all the filtering.
            // Files roll over at 1024 * 1024 * 1024 bytes (1 GiB), and shared mode lets more than
            // one process write the same file.
            var log = new LoggerConfiguration()
                .MinimumLevel.Information()
                .MinimumLevel.Override("garlaria", fileLoggingSwitch)
                .WriteTo.File(location,
                    LogEventLevel.Verbose,
                    @"{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1024 * 1024 * 1024,
                    shared: true,
                    rollOnFileSizeLimit: true)
                .CreateLogger();

            Log.Logger = log;

            logger = Log.Logger;
        }


        public virtual void Initialize()
        {
            logger.Information("Performing application engine initialization");
            ShowSplash();

            // Each StartNew(...).Wait() blocks until that step ends, so the steps run strictly one
            // after another. A failure in a step comes back from Wait wrapped in an
            // AggregateException and stops the remaining steps.
            Task.Factory.StartNew(InitializeDependencyInjection).Wait();
            Task.Factory.StartNew(LoadCachedCredentials).Wait();

            // Unlike its neighbours, this step runs directly on the calling thread rather than
            // through a task.
            CreateIconAndMenu();

            Task.Factory.StartNew(ApplySystemSettings).Wait();
            Task.Factory.StartNew(StartClientWebServer).Wait();
            Task.Factory.StartNew(LoadUserGameCatalog).Wait();
            Task.Factory.StartNew(ReconcileIncompleteSessions).Wait();
            Task.Factory.StartNew(InitializeEngineAndMonitors).Wait();

            CloseSplash();

            logger.Information("Application engine initialization complete");
        }

        private void CreateIconAndMenu()
        {
            var ui = ServiceContainer.Instance.Resolve<IApplicationNativeUI>();
            ui.CreateIconAndMenu();
        }

        private void ApplySystemSettings()
        {
            var systemNotify = ServiceContainer.Instance.Resolve<ISystemNotification>();
            var settingsAdapter = ServiceContainer.Instance.Resolve<IApplicationSettingsAdapter>();

            var systemSettings = settingsAdapter.Get();

            var isPrivateMode = systemSettings.IsPrivateModeEnabled;
            systemNotify.SetPrivateMode(isPrivateMode);

            // Only two levels are possible here: Debug when the setting is on, otherwise
            // Information.
            var logLevel = systemSettings.IsDebugLoggingEnabled ? LogEventLevel.Debug : LogEventLevel.Information;
            fileLoggingSwitch.MinimumLevel = logLevel;
        }

        public virtual void CleanUp()
        {
            logger.Information("Performing application engine cleanup");

            var gameplayMonitor = ServiceContainer.Instance.Resolve<IGameplayMonitor>();
            var scanningEngine = ServiceContainer.Instance.Resolve<IScanningEngine>();
            var catalog = ServiceContainer.Instance.Resolve<UserGameCatalog>();
            var sessionSubmit = ServiceContainer.Instance.Resolve<ISessionSubmissionQueue>();
            var systemStatus = ServiceContainer.Instance.Resolve<SystemStatusEngine>();
            var fileMonitor = ServiceContainer.Instance.Resolve<FileMonitor>();

            // Status reporting and the web server are stopped first, then scanning, monitors and
            // submission, and only then native cleanup and the database close. Each resolved
            // component is released before the container itself is disposed.
            logger.Debug("Stopping the system status engine");
            systemStatus.Stop();

            logger.Debug("Stopping the UI web server");
            webServer.Stop();

            logger.Debug("Killing the scanning engine, gameplay monitor and session submission queue");
            scanningEngine.Stop();
            // Stopping the scanner and turning off its interval scanning are separate calls, and
            // both are made.
            scanningEngine.DisableAutoScanning();
            fileMonitor.Stop();
            gameplayMonitor.Stop();
            sessionSubmit.Stop();

            logger.Debug("Performing native code cleanup");
            NativeCodeCleanup();

            logger.Debug("Disconnecting from the database");
            RepositoryFactory.Close();

            logger.Debug("Disposing the service container");
            ServiceContainer.Instance.Release(gameplayMonitor);
            ServiceContainer.Instance.Release(scanningEngine);
            ServiceContainer.Instance.Release(catalog);
            ServiceContainer.Instance.Release(sessionSubmit);
            ServiceContainer.Instance.Release(systemStatus);
            ServiceContainer.Instance.Release(fileMonitor);
            ServiceContainer.Instance.Dispose();

            logger.Information("Application engine cleanup complete");
        }

        protected virtual void InitializeDependencyInjection()
        {
            logger.Debug("Initializing dependency injection");
            // On macOS, installers are also taken from the assembly named "GarlaRia" before the
            // base directory is searched for assemblies whose names match "garlaria.*".
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                ServiceContainer.Instance.Install(
                    Castle.Windsor.Installer.FromAssembly.Named("GarlaRia"));
            }
            ServiceContainer.Instance.Install(
                Castle.Windsor.Installer.FromAssembly.InDirectory(
                    new AssemblyFilter(AppDomain.CurrentDomain.BaseDirectory, "garlaria.*")));

            ServiceContainer.Instance.Register(
                Component.For<Serilog.Core.LoggingLevelSwitch>()
                    .Instance(fileLoggingSwitch));

            // Resolving here creates the notification service right away even though the result is
            // discarded. The engine is then registered as an event handler, which ties this
            // instance to the container.
            ServiceContainer.Instance.Resolve<ISystemNotification>();
            ServiceContainer.RegisterEventHandlerType<ApplicationEngine>(this);
        }

        protected virtual void LoadCachedCredentials()
        {
            logger.Debug("Loading cached credentials");
            var authentication = ServiceContainer.Instance.Resolve<IAuthentication>();
            authentication.LoadCredentialsFromSettings();
        }

        protected virtual void StartClientWebServer()
        {
            var systemStatus = ServiceContainer.Instance.Resolve<SystemStatusEngine>();

            logger.Debug("Starting up UI web server");
            webServer = new UIWebServer();
            webServer.Start();

            logger.Debug("Starting the system status engine");
            systemStatus.Start();
        }

        protected virtual void LoadUserGameCatalog()
        {
            var catalog = ServiceContainer.Instance.Resolve<UserGameCatalog>();
            logger.Debug("Loading up the user's game catalog");
            // Loading is asynchronous, and Wait keeps this step from ending until the catalog is
            // ready for the steps after it.
            catalog.LoadFromConfiguration().Wait();
            logger.Debug("The user's game catalog was successfully loaded.");
        }

        protected virtual void InitializeEngineAndMonitors()
        {
            var gameplayMonitor = ServiceContainer.Instance.Resolve<IGameplayMonitor>();
            var scanner = ServiceContainer.Instance.Resolve<IScanningEngine>();
            var adapter = ServiceContainer.Instance.Resolve<IApplicationSettingsAdapter>();
            var fileMonitor = ServiceContainer.Instance.Resolve<FileMonitor>();
            var systemSettings = adapter.Get();
            // The submission flag is set before Start so the monitor already has it when tracking
            // begins.
            gameplayMonitor.AutomaticallySubmitSessions = systemSettings.AutomaticSessionSubmission;

            gameplayMonitor.Start();
            fileMonitor.Start();

            // Both conditions must hold, and the startup scan is gated with them. With scanning
            // enabled but an interval of 0, neither interval scanning nor the startup scan
            // happens.
            if (systemSettings.IsAutoScanningEnabled && systemSettings.AutoScanningInterval > 0)
            {
                scanner.EnableAutoScanning(systemSettings.AutoScanningInterval);

                scanner.PerformStartupScan();
            }
        }

        // This method reattaches the daemon to any incomplete sessions,
        // which will be when the program was closed without notice intentionally or
        // unintentionally, i.e. a crash or shutdown, while gaming.
        protected virtual void ReconcileIncompleteSessions()
        {
            logger.Debug("Reattaching to any sessions that may already be tracked");

            var sessionAdapter = ServiceContainer.Instance.Resolve<ISessionAdapter>();
            var gameplayMonitor = ServiceContainer.Instance.Resolve<IGameplayMonitor>();

            // Records that PlaySessionFactory.Create turns into null are dropped, so the monitor
            // only receives sessions that were rebuilt.
            var incompleteSessions = sessionAdapter.ListIncomplete()
                .Select(PlaySessionFactory.Create).Where(x => x != null).ToList();

            gameplayMonitor.ReconcileSessions(incompleteSessions);
        }
    }

    /// <summary>
    /// Native tray integration whose CreateIconAndMenu is called once during Initialize, after
    /// credentials are loaded.
    /// </summary>
    public interface IApplicationNativeUI : IDisposable
    {
        void CreateIconAndMenu();
    }
}
