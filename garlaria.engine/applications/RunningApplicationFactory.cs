/*
 * Builds the list of running applications. It asks the process helper for every process and wraps
 * each one in the Windows or macOS subclass that matches the current OS. An error while building
 * one entry is logged and that process is skipped, so a single failing process does not abort the
 * whole list.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using garlaria.engine.messaging;
using garlaria.engine.monitors.process;

namespace garlaria.engine.applications
{
    public class RunningApplicationFactory
    {
        private static readonly ILogger logger = Log.ForContext<RunningApplicationFactory>();
        
        public IProcessHelper ProcessHelper;
        
        public RunningApplicationFactory()
        {
            // Resolved once from the shared service container; the field is public, so it can be
            // replaced after construction.
            this.ProcessHelper = ServiceContainer.Instance.Resolve<IProcessHelper>();
        }
        
        public List<RunningApplication> List()
        {
            var response = new List<RunningApplication>();

            var processes = this.ProcessHelper.GetProcesses();

            foreach (var p in processes)
            {
                RunningApplication app = null;
                try
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        // Construction can throw, because the Windows constructor queries the live
                        // process for its bitness; the catch below handles that.
                        app = new WindowsRunningApplication(p);
                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    {
                        app = new OsxRunningApplication(p);
                    }
                    
                    response.Add(app);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Encountered an unexpected error getting process details");
                }
            }

            return response;
        }
    }
}
