/*
 * Carries a play session and the action that happened to it as the payload of an event. Both
 * values are set once by the constructor and can only be read afterwards.
 */
using System;
using garlaria.engine.sessions;

namespace garlaria.engine.monitors.gameplay.events
{
    public class PlaySessionEventArgs : EventArgs
    {
        public PlaySessionEventArgs(PlaySession playSession, PlaySessionActions action)
        {
            PlaySession = playSession;
            Action = action;
        }

        public PlaySession PlaySession { get; }
        public PlaySessionActions Action { get; }
    }
}
