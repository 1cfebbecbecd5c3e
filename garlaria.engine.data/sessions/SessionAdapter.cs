/*
 * Persists play sessions in the shared LiteDB repository and answers the queries that separate
 * finished, unfinished and all sessions. Every read goes through GetData, which hands a LINQ
 * predicate to the repository query. Get also loads the catalog entry the session refers to, since
 * that link is not stored with the session. The session status is kept as the integer value of
 * SessionStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LiteDB;
using Serilog;
using garlaria.engine.data.catalog;

namespace garlaria.engine.data.sessions
{
    /// <summary>
    /// Stored as an int in PlaySessionData.Status, so existing members must keep their numbers.
    /// </summary>
    public enum SessionStatus
    {
        Unknown = 0,
        Active = 1,
        Complete = 2,
        Submitted = 3,
        Ignored = 4,
        Submitting = 5,
        Error=99
    }

    public class SessionAdapter : ISessionAdapter
    {
        #region Private Variables

        private static readonly ILogger logger = Log.ForContext<SessionAdapter>();

        #endregion Private Variables

        #region Public Methods

        public IEnumerable<PlaySessionData> List()
        {
            // Sorting happens after the query returns, newest start time first.
            return GetData(x => true).OrderByDescending(x => x.StartDateTime);
        }

        public IEnumerable<PlaySessionData> ListFinishedUnsubmitted()
        {
            // Only sessions with an end time and status Complete (2) match; Submitting (5),
            // Submitted (3) and Error (99) sessions are left out.
            return GetData(x => x.EndDateTime != null && x.Status == (int)SessionStatus.Complete);
        }

        public IEnumerable<PlaySessionData> ListIncomplete()
        {
            // Matches sessions that have no end time, are not marked complete and have some
            // recorded duration; a session at zero duration is not returned.
            return GetData(x => x.EndDateTime == null && x.IsComplete == false && x.Duration > 0);
        }

        public PlaySessionData Get(Guid id)
        {
            var playSession = GetData(x => x.Id == id).FirstOrDefault();
            if (playSession != null)
            {
                // Game is not persisted, so it is looked up here by GameId and stays null when no
                // catalog entry matches.
                playSession.Game = RepositoryFactory.Repository.Query<CatalogGameData>().Where(g => g.Id == playSession.GameId).FirstOrDefault();
            }
            return playSession;
        }


        public void Save(PlaySessionData session)
        {
            try
            {
                RepositoryFactory.Repository.Upsert(session);
            }
            catch (Exception x)
            {
                logger.Warning(x, "An unexpected error occurred saving the play session");
            }
        }
        public void Delete(Guid id)
        {
            // Unlike Save, failures here are not caught and reach the caller.
            RepositoryFactory.Repository.Delete<PlaySessionData>(id);
        }

        #endregion Public Methods

        #region Private Methods

        private IEnumerable<PlaySessionData> GetData(Expression<Func<PlaySessionData, bool>> query)
        {
            return RepositoryFactory.Repository.Query<PlaySessionData>().Where(query).ToEnumerable();
        }

        #endregion Private Methods
    }

    public class IdleTimeData
    {
        #region Public Properties

        public DateTime StartDateTime { get; set; }
        public double Duration { get; set; }
        public bool IsClosed { get; set; }

        #endregion Public Properties
    }

    public class PlaySessionData
    {
        #region Constructors

        public PlaySessionData()
        {
            // New sessions start with empty lists, so callers can add idle periods and screenshots
            // without null checks.
            IdleTime = new List<IdleTimeData>();
            Screenshots = new List<string>();
        }

        #endregion Constructors

        #region Public Properties



        public Guid Id { get; set; }
        public string RemoteId { get; set; }
        public int ProcessId { get; set; }
        public string GameId { get; set; }
        public string GamePath { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        public double Duration { get; set; }
        public bool IsSubmitted { get; set; }
        public bool IsInvisible { get; set; }
        public bool IsComplete { get; set; }
        public int Status { get; set; }
        public string Version { get; set; }
        public List<IdleTimeData> IdleTime { get; set; }
        public List<string> Screenshots { get; set; }
        public string Comments { get; set; }
        [BsonIgnore]
        public CatalogGameData Game { get; set; }

        #endregion Public Properties
    }
}
