/*
 * Carries the API response for a submission that came back with an error status.
 */
using System;
using garlaria.engine.api.sessions;

namespace garlaria.engine.sessions.events
{
	public class SessionSubmissionFailureEventArgs : EventArgs
	{
		public AddSessionResponse Response { get; private set; }

		public SessionSubmissionFailureEventArgs(AddSessionResponse response)
		{
			Response = response;
		}

	}
}
