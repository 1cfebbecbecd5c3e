/*
 * Event data naming the drive a scan event refers to; the parameterless constructor leaves
 * DriveInfo null to be set later.
 */
using System;
using System.IO;

namespace garlaria.engine.scanning.events
{
    public class DriveScanEventArgs : EventArgs
    {
        #region Constructor

        public DriveScanEventArgs()
        {
        }

        public DriveScanEventArgs(DriveInfo driveInfo)
        {
            DriveInfo = driveInfo;
        }

        #endregion

        #region Public Properties

        public DriveInfo DriveInfo { get; set; }
        
        #endregion
    }
}
