/*
 * Carries a play session the API rejected as invalid or not found, with its response; the queue
 * drops it without retrying.
 */
using System;
using garlaria.engine.api.sessions;

namespace garlaria.engine.sessions.events
{
	public class SessionSubmissionInvalidEventArgs : EventArgs
	{
		public AddSessionResponse Response { get; private set; }
		public PlaySession PlaySession { get; set; }

		public SessionSubmissionInvalidEventArgs(PlaySession session, AddSessionResponse response)
		{
			Response = response;
			PlaySession = session;
		}
	}
}
