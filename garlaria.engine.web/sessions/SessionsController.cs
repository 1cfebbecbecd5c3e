using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using Swan.Formatters;
using garlaria.engine.data;
using garlaria.engine.data.catalog;
using garlaria.engine.data.sessions;
using garlaria.engine.messaging;
using garlaria.engine.monitors.gameplay;
using garlaria.engine.sessions;
using garlaria.engine.sessions.submission;

namespace garlaria.engine.web.sessions
{
    /// <summary>
    /// REST endpoints for play sessions. For comment and privacy updates, a live session held by
    /// the gameplay monitor takes precedence over the stored copy.
    /// </summary>
    public class SessionsController : WebApiController
    {
        public ISessionAdapter Adapter { get; set; }

        public ICatalogAdapter CatalogAdapter { get; set; }

        public ISessionSubmissionQueue SessionSubmissionQueue { get; set; }

        public IGameplayMonitor GameplayMonitor { get; set; }

        public SessionsController()
        {
            Adapter = ServiceContainer.Instance.Resolve<ISessionAdapter>();
            CatalogAdapter = ServiceContainer.Instance.Resolve<ICatalogAdapter>();
            SessionSubmissionQueue = ServiceContainer.Instance.Resolve<ISessionSubmissionQueue>();
            GameplayMonitor = ServiceContainer.Instance.Resolve<IGameplayMonitor>();
        }

        [Route(HttpVerbs.Get, "/sessions/{id}")]
        public SessionModel GetSession(string id)
        {
            var sessionId = ToSessionId(id);
            var session = Adapter.Get(sessionId);
            if (session == null)
            {
                throw HttpException.NotFound("No session exists with an ID of " + id);
            }

            return FromData(session);
        }

        [Route(HttpVerbs.Get, "/sessions")]
        public IEnumerable<SessionModel> GetSessions([QueryField] string active)
        {
            // Any value of "active" other than "true" or "false" (case-insensitive) leaves the
            // list unfiltered, the same as omitting it.
            Func<PlaySessionData, bool> predicate = x => true;

            if (!string.IsNullOrWhiteSpace(active))
            {
                if (active.ToLower() == "false")
                {
                    predicate = x => x.Status != (int)SessionStatus.Active;
                }
                else if (active.ToLower() == "true")
                {
                    predicate = x => x.Status == (int)SessionStatus.Active;
                }
            }

            // Each returned session costs one catalog lookup for its game.
            return Adapter.List().Where(predicate).Select(FromData).AsEnumerable();
        }

        [Route(HttpVerbs.Delete, "/sessions/{id}")]
        public void DeleteSession(string id)
        {
            var sessionId = ToSessionId(id);
            Adapter.Delete(sessionId);
        }

        [Route(HttpVerbs.Post, "/sessions/submit")]
        public void SubmitAllSessions()
        {
            // Finished sessions that the factory turns into null are dropped rather than queued.
            // The query is lazy, so it is enumerated only inside LoadQueue.
            var sessions = Adapter.ListFinishedUnsubmitted().Select(PlaySessionFactory.Create).Where(x => x != null);
            SessionSubmissionQueue.LoadQueue(sessions);
        }

        [Route(HttpVerbs.Post, "/sessions/{id}/submit")]
        public void SubmitSession(string id)
        {
            var sessionId = ToSessionId(id);
            var session = Adapter.Get(sessionId);
            if (session == null)
            {
                throw HttpException.NotFound("Unable to locate the session with an ID of " + id);
            }

            // Only complete sessions can be queued. Active or already submitted ones get a 400
            // response that names their current status.
            if (session.Status != (int)SessionStatus.Complete)
            {
                throw HttpException.BadRequest(
                    $"The session must be set to {SessionStatus.Complete} to submit.  It is currently {(SessionStatus)session.Status}");
            }

            var playSession = PlaySessionFactory.Create(session);
            SessionSubmissionQueue.SubmitSession(playSession);
        }

        [Route(HttpVerbs.Put, "/sessions/{id}/comments")]
        public async Task<SessionModel> UpdateComments(string id)
        {
            var sessionId = ToSessionId(id);
            // The body is read before the id is looked up, so a malformed body returns 400 even
            // when no such session exists.
            var model = await GetUpdateModel();
            if (model == null)
            {
                throw HttpException.BadRequest("Unable to read comments from body");
            }

            // A session still tracked by the monitor is changed in place, and this path makes no
            // Save call. Only stored sessions are written back through the adapter.
            var gameplaySession = GameplayMonitor[sessionId];
            if (gameplaySession == null)
            {
                var savedSession = Adapter.Get(sessionId);
                if (savedSession == null)
                {
                    throw HttpException.NotFound($"No session with an id of {id} exists");
                }
                // Submitted sessions refuse edits with a 400 response.
                if (savedSession.Status == (int)SessionStatus.Submitted)
                {
                    throw HttpException.BadRequest("Unable to update session, since it has already been submitted");
                }
                savedSession.Comments = model.Comments;
                Adapter.Save(savedSession);
                return new SessionModel(savedSession);
            }

            gameplaySession.Comments = model.Comments;
            return new SessionModel(gameplaySession);
        }

        /// <summary>
        /// isPrivate is written to IsInvisible. Lookup order and the rules for submitted sessions
        /// match UpdateComments.
        /// </summary>
        [Route(HttpVerbs.Put, "/sessions/{id}/private/{isPrivate}")]
        public SessionModel UpdatePrivateMode(string id, bool isPrivate)
        {
            var sessionId = ToSessionId(id);
            var gameplaySession = GameplayMonitor[sessionId];
            if (gameplaySession == null)
            {
                var savedSession = Adapter.Get(sessionId);
                if (savedSession == null)
                {
                    throw HttpException.NotFound($"No session with an id of {id} exists");
                }
                if (savedSession.Status == (int)SessionStatus.Submitted)
                {
                    throw HttpException.BadRequest("Unable to update session, since it has already been submitted");
                }

                savedSession.IsInvisible = isPrivate;
                Adapter.Save(savedSession);
                return new SessionModel(savedSession);
            }
            gameplaySession.IsInvisible = isPrivate;
            return new SessionModel(gameplaySession);
        }


        // An id that is no Guid names no session: Guid.Empty is found nowhere
        private static Guid ToSessionId(string id)
        {
            return Guid.TryParse(id, out var sessionId) ? sessionId : Guid.Empty;
        }

        /// <summary>
        /// Game stays null when the catalog has no entry for GameId, so clients must accept a
        /// session without game details.
        /// </summary>
        private SessionModel FromData(PlaySessionData data)
        {
            var model = new SessionModel(data);
            var game = CatalogAdapter.GetGame(data.GameId);
            if (game != null)
            {
                model.Game = new Game
                {
                    Id = game.Id,
                    Name = game.Name,
                    BoxArt = game.BoxArt
                };
            }
            return model;
        }

        /// <summary>
        /// Only a FormatException from the deserializer becomes a 400 here. A null result is
        /// rejected by the caller.
        /// </summary>
        private async Task<SessionUpdateModel> GetUpdateModel()
        {
            string body;
            using (var reader = this.HttpContext.OpenRequestText())
            {
                body = await reader.ReadToEndAsync().ConfigureAwait(false);
            }

            try
            {
                return Json.Deserialize<SessionUpdateModel>(body, JsonSerializerCase.None);
            }
            catch (FormatException)
            {
                throw HttpException.BadRequest("Expected request body to be deserializable.");
            }
        }
    }
}
