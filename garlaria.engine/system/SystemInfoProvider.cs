/*
 * Gathers a SystemInfo snapshot on demand from the OS description, the native version, the log
 * path and the catalog's last refresh time. The parameterless constructor pulls its dependencies
 * from ServiceContainer.Instance, so the container must already hold INativeMethods and
 * IGameCatalog.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using garlaria.engine.catalog;
using garlaria.engine.config;
using garlaria.engine.messaging;

namespace garlaria.engine.system
{
    public class SystemInfoProvider : ISystemInfoProvider
    {
        private readonly INativeMethods NativeMethods;
        private readonly IGameCatalog GameCatalog;

        public SystemInfoProvider()
        {
            NativeMethods = ServiceContainer.Instance.Resolve<INativeMethods>();
            GameCatalog = ServiceContainer.Instance.Resolve<IGameCatalog>();
        }

        public SystemInfo Get()
        {
            return new SystemInfo()
            {
                OperatingSystem = RuntimeInformation.OSDescription,
                ApplicationVersion = NativeMethods.GetVersion(),
                LogFilePath = LogFilePath,
                CatalogLastRefreshedAt = GameCatalog.LastRefreshedDate
            };
        }

        public static string LogFilePath
        {
            get
            {
                // Static, so the log path can be read without an instance. The log sits in
                // Configuration.LocalFolder.
                return Path.Combine(Configuration.LocalFolder, "garlaria.log");
            }
        }
    }
}
