/*
 * Submits recorded play sessions to the API from an in-memory queue on a background loop that runs
 * while a user is logged in. Sessions enter through SubmitSession or LoadQueue at any time. Start,
 * triggered by a login message, builds the screenshot uploader and a new cancellation source and
 * launches ProcessSubmissionQueueAsync; Stop, triggered by logout, cancels that loop. Each
 * dequeued session is posted, its screenshots are uploaded and attached on success, and the
 * outcome becomes a bus message. Errors and exceptions put the session back at the end of the
 * queue.
 */
namespace garlaria.engine.sessions.submission {
	using System;
	using System.Net.Http;
	using System.IO;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using garlaria.engine.api;
	using garlaria.engine.api.sessions;
	using garlaria.engine.authentication;
	using garlaria.engine.messaging;
	using garlaria.engine.files;
	using garlaria.engine.data.sessions;
	using garlaria.engine.monitors.gameplay;
	using garlaria.engine.screenshots;
	using garlaria.engine.sessions.events;
	using PlaySessionEventArgs = garlaria.engine.monitors.gameplay.events.PlaySessionEventArgs;
	using Newtonsoft.Json;
	using ILogger = Serilog.ILogger;
	using Log = Serilog.Log;

	public class SessionSubmissionQueue : ISessionSubmissionQueue,
		IEventHandler<LoginEventArgs>,
		IEventHandler<LogoutEventArgs>
	{
		private static readonly ILogger logger = Log.ForContext<SessionSubmissionQueue>();

		/// <summary>
		/// A concurrent queue lets callers enqueue from other threads while the loop dequeues.
		/// </summary>
		private ConcurrentQueue<PlaySession> queue = new ConcurrentQueue<PlaySession>();

		/// <summary>
		/// Built in Start, which also launches the only loop that uses it.
		/// </summary>
		private ScreenshotUploader _uploader;

		/// <summary>
		/// Pairs the chosen outcome with the raw API response so the loop can pass both on.
		/// </summary>
		private class SubmitSessionResponse
		{
			public SubmitSessionResponse(PlaySessionActions action, AddSessionResponse response)
			{
				Action = action;
				Response = response;
			}
			public PlaySessionActions Action { get; set; }
			public AddSessionResponse Response { get; set; }
		}

		private CancellationToken token;
		private CancellationTokenSource source;
		private readonly IMessageBus _messageBus;
		private readonly IApi _api;
		private readonly IAuthentication _authentication;

		public SessionSubmissionQueue(IApi api, IAuthentication authentication, IMessageBus messageBus)
		{
			_authentication = authentication;
			_api = api;
			_messageBus = messageBus;
		}

		public void LoadQueue(IEnumerable<PlaySession> sessions)
		{
			foreach (var session in sessions) {
				SubmitSession(session);
			}
		}

		public void SubmitSession(PlaySession session)
		{
			queue.Enqueue(session);
		}

		public void Start()
		{
			// When no user is logged in nothing starts; queued sessions wait for a later login.
			if (_authentication.IsLoggedIn == false) {
				logger.Warning("User is not currently logged in.  The submission queue will not be started");
				return;
			}
			logger.Information("Starting up session submission queue");
			_uploader = new ScreenshotUploader(_messageBus, _api);
			// The previous loop is cancelled before the source is replaced, so repeated logins do
			// not leave two loops dequeuing.
			source?.Cancel();
			source = new CancellationTokenSource();
			token = source.Token;
			// The returned task is not kept; passing the token only stops the loop from starting
			// if the source is already cancelled.
			Task.Factory.StartNew(ProcessSubmissionQueueAsync, token);
		}

		public void Stop()
		{
			// Before any Start the source is null and nothing happens.
			if ((source != null) && token.CanBeCanceled) {
				logger.Information("Shutting down the session submission queue");
				source.Cancel();
			}
		}

		private async Task ProcessSubmissionQueueAsync()
		{
			// A local copy ties this loop to the source that was current when it started, so a
			// later Start swapping the field does not keep this loop alive.
			var token = this.token;
			while (token.IsCancellationRequested == false) {
				// Idle polling blocks the thread for a second, so an idle loop notices
				// cancellation within about that time; a submission in progress is not
				// interrupted, since the API calls get no token.
				if (queue.IsEmpty == true) {
					Thread.Sleep(1000);
					continue;
				}
				if (queue.TryDequeue(out PlaySession session) == false) {
					logger.Warning("Unable to dequeue session for submission");
					continue;
				}
				logger.Debug($"Session popped from the submission queue.  There are {queue.Count} sessions remaining in queue");
				logger.Debug($"Preparing to submit session {session.Id} for {session.Game.Name} from {session.Game.Directory}");
				try {
					session.Status = SessionStatus.Submitting;
					_messageBus?.SendMessage(new PlaySessionEventArgs(session, PlaySessionActions.Submitting));

					var postResponse = await CallSubmissionApiAndUploadScreenshots(session);
					switch (postResponse.Action) {
						case PlaySessionActions.Error:
							_messageBus?.SendMessage(new SessionSubmissionFailureEventArgs(postResponse.Response));
							// Errors go to the back of the queue and are retried when reached
							// again, with no pause on this path.
							queue.Enqueue(session);
							break;
						case PlaySessionActions.Submitted:
							_messageBus?.SendMessage(new PlaySessionEventArgs(session, PlaySessionActions.Submitted));
							break;
						case PlaySessionActions.Ignored:
							session.Status = SessionStatus.Ignored;
							_messageBus?.SendMessage(new SessionSubmissionIgnoredEventArgs(session, postResponse.Response));
							break;
						// Invalid sessions are dropped, not requeued.
						case PlaySessionActions.Invalid:
							_messageBus?.SendMessage(new SessionSubmissionInvalidEventArgs(session, postResponse.Response));
							break;
					}
				}
				catch (Exception ex) {
					logger.Error(ex, $"An unexpected error occurred attempting to submit session {session.Id}");
					queue.Enqueue(session);
					Thread.Sleep(1000);
				}
			}
			logger.Information("Session submission queue stopped");
		}

		private async Task<SubmitSessionResponse> CallSubmissionApiAndUploadScreenshots(PlaySession playSession)
		{
			// 403 with status "ignored" gives Ignored; 403 with "invalid", or any 404, gives
			// Invalid; every other code but 200, including 403 with another status, gives Error,
			// so a 500 is requeued.
			var response = await _api.SaveSession(playSession.ToPostSession());
			if ((response.Code == 403) && (response.Status == "ignored")) {
				return new SubmitSessionResponse(PlaySessionActions.Ignored, response);
			}
			if ((response.Code == 403) && (response.Status == "invalid")) {
				return new SubmitSessionResponse(PlaySessionActions.Invalid, response);
			}
			if (response.Code == 404) {
				return new SubmitSessionResponse(PlaySessionActions.Invalid, response);
			}
			if (response.Code != 200) {
				return new SubmitSessionResponse(PlaySessionActions.Error, response);
			}

			var sessionResponse = response.Data;
			// Status and RemoteId are set before the screenshot step, so they stay on the session
			// even if that step throws.
			playSession.Status = SessionStatus.Submitted;
			playSession.RemoteId = sessionResponse.Id;

			if (playSession.Screenshots.Count > 0) {
				// upload all the screenshots from the current queue first
				var attachments = await _uploader.UploadAsync(sessionResponse, playSession.Screenshots);
				await _api.AttachScreenshots(response.Data.Id, attachments);
			}

			return new SubmitSessionResponse(PlaySessionActions.Submitted, response);
		}

		void IEventHandler<LoginEventArgs>.HandleMessage(LoginEventArgs message)
		{
			logger.Information($"User '{message.UserName}' has logged on.  Starting up session submission queue.");
			Start();
		}

		void IEventHandler<LogoutEventArgs>.HandleMessage(LogoutEventArgs message)
		{
			logger.Information("User has logged off.  Stopping the session submission queue.");
			Stop();
		}
	}
}
