/*
 * Holds one process snapshot: its id, full executable path, start time and memory. The file name
 * and directory are split off the path at construction.
 */
using System;
using System.IO;
using Serilog;

namespace garlaria.engine.monitors.process
{
    public class ProcessInfo
    {
        #region Constructor

        public ProcessInfo(int processId, string fullName, DateTime startDate, long memoryUsage = 0, string args = null)
        {
            ProcessId = processId;
            FullName  = fullName;
            Memory    = memoryUsage;
            StartDateTime = startDate;
            // For "/usr/bin/foo", FileName is "foo" and Path is "/usr/bin"; FullName is get-only
            // and keeps the path as passed.
            FileName  = System.IO.Path.GetFileName(fullName);
            Path      = System.IO.Path.GetDirectoryName(fullName);
        }
        
        #endregion

        #region Public Properties

        public string FullName { get; }
        public long Memory { get; }
        public int ProcessId { get; set; }
        public string FileName { get; set; }
        public string Path { get; set; }
        public DateTime StartDateTime { get; set; }
       
        #endregion
    }
}
