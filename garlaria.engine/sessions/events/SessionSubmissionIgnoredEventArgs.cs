/*
 * Carries a play session the API declined as ignored, with its response; the queue marks it
 * Ignored and does not resubmit it.
 */
using garlaria.engine.api.sessions;
using System;

namespace garlaria.engine.sessions.events {

	public class SessionSubmissionIgnoredEventArgs : EventArgs
	{
		public AddSessionResponse Response { get; private set; }
		public PlaySession PlaySession { get; set; }

		public SessionSubmissionIgnoredEventArgs(PlaySession session, AddSessionResponse response)
		{
			Response = response;
			PlaySession = session;
		}
	}
}
