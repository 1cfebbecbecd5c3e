/*
 * Tracks which drives are watched, answers whether a path lies under a monitored location, and
 * returns the list as strings.
 */
using System.Collections.Generic;
using System.IO;

namespace garlaria.engine.files
{
    public interface IMonitoredDrives
    {
        bool IsFileInMonitoredPath(string path);
        
        List<DriveInfo> Drives { get; }
        
        bool WatchDrive(string drive);

        bool IgnoreDrive(string drive);
        
        List<string> ToData();
    }
}
