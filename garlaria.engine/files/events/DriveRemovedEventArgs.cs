/*
 * Carries the path of a monitored drive that FileMonitor found missing.
 */
using System;

namespace garlaria.engine.files.events
{
    public class DriveRemovedEventArgs : EventArgs
    {
        public DriveRemovedEventArgs(string drive)
        {
            Drive = drive;
        }

        public string Drive { get; }
    }
}
