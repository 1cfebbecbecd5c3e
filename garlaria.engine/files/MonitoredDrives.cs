using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using garlaria.engine.data.settings;

namespace garlaria.engine.files
{
    public class MonitoredDrives : IMonitoredDrives
    {
        private readonly IApplicationSettingsAdapter adapter;

        // The drives as changed by WatchDrive and IgnoreDrive, until they are saved
        private List<string> changedDrives;

        public MonitoredDrives(IApplicationSettingsAdapter adapter)
        {
            this.adapter = adapter;
        }

        // The singletons that hold this read the saved drives at each use
        private List<string> CurrentDrives => changedDrives ?? adapter.Get().MonitoredDrives ?? new List<string>();

        // The monitored drives that can be read now; one that was unplugged is left out
        public List<DriveInfo> Drives => CurrentDrives.Select(d => new DriveInfo(d)).Where(d => d.IsReady).ToList();

        public bool IsFileInMonitoredPath(string path)
        {
            // A case-insensitive prefix test, so the drive "D:\" covers every path on that drive.
            return CurrentDrives.Any(d => path.StartsWith(d, StringComparison.InvariantCultureIgnoreCase));
        }

        public bool WatchDrive(string drive)
        {
            changedDrives = CurrentDrives;
            // A duplicate returns false. List.Contains is case-sensitive, unlike the path test
            // above.
            if (changedDrives.Contains(drive))
            {
                return false;
            }
            changedDrives.Add(drive);
            return true;
        }

        public bool IgnoreDrive(string drive)
        {
            changedDrives = CurrentDrives;
            return changedDrives.Remove(drive);
        }

        public List<string> ToData()
        {
            // A copy, so callers cannot change the current list through it.
            return new List<string>(CurrentDrives);
        }
    }
}
