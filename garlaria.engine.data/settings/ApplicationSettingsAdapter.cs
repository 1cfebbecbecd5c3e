/*
 * Loads and saves the application's settings as a single document in the shared LiteDB repository.
 * Get returns the first stored settings document, or a new default-valued object when none exists.
 * That default is not written until Save is called with it. Save logs failures as a warning
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using Serilog;

namespace garlaria.engine.data.settings
{
    public interface IApplicationSettingsAdapter
    {
        #region Public Methods

        ApplicationSettingsData Get();
        void Save(ApplicationSettingsData settings);

        #endregion Public Methods
    }

    public class ApplicationSettingsAdapter : IApplicationSettingsAdapter
    {
        #region Private Variables

        private static readonly ILogger logger = Log.ForContext<ApplicationSettingsAdapter>();

        #endregion Private Variables

        #region Public Methods

        public ApplicationSettingsData Get()
        {
            // Only the first document is read, so any further settings documents are never
            // returned.
            return RepositoryFactory.Repository.Query<ApplicationSettingsData>().FirstOrDefault() ?? new ApplicationSettingsData();
        }

        public void Save(ApplicationSettingsData settings)
        {
            try
            {
                RepositoryFactory.Repository.Upsert(settings);
            }
            catch (Exception x)
            {
                logger.Warning(x, "An unexpected error occurred saving the application settings");
            }
        }

        #endregion Public Methods
    }

    public class ApplicationSettingsData
    {
        #region Constructors

        /// <summary>
        /// Defaults for a fresh install: the first-run flag is set, automatic submission is on, and
        /// auto scanning is off with interval 0. The catalog counts as never refreshed, marked by
        /// DateTime.MinValue so any real refresh time compares later. IsPrivateModeEnabled and
        /// LaunchOnStartUp are not assigned and start false.
        /// </summary>
        public ApplicationSettingsData()
        {
            MonitoredDrives = new List<string>();
            CatalogLastRefreshed = DateTime.MinValue;
            ShowIgnoredGames = false;
            ShowFavorites = false;
            IsFirstRun = true;
            AutomaticSessionSubmission = true;
            CatalogFilterText = "";
            UserName = null;
            Avatar = null;
            Token = null;
            IsDebugLoggingEnabled = false;
            IsAutoScanningEnabled = false;
            AutoScanningInterval = 0;
        }

        #endregion Constructors

        #region Public Properties

        public bool AutomaticSessionSubmission { get; set; }
        public int AutoScanningInterval { get; set; }
        public string Avatar { get; set; }
        public DateTime CatalogLastRefreshed { get; set; }
        public string CatalogFilterText { get; set; }

        /// <summary>
        /// Document key that Upsert matches on, so saving an object read through Get replaces the
        /// stored settings rather than adding another.
        /// </summary>
        public int Id { get; set; }
        public bool IsAutoScanningEnabled { get; set; }
        public bool IsDebugLoggingEnabled { get; set; }
        public bool IsFirstRun { get; set; }
        public bool IsPrivateModeEnabled { get; set; }
        public bool LaunchOnStartUp { get; set; }
        public List<string> MonitoredDrives { get; set; }
        public bool ShowFavorites { get; set; }

        public bool ShowIgnoredGames { get; set; }
        public string Token { get; set; }
        public string UserName { get; set; }

        #endregion Public Properties
    }
}
