/*
 * Polls the process list every 500 milliseconds through the assigned IProcessHelper and raises
 * Tick with the result sorted by file name. ProcessHelper must be set before Start, and Stop ends
 * the polling.
 */
using System;
using System.Linq;
using Serilog;

namespace garlaria.engine.monitors.process
{
    public class ProcessMonitor
    {
        private static readonly ILogger Logger = Log.ForContext<ProcessMonitor>();

        #region Props

        public IProcessHelper ProcessHelper { get; set; }

        #endregion

        #region Events and Variables

        public event EventHandler<ProcessMonitorTickEventArgs> Tick;

        private CancelableTimer timer;

        #endregion

        #region Public Methods

        public void Start()
        {
            // System.Timers.Timer raises its ticks on a thread-pool thread, so Tick handlers run
            // there.
            timer = CancelableTimer.CreateAndStart(500, OnTimerTick);
        }

        public void Stop()
        {
            if (timer != null)
                timer.Stop();
        }
        
        #endregion

        private void OnTimerTick()
        {
            // Any exception, including one from an unset ProcessHelper, is logged and that tick is
            // skipped while the timer keeps running.
            try
            {
                var executingProcesses = ProcessHelper.GetProcesses().Distinct().OrderBy(x => x.FileName).ToList();
                Tick?.Invoke(this, new ProcessMonitorTickEventArgs(executingProcesses));

            }
            catch (Exception ex)
            {
                Logger.Error(ex, "An unknown error occurred getting executing processes");
            }
        }
    }
}
