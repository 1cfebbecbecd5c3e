/*
 * Turns events from the application's message bus into desktop notifications, and prints console
 * lines where the base engine asks for a splash screen. Each HandleMessage overload takes one
 * event type and forwards it to the ISystemNotification resolved from the service container.
 * Play-session and progress events lead to a notification only for a closed session or a finished
 * scan. NativeCodeCleanup destroys the notification service and then disposes the native UI.
 */
using System;
using garlaria.client.common;
using garlaria.engine.messaging;
using garlaria.engine.monitors.gameplay;
using garlaria.engine.monitors.gameplay.events;
using garlaria.engine.progress;
using garlaria.engine.progress.events;
using garlaria.engine.scanning.events;
using garlaria.engine.sessions.events;
using garlaria.engine.settings.events;

namespace garlaria.client
{
    // Where the message bus meets the desktop's notifications
    public class ClientApplicationEngine : ApplicationEngine,
        IEventHandler<PlaySessionEventArgs>,
        IEventHandler<SessionSubmissionFailureEventArgs>,
        IEventHandler<DriveScanEventArgs>,
        IEventHandler<ProgressCompletedEventArgs>,
        IEventHandler<PrivateModeEventArgs>
    {
        /// <summary>
        /// The service is looked up again at every use, not kept, so the container must still
        /// resolve it whenever a message arrives or cleanup runs.
        /// </summary>
        private static ISystemNotification Notification => ServiceContainer.Instance.Resolve<ISystemNotification>();

        public override void ShowSplash()
        {
            Console.WriteLine("GarlaRia is starting");
        }

        public override void CloseSplash()
        {
            Console.WriteLine("GarlaRia has started");
        }

        public override void NativeCodeCleanup()
        {
            Notification.Destroy();
            ServiceContainer.Instance.Resolve<IApplicationNativeUI>().Dispose();
        }

        public void HandleMessage(PlaySessionEventArgs message)
        {
            // Other actions on a play session raise no notification.
            if (message.Action == PlaySessionActions.Closed)
            {
                Notification.SessionComplete(message.PlaySession);
            }
        }

        public void HandleMessage(SessionSubmissionFailureEventArgs message)
        {
            // The text gives the server's response code and status, so the user can see why the
            // session was not accepted.
            Notification.SessionNotSubmitted($"The GarlaRia server answered {message.Response.Code} {message.Response.Status}");
        }

        public void HandleMessage(DriveScanEventArgs message)
        {
            Notification.DriveScanCompleted(message.DriveInfo.Name);
        }

        public void HandleMessage(ProgressCompletedEventArgs message)
        {
            // Completed progress of any other type is ignored.
            if (message.ProgressType == ProgressType.Scan)
            {
                Notification.ScanCompleted();
            }
        }

        public void HandleMessage(PrivateModeEventArgs message)
        {
            Notification.SetPrivateMode(message.IsPrivate);
        }
    }
}
