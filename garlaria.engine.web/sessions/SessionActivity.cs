/*
 * Wraps a play session event for sending as JSON. It stores the action as its integer enum value
 * and the session as a SessionModel snapshot, and Newtonsoft serializes them under the keys
 * "session" and "action". Event args build an instance through the action-and-session constructor.
 */
using System;
using garlaria.engine.monitors.gameplay;
using garlaria.engine.monitors.gameplay.events;
using garlaria.engine.sessions;
using Newtonsoft.Json;

namespace garlaria.engine.web.sessions
{
    public class SessionActivity
    {
        public SessionActivity()
        {

        }

        public SessionActivity(PlaySessionActions action, PlaySession session)
        {
            Action = (int)action;
            Session = new SessionModel(session);
        }

        public SessionActivity(PlaySessionEventArgs args) : this(args.Action, args.PlaySession)
        {
        }

        [JsonProperty("session")]
        public SessionModel Session { get; set; }

        [JsonProperty("action")]
        public int Action { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
