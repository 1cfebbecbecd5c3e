/*
 * Holds the in-memory play sessions, grouped by installed game instance, and drives their life
 * cycle. StartSession adds a session for a newly seen process, and AttachSession adds one restored
 * from storage. FlagIdleSessions updates idle state, FinishSession or EndOpenSessions ends
 * sessions, the session adapter persists them and CleanupSession drops them. A session counts as
 * open while its EndDateTime is null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Serilog;

using garlaria.engine.catalog;
using garlaria.engine.data.sessions;
using garlaria.engine.games;
using garlaria.engine.messaging;
using garlaria.engine.monitors.idle;
using garlaria.engine.monitors.process;

namespace garlaria.engine.sessions.tracking
{
    public class PlaySessionTracker
    {
        private static readonly Serilog.ILogger logger = Log.ForContext<PlaySessionTracker>();

        private readonly IIdleMonitor idleMonitor;
        private readonly ISessionAdapter sessionAdapter;

        /// <summary>
        /// Keyed by Game.InstanceId. Each list can hold several sessions for the same instance,
        /// finished ones included, until CleanupSession removes the whole list.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, List<PlaySession>> sessions = new ConcurrentDictionary<Guid, List<PlaySession>>();
        private List<string> savedSessions = new List<string>();
        
        public PlaySessionTracker(IIdleMonitor idleMonitor, ISessionAdapter sessionAdapter)
        {
            this.idleMonitor = idleMonitor;
            this.sessionAdapter = sessionAdapter;
        }

        public List<PlaySession> OpenSessions
        {
            get
            {
                // Returns a new list, so callers may finish sessions while iterating over it.
                return this.sessions.Values.SelectMany(ps => ps.Where(p => p.EndDateTime == null)).ToList();
            }
        }

        public PlaySession Get(Guid id)
        {
            foreach (var session in this.sessions.Values)
            {
                var result = session.FirstOrDefault(s => s.Id == id);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        public bool HasOpenSession(InstalledGame game)
        {
            return GetOpenSession(game.InstanceId) != null;
        }

        public PlaySession StartSession(RunningGameProcess runningGame)
        {
            InstalledGame game = runningGame.Game;
            ProcessInfo process = runningGame.Process;

            PlaySession session = PlaySessionFactory.Create(game, process.ProcessId, process.FullName, process.StartDateTime);

            logger.Information($"Starting up session '{session.Id} for game {game.Name} in directory {game.Directory}");
            AddSessionToOpenSessionsDictionary(session);
            return session;
        }

        public void AttachSession(PlaySession playSession)
        {
            logger.Information($"Re-attaching to open session '{playSession.Id} for game {playSession.Game.Name} in directory {playSession.Game.Directory}");

            // The unmeasured span since the stored Duration is counted as idle. For example, a
            // session started at 10:00 with a stored Duration of 30 minutes and reattached at
            // 11:00 gets a closed segment from 10:30 lasting 1800 seconds.
            var openIdleSegment = playSession.IdleTime.FirstOrDefault(x => x.IsClosed == false);
            if (openIdleSegment == null)
            {
                // Ensure there's no gap where we don't know what happened - no need to determine anything / bail on game end, because the game is still open
                DateTime endOfLastIdle = playSession.StartDateTime.ToUniversalTime().Add(playSession.Duration);

                playSession.IdleTime.Add(new IdleSegment()
                {
                    StartDateTime = endOfLastIdle,
                    Duration = new TimeSpan(DateTime.UtcNow.Ticks - endOfLastIdle.Ticks).TotalSeconds,
                    IsClosed = true
                });
            }

            AddSessionToOpenSessionsDictionary(playSession);
        }

        public void SaveSession(PlaySession playSession)
        {
            // With no adapter, the save is skipped.
            sessionAdapter?.Save(playSession.ToData());
        }

        /// <summary>
        /// Removes every session held for the game instance, not only this one, and stops idle
        /// tracking for its process.
        /// </summary>
        public void CleanupSession(PlaySession playSession)
        {
            if (this.sessions.ContainsKey(playSession.Game.InstanceId))
            {
                this.sessions.TryRemove(playSession.Game.InstanceId, out List<PlaySession> result);
            }

            idleMonitor.RemoveProcess(playSession.ProcessId);
        }

        public void FinishSession(PlaySession playSession, DateTime? endDate = null)
        {
            if (playSession == null)
            {
                return;
            }
            
            playSession.FinishSession(endDate);
        }

        public void EndOpenSessions()
        {
            OpenSessions.ForEach(s => { FinishSession(s); });
        }

        public void CheckAndUpdateIdleState(PlaySession playSession)
        {
            // Duration comes from Tick, so a session under ten seconds at its last tick skips both
            // process registration and idle checks.
            int processId = playSession.ProcessId;

            // Don't do these things just yet
            if (playSession.Duration.TotalSeconds < 10)
            {
                return;
            }

            // The process is registered with the idle monitor lazily, on the first check after the
            // ten-second warm-up.
            if (!idleMonitor.IsProcessMonitored(processId))
            {
                idleMonitor.RegisterProcess(processId);
            }

            bool isIdle = idleMonitor.IsIdle(processId);

            IdleSegment lastIdleSegment = playSession.IdleTime.LastOrDefault();

            // Four transitions apply. Being idle with no segment, or with the last one closed,
            // opens a new segment. Not being idle with an open segment closes it, and staying idle
            // extends it. Not being idle with no open segment changes nothing.
            bool launchingIdle   = lastIdleSegment == null && isIdle == true;
            bool isNewIdle       = lastIdleSegment != null && lastIdleSegment.IsClosed == true  && isIdle == true;
            bool isCeasingIdle   = lastIdleSegment != null && lastIdleSegment.IsClosed == false && isIdle == false;
            bool isStillIdle     = lastIdleSegment != null && lastIdleSegment.IsClosed == false && isIdle == true;            

            if (launchingIdle || isNewIdle)
            {
                playSession.IdleTime.Add(new IdleSegment());
                return;
            }

            if (isCeasingIdle)
            {
                lastIdleSegment.Close();
                return;
            }

            if (isStillIdle)
            {
                lastIdleSegment.ContinueIdling();
                return;
            }
        }
        
        public void FlagIdleSessions()
        {
            OpenSessions.ForEach(CheckAndUpdateIdleState);
        }

        /// <summary>
        /// Returns the first unfinished session for the instance, or null when the instance is
        /// unknown or has no open session.
        /// </summary>
        private PlaySession GetOpenSession(Guid instanceId)
        {
            if (!this.sessions.ContainsKey(instanceId))
            {
                return null;
            }

            return this.sessions[instanceId].FirstOrDefault(ps => ps.EndDateTime == null);
        }

        /// <summary>
        /// Creates the instance's list on first use and then appends to it, so one instance can
        /// collect several sessions.
        /// </summary>
        private void AddSessionToOpenSessionsDictionary(PlaySession session)
        {
            if (!this.sessions.ContainsKey(session.Game.InstanceId))
            {
                this.sessions.TryAdd(session.Game.InstanceId, new List<PlaySession>());
            }

            this.sessions[session.Game.InstanceId].Add(session);
        }
    }
}
