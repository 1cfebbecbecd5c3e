/*
 * Reports on the host machine over HTTP: a health check, running processes, fixed drives, system
 * info, update availability, update install and the current installer URL. The native methods,
 * status engine, process helper and system info provider are resolved once in the constructor and
 * held read-only. The other endpoints mostly pass their result straight through. Only the process
 * and drive lists filter and shape data here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using garlaria.engine;
using garlaria.engine.messaging;
using garlaria.engine.monitors.process;
using garlaria.engine.status;
using garlaria.engine.system;

namespace garlaria.engine.web.system
{
    public class SystemController : WebApiController
    {
        private readonly INativeMethods NativeMethods;
        private readonly ISystemStatusEngine SystemStatus;
        private readonly IProcessHelper ProcessHelper;
        private readonly ISystemInfoProvider SystemInfoProvider;

        public SystemController()
        {
            NativeMethods = ServiceContainer.Instance.Resolve<INativeMethods>();
            SystemStatus = ServiceContainer.Instance.Resolve<ISystemStatusEngine>();
            ProcessHelper = ServiceContainer.Instance.Resolve<IProcessHelper>();
            SystemInfoProvider = ServiceContainer.Instance.Resolve<ISystemInfoProvider>();
        }

        [Route(HttpVerbs.Get, "/system/healthcheck")]
        public HealthCheckModel GetHealthcheck()
        {
            return new HealthCheckModel();
        }

        [Route(HttpVerbs.Get, "/system/processes")]
        public List<ProcessModel> GetProcesses()
        {
            // Without "all", a process is listed only if its Memory exceeds the platform
            // threshold: 100,000,000 on Windows and 500,000 elsewhere. On Windows, 150,000,000 is
            // listed and 80,000,000 is dropped.
            var memoryThreshold = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? 100000000 : 500000;

            Func<ProcessInfo, bool> predicate;
            // When the query string has an "all" value, the predicate accepts every process.
            if (HttpContext.Request.QueryString["all"] != null)
            {
                predicate = (a => true);
            }
            else
            {
                predicate = (a => a.Memory > memoryThreshold);
            }

            // Processes are filtered, mapped to ProcessModel and then sorted by Memory from
            // largest to smallest.
            return ProcessHelper.GetProcesses().Where(predicate).Select(p => new ProcessModel(p)).OrderByDescending(p => p.Memory).ToList();
        }

        [Route(HttpVerbs.Get, "/system/drives")]
        public List<DriveModel> GetDrives()
        {
            // The filter accepts every drive by default. On macOS it drops drives whose names
            // start with /System, /private or /Volumes/Recovery.
            Func<DriveInfo, bool> osSpecificFilter = d => true;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                osSpecificFilter = d => !d.Name.StartsWith("/System") && !d.Name.StartsWith("/private") && !d.Name.StartsWith("/Volumes/Recovery");
            }
            // Only ready drives of type Fixed pass, and the OS filter then applies to those.
            return DriveInfo.GetDrives()
                .Where(d => d.IsReady)
                .Where(d => d.DriveType == DriveType.Fixed)
                .Where(osSpecificFilter)
                .Select(d => new DriveModel(d)).ToList();
        }

        [Route(HttpVerbs.Get, "/system/info")]
        public engine.system.SystemInfo GetSystemInfo()
        {
            return SystemInfoProvider.Get();
        }

        [Route(HttpVerbs.Get, "/system/updates")]
        public bool GetUpdates()
        {
            return SystemStatus.IsUpgradeAvailable;
        }

        [Route(HttpVerbs.Post, "/system/update")]
        public void PerformUpdate()
        {
            SystemStatus.InstallUpdates();
        }

        [Route(HttpVerbs.Get, "/system/installer")]
        public async Task<string> GetInstallerUrl()
        {
            // A null installer URL becomes a 404 carrying the message; any other value is returned
            // as the body.
            return await NativeMethods.GetCurrentInstaller() ?? throw HttpException.NotFound("There is no current installer for GarlaRia for your client");
        }
    }
}
