// Stand-in for the desktop shell's notifications and tray icon: one console line each.
using System;
using garlaria.client.common;
using garlaria.engine.config;
using garlaria.engine.sessions;

namespace garlaria.host
{
    public class SystemNotification : ISystemNotification
    {
        public void Destroy()
        {
            Console.WriteLine("GarlaRia: notifications closed");
        }

        public void SessionComplete(PlaySession session)
        {
            Console.WriteLine($"GarlaRia: {session.Summary}");
        }

        public void SessionNotSubmitted(string message)
        {
            Console.WriteLine($"GarlaRia: the session was not submitted. {message}");
        }

        public void SetPrivateMode(bool isInvisible)
        {
            Console.WriteLine($"GarlaRia: private mode is {(isInvisible ? "on" : "off")}");
        }

        public void DriveScanCompleted(string driveName)
        {
            Console.WriteLine($"GarlaRia: finished scanning {driveName}");
        }

        public void ScanCompleted()
        {
            Console.WriteLine("GarlaRia: the scan is complete");
        }
    }

    public class ApplicationNativeUI : IApplicationNativeUI
    {
        private bool isDisposed;

        public void CreateIconAndMenu()
        {
            Console.WriteLine($"GarlaRia is running at http://localhost:{Configuration.LocalPort}/");
        }

        public void Dispose()
        {
            if (!isDisposed)
            {
                isDisposed = true;
                Console.WriteLine("GarlaRia: the tray icon is gone");
            }
        }
    }
}
