/*
 * Turns engine events into JSON strings and raises each one on one of four string events: scan,
 * session, catalog or status. Each explicit IEventHandler implementation picks a type name, wraps
 * the payload in a Message envelope and invokes the matching event. When nothing is subscribed,
 * the invocation does nothing. Progress events go to the scan channel; play-session and
 * ignored-submission events go to the session channel; installed-game changes go to the catalog
 * channel; status and private-mode changes go to the status channel.
 */
using System;
using garlaria.engine.monitors.gameplay;
using garlaria.engine.monitors.gameplay.events;
using garlaria.engine.games.events;
using garlaria.engine.messaging;
using garlaria.engine.progress.events;
using garlaria.engine.sessions.events;
using garlaria.engine.settings.events;
using garlaria.engine.system;
using garlaria.engine.web.catalog;
using garlaria.engine.web.sessions;

namespace garlaria.engine.web
{
    public class SocketEventSource :
        IEventHandler<PlaySessionEventArgs>,
        IEventHandler<InstalledGameEventArgs>,
        IEventHandler<SessionSubmissionIgnoredEventArgs>,
        IEventHandler<StatusChangeEventArgs>,
        IEventHandler<PrivateModeEventArgs>,
        IEventHandler<ProgressCancelledEventArgs>,
        IEventHandler<ProgressCompletedEventArgs>,
        IEventHandler<ProgressStartedEventArgs>,
        IEventHandler<ProgressUpdatedEventArgs>
    {
        public event EventHandler<string> ScanMessageReceived;
        public event EventHandler<string> SessionMessageReceived;
        public event EventHandler<string> CatalogMessageReceived;
        public event EventHandler<string> StatusMessageReceived;

        void IEventHandler<PlaySessionEventArgs>.HandleMessage(PlaySessionEventArgs message)
        {
            // SESSION is the fallback for any action that has no case below.
            var type = "SESSION";

            switch (message.Action)
            {
                // Opened and Updated both map to SESSION_ACTIVE, so clients cannot tell a new
                // session from an update.
                case PlaySessionActions.Opened:
                case PlaySessionActions.Updated:
                    type = "SESSION_ACTIVE";
                    break;
                case PlaySessionActions.Closed:
                    type = "SESSION_CLOSED";
                    break;
                case PlaySessionActions.Submitted:
                    type = "SESSION_SUBMITTED";
                    break;
                case PlaySessionActions.Submitting:
                    type = "SESSION_SUBMITTING";
                    break;
            }

            string json = new Message<SessionActivity>(type, new SessionActivity(message)).ToJson();
            SessionMessageReceived?.Invoke(this, json);
        }

        void IEventHandler<InstalledGameEventArgs>.HandleMessage(InstalledGameEventArgs message)
        {
            string json = new Message<CatalogMessage>("INSTALLED_GAME", new CatalogMessage(message.Action, message.InstalledGame)).ToJson();
            CatalogMessageReceived?.Invoke(this, json);
        }

        void IEventHandler<SessionSubmissionIgnoredEventArgs>.HandleMessage(SessionSubmissionIgnoredEventArgs message)
        {
            // Ignored submissions arrive as their own event type, so the activity is built with
            // the Ignored action set explicitly, using the event's play session.
            string json = new Message<SessionActivity>("SESSION_IGNORED", new SessionActivity(PlaySessionActions.Ignored, message.PlaySession)).ToJson();
            SessionMessageReceived?.Invoke(this, json);
        }

        void IEventHandler<StatusChangeEventArgs>.HandleMessage(StatusChangeEventArgs message)
        {
            SendMessage(message, "STATUS", StatusMessageReceived);
        }

        void IEventHandler<PrivateModeEventArgs>.HandleMessage(PrivateModeEventArgs message)
        {
            // Private-mode changes are sent with the type SETTINGS but on the status channel.
            SendMessage(message, "SETTINGS", StatusMessageReceived);
        }

        void IEventHandler<ProgressCancelledEventArgs>.HandleMessage(ProgressCancelledEventArgs message)
        {
            SendMessage(message, "PROGRESS_CANCELLED", ScanMessageReceived);
        }

        void IEventHandler<ProgressCompletedEventArgs>.HandleMessage(ProgressCompletedEventArgs message)
        {
            SendMessage(message, "PROGRESS_COMPLETED", ScanMessageReceived);
        }

        void IEventHandler<ProgressStartedEventArgs>.HandleMessage(ProgressStartedEventArgs message)
        {
            SendMessage(message, "PROGRESS_STARTED", ScanMessageReceived);
        }

        void IEventHandler<ProgressUpdatedEventArgs>.HandleMessage(ProgressUpdatedEventArgs message)
        {
            SendMessage(message, "PROGRESS_UPDATED", ScanMessageReceived);
        }

        /// <summary>
        /// This is the shared path for events sent as they are: the event args object itself
        /// becomes the data payload. The caller passes the event's delegate as it stands at call
        /// time. If it is null, nothing is sent.
        /// </summary>
        private void SendMessage<T>(T args, string type, EventHandler<string> handler) where T : EventArgs
        {
            string json = new Message<T>(type, args).ToJson();
            handler?.Invoke(this, json);
        }
    }
}
