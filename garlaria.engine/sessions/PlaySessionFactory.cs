/*
 * Builds PlaySession objects, either fresh for a newly detected game process or rebuilt from a
 * stored PlaySessionData. The game catalog and native methods are resolved from
 * ServiceContainer.Instance when the class is first used, so the container must be configured
 * before then.
 */
using System;
using System.IO;
using System.Linq;

using garlaria.engine.catalog;
using garlaria.engine.data.sessions;
using garlaria.engine.games;
using garlaria.engine.messaging;

namespace garlaria.engine.sessions
{
    public static class PlaySessionFactory
    {
        private static readonly UserGameCatalog catalog = ServiceContainer.Instance.Resolve<UserGameCatalog>();
        private static readonly INativeMethods nativeMethods = ServiceContainer.Instance.Resolve<INativeMethods>();

        public static PlaySession Create(InstalledGame game, int processId, string fullName, DateTime startDateTime)
        {
            return new PlaySession()
            {
                Game = game,
                Version = nativeMethods.LoadFileVersion(fullName) ?? string.Empty,
                ProcessId = processId,
                StartDateTime = startDateTime,
                Status = SessionStatus.Active
            };
        }

        public static PlaySession Create(PlaySessionData data)
        {
            // Uses the same key layout as the stored record: GameId and GamePath joined by a
            // colon. A session whose game is no longer in the user's catalog can't be restored and
            // yields null.
            string key = $"{data.GameId}:{data.GamePath}";
            if (!catalog.Games.ContainsKey(key))
            {
                return null;
            }

            var session = new PlaySession()
            {
                Id = data.Id,
                RemoteId = data.RemoteId,
                ProcessId = data.ProcessId,
                Game = catalog.Games[key],
                StartDateTime = data.StartDateTime.ToUniversalTime(),
                Duration = new TimeSpan(0, 0, 0, (int) data.Duration),
                Version = data.Version ?? string.Empty,
                IsInvisible = data.IsInvisible,
                Status = (SessionStatus)data.Status,
                Comments = data.Comments
            };

            if (data.EndDateTime != null)
            {
                session.EndDateTime = data.EndDateTime.Value.ToUniversalTime();
            }

            // Each restored segment gets a new Id from the IdleSegment constructor, because ToData
            // stores none. The stored fields then overwrite the constructor's defaults.
            session.IdleTime = data.IdleTime.Select(i => new IdleSegment
            {
                StartDateTime = i.StartDateTime.ToUniversalTime(),
                Duration = i.Duration,
                IsClosed = i.IsClosed
            }).ToList();

            session.Screenshots = data.Screenshots.Select(ss => new FileInfo(ss)).ToList();
            return session;
        }
    }
}
