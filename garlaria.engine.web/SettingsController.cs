/*
 * An EmbedIO Web API controller in which each route reads the application settings through the
 * adapter, changes one or more fields, saves them and returns a fresh read. Its services come from
 * the global ServiceContainer in the constructor. Some routes also push the new value into a live
 * engine service: the gameplay monitor, the monitored drives, the logging level switch or the
 * scanning engine. Because every route reads again after saving, the response shows what the
 * adapter actually stored rather than the object that was edited.
 */
using System.Net;
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using Serilog.Core;
using Serilog.Events;
using garlaria.engine.api.thirdparty;
using garlaria.engine.data.settings;
using garlaria.engine.files;
using garlaria.engine.games;
using garlaria.engine.monitors.gameplay;
using garlaria.engine.scanning;
using garlaria.engine.settings;
using garlaria.engine.messaging;
using garlaria.engine.web.sessions;

namespace garlaria.engine.web
{
    public class SettingsController : WebApiController
    {
        private readonly ISystemSettingsManager systemSettingsManager;

        public IApplicationSettingsAdapter Adapter { get; set; }

        public INativeMethods NativeMethods { get; set; }

        public IGameplayMonitor GameplayMonitor { get; set; }

        public IMonitoredDrives MonitoredDrives { get; set; }

        /// <summary>
        /// Each controller instance resolves every dependency from the static container. The
        /// properties are public and settable, so they can be replaced after construction.
        /// </summary>
        public SettingsController()
        {
            Adapter = ServiceContainer.Instance.Resolve<IApplicationSettingsAdapter>();
            NativeMethods = ServiceContainer.Instance.Resolve<INativeMethods>();
            GameplayMonitor = ServiceContainer.Instance.Resolve<IGameplayMonitor>();
            MonitoredDrives = ServiceContainer.Instance.Resolve<IMonitoredDrives>();
            systemSettingsManager = ServiceContainer.Instance.Resolve<ISystemSettingsManager>();
        }

        [Route(HttpVerbs.Get, "/settings")]
        public ApplicationSettingsData GetSettings(WebServer server, HttpListenerContext context)
        {
            return Adapter.Get();
        }

        [Route(HttpVerbs.Put, "/settings/catalog/ignored/{showIgnored}")]
        public ApplicationSettingsData ShowIgnoredPut(bool showIgnored)
        {
            ApplicationSettingsData settings = Adapter.Get();

            settings.ShowIgnoredGames = showIgnored;

            // Showing ignored games turns favorites off, so this route never leaves both views on.
            // Hiding ignored games leaves favorites as they were.
            if (showIgnored)
            {
                settings.ShowFavorites = false;
            }

            Adapter.Save(settings);

            return Adapter.Get();
        }

        [Route(HttpVerbs.Put, "/settings/catalog/favorites/{showFavorites}")]
        public ApplicationSettingsData ShowFavoritesPut(bool showFavorites)
        {
            ApplicationSettingsData settings = Adapter.Get();

            // The ignored view is always cleared, even when favorites are being turned off, so a
            // false value leaves neither view on.
            settings.ShowIgnoredGames = false;
            settings.ShowFavorites = showFavorites;

            Adapter.Save(settings);

            return Adapter.Get();
        }

        [Route(HttpVerbs.Put, "/settings/catalog/filter")]
        public ApplicationSettingsData CatalogFilterTextPut([QueryField] string value)
        {
            ApplicationSettingsData settings = Adapter.Get();

            // The text comes from the query field named value, not from the route.
            settings.CatalogFilterText = value;

            Adapter.Save(settings);
            return Adapter.Get();
        }

        [Route(HttpVerbs.Delete, "/settings/catalog")]
        public ApplicationSettingsData ClearCatalogFilters()
        {
            ApplicationSettingsData settings = Adapter.Get();

            settings.ShowFavorites = false;
            settings.ShowIgnoredGames = false;
            // Clearing stores an empty string rather than null.
            settings.CatalogFilterText = "";

            Adapter.Save(settings);
            return Adapter.Get();
        }

        [Route(HttpVerbs.Put, "/settings/private/{isPrivate}")]
        public ApplicationSettingsData SetPrivateMode(bool isPrivate)
        {
            // This route hands the whole change to the system settings manager and returns that
            // manager's result, without going through Adapter.
            return systemSettingsManager.SetGlobalPrivateMode(isPrivate);
        }

        [Route(HttpVerbs.Put, "/settings/startup/{launchOnStartup}")]
        public ApplicationSettingsData LaunchOnStartupPut(bool launchOnStartup)
        {
            ApplicationSettingsData settings = Adapter.Get();

            settings.LaunchOnStartUp = launchOnStartup;
            Adapter.Save(settings);

            // The OS startup registration changes only after the setting is saved, so if this call
            // fails the saved flag has already been updated.
            NativeMethods.SetLaunchOnStartup(launchOnStartup);

            return Adapter.Get();
        }

        [Route(HttpVerbs.Put, "/settings/automatic-submission/{automaticallySubmitSessions}")]
        public ApplicationSettingsData AutomaticSessionSubmissionChange(bool automaticallySubmitSessions)
        {
            ApplicationSettingsData settings = Adapter.Get();

            settings.AutomaticSessionSubmission = automaticallySubmitSessions;
            Adapter.Save(settings);
            // The monitor's live flag is also set, so the change takes effect without reloading
            // settings.
            GameplayMonitor.AutomaticallySubmitSessions = automaticallySubmitSessions;

            return Adapter.Get();
        }

        [Route(HttpVerbs.Put, "/settings/drives/{drive}/{isMonitored}")]
        public ApplicationSettingsData MonitoredDriveUpdate(string drive, bool isMonitored)
        {
            // MonitoredDrives is updated first, and then its entire state from ToData replaces the
            // saved drive list.
            if (isMonitored == false)
            {
                MonitoredDrives.IgnoreDrive(drive);
            }
            else
            {
                MonitoredDrives.WatchDrive(drive);
            }

            ApplicationSettingsData settings = Adapter.Get();

            settings.MonitoredDrives = MonitoredDrives.ToData();
            Adapter.Save(settings);

            return Adapter.Get();
        }

        [Route(HttpVerbs.Put, "/settings/logging/debug/{isDebug}")]
        public ApplicationSettingsData LoggingFileUpdate(bool isDebug)
        {
            ApplicationSettingsData settings = Adapter.Get();
            // true maps to Debug and false to Information.
            LogEventLevel eventLevel = isDebug ? LogEventLevel.Debug : LogEventLevel.Information;
            // If the switch resolves as null, only the saved flag changes and the running log
            // level stays as it is.
            LoggingLevelSwitch levelSwitch = ServiceContainer.Instance.Resolve<LoggingLevelSwitch>();

            if (levelSwitch != null)
            {
                levelSwitch.MinimumLevel = eventLevel;
            }

            settings.IsDebugLoggingEnabled = isDebug;

            Adapter.Save(settings);

            return Adapter.Get();
        }

        [Route(HttpVerbs.Put, "/settings/autoscan/{interval}")]
        public ApplicationSettingsData AutoScanIntervalUpdate(int interval)
        {
            ApplicationSettingsData settings = Adapter.Get();

            // Setting an interval also turns auto-scanning on. For example, PUT
            // /settings/autoscan/30 saves enabled with interval 30 and calls
            // EnableAutoScanning(30). The interval is passed on unchecked.
            settings.IsAutoScanningEnabled = true;
            settings.AutoScanningInterval = interval;

            Adapter.Save(settings);

            IScanningEngine engine = ServiceContainer.Instance.Resolve<IScanningEngine>();
            engine.EnableAutoScanning(interval);

            return Adapter.Get();
        }

        [Route(HttpVerbs.Delete, "/settings/autoscan")]
        public ApplicationSettingsData DisableAutoScanning()
        {
            ApplicationSettingsData settings = Adapter.Get();

            // Only the enabled flag is cleared, so the last interval stays in the saved settings.
            settings.IsAutoScanningEnabled = false;

            Adapter.Save(settings);

            IScanningEngine engine = ServiceContainer.Instance.Resolve<IScanningEngine>();
            engine.DisableAutoScanning();

            return Adapter.Get();
        }
    }
}
