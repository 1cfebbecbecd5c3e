/*
 * Carries one monitor tick's process list to Tick handlers; the parameterless constructor leaves
 * ExecutingProcesses null.
 */
using System;
using System.Collections.Generic;

namespace garlaria.engine.monitors.process
{
    public class ProcessMonitorTickEventArgs : EventArgs
    {
        public ProcessMonitorTickEventArgs()
        {
        }

        public ProcessMonitorTickEventArgs(List<ProcessInfo> executingProcesses)
        {
            ExecutingProcesses = executingProcesses;
        }

        #region Public Properties

        public List<ProcessInfo> ExecutingProcesses { get; set; }
        
        #endregion
    }
}
