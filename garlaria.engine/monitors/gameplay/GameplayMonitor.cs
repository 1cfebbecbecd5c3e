/*
 * On each ProcessMonitor tick the running processes are compared with the user's catalog games
 * plus any registered ones: a newly seen game opens a session, sessions whose process still runs
 * are ticked, the others are closed, and every open session is then saved and announced. Sessions
 * live in a PlaySessionTracker, and each change is raised both as a C# event and on the message
 * bus. A lock keeps a tick apart from Stop and ReconcileSessions; a tick that finds it held is
 * skipped, not queued. Private mode and automatic submission change how new and closed sessions
 * are handled.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Serilog;
using garlaria.engine.catalog;
using garlaria.engine.data.sessions;
using garlaria.engine.data.settings;
using garlaria.engine.games;
using garlaria.engine.messaging;
using garlaria.engine.monitors.gameplay.events;
using garlaria.engine.monitors.idle;
using garlaria.engine.monitors.process;
using garlaria.engine.sessions;
using garlaria.engine.sessions.events;
using garlaria.engine.sessions.submission;
using garlaria.engine.sessions.tracking;
using garlaria.engine.settings.events;

namespace garlaria.engine.monitors.gameplay
{
    // Times every play session of the user's games from the running processes
    public class GameplayMonitor : IGameplayMonitor,
        IEventHandler<PrivateModeEventArgs>,
        IEventHandler<PlaySessionEventArgs>,
        IEventHandler<SessionSubmissionIgnoredEventArgs>
    {
        private static readonly ILogger logger = Log.ForContext<GameplayMonitor>();

        /// <summary>
        /// Guards the tracker's sessions so OnTick cannot run at the same time as Stop or
        /// ReconcileSessions.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// Keyed by InstalledGame.Key, so registering the same game id and directory again replaces
        /// the earlier entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, InstalledGame> registeredGames = new ConcurrentDictionary<string, InstalledGame>();
        private readonly ProcessMonitor processMonitor;
        private readonly PlaySessionTracker tracker;
        private readonly IProcessHelper processHelper;
        private readonly UserGameCatalog catalog;
        private readonly ISessionSubmissionQueue submissionQueue;
        private readonly IMessageBus messageBus;
        private readonly IApplicationSettingsAdapter settingsAdapter;
        private bool isPrivateMode;

        public GameplayMonitor(IProcessHelper processHelper, IIdleMonitor idleMonitor, ISessionAdapter sessionAdapter, UserGameCatalog catalog,
            ISessionSubmissionQueue submissionQueue, IMessageBus messageBus, IApplicationSettingsAdapter settingsAdapter)
        {
            this.processHelper = processHelper;
            this.catalog = catalog;
            this.submissionQueue = submissionQueue;
            this.messageBus = messageBus;
            this.settingsAdapter = settingsAdapter;
            tracker = new PlaySessionTracker(idleMonitor, sessionAdapter);
            processMonitor = new ProcessMonitor { ProcessHelper = processHelper };
            // Ticks arrive on the process monitor's schedule, and OnTick does all the session
            // work.
            processMonitor.Tick += (sender, args) => OnTick(args.ExecutingProcesses);
        }

        public event EventHandler<PlaySessionEventArgs> SessionOpened;

        public event EventHandler<PlaySessionEventArgs> SessionClosed;

        public event EventHandler<PlaySessionEventArgs> SessionUpdated;

        public PlaySession this[Guid id] => tracker.Get(id);

        /// <summary>
        /// When set, each session is handed to the submission queue as soon as it closes.
        /// </summary>
        public bool AutomaticallySubmitSessions { get; set; }

        public bool HasOpenSessions => tracker.OpenSessions.Any();

        public void Start()
        {
            // Private mode is applied from saved settings before ticks begin, so the first
            // sessions already get the right visibility.
            SetPrivateMode(settingsAdapter.Get().IsPrivateModeEnabled);
            // The queue starts before the process monitor, so it is running before any session can
            // close.
            submissionQueue.Start();
            processMonitor.Start();
        }

        // Open sessions are saved and left open, for the next start to reconcile
        public void Stop()
        {
            // Stopping the monitor first prevents new ticks; the lock then waits for a tick
            // already running to finish.
            processMonitor.Stop();
            lock (sync)
            {
                tracker.OpenSessions.ForEach(tracker.SaveSession);
            }
        }

        public void RegisterGame(InstalledGame game)
        {
            // The indexer replaces any earlier game with the same Key instead of throwing.
            registeredGames[game.Key] = game;
        }

        public void SetPrivateMode(bool isPrivate)
        {
            isPrivateMode = isPrivate;
            if (isPrivate)
            {
                // Turning private mode on hides the sessions already open; turning it off leaves
                // them hidden, and only sessions opened afterwards are visible.
                tracker.OpenSessions.ForEach(s => s.IsInvisible = true);
            }
        }

        public void ReconcileSessions(List<PlaySession> sessions)
        {
            // The process list is read once, before taking the lock, and used for every session.
            var processes = processHelper.GetProcesses().ToList();
            lock (sync)
            {
                foreach (var session in sessions)
                {
                    if (processHelper.IsGameProcessStillRunning(session, processes))
                    {
                        // A session whose game still runs is taken back as open, saved and
                        // announced as Opened, as if it had just started.
                        tracker.AttachSession(session);
                        tracker.SaveSession(session);
                        Raise(SessionOpened, session, PlaySessionActions.Opened);
                    }
                    else
                    {
                        logger.Information($"The game of session '{session.Id}' is no longer running; closing it at its last known time");
                        // A stopped game's session ends at its start plus the recorded duration:
                        // started at 10:00 with 45 minutes recorded, it ends at 10:45, not at the
                        // time of this call.
                        CloseSession(session, session.StartDateTime.Add(session.Duration));
                    }
                }
            }
        }

        private void OnTick(List<ProcessInfo> processes)
        {
            // A tick that cannot take the lock at once is dropped rather than waiting; the next
            // tick sees the processes again.
            if (!Monitor.TryEnter(sync))
            {
                return;
            }

            try
            {
                // Catalog games and registered games are merged, and ignored games are left out of
                // matching.
                var games = catalog.Games.Values.Concat(registeredGames.Values).Where(g => !g.IsIgnored).ToList();
                foreach (var process in processes)
                {
                    var runningGame = processHelper.IsProcessRunningGame(process, games);
                    // One open session per game: another process of a game already being timed is
                    // passed over.
                    if (runningGame == null || tracker.HasOpenSession(runningGame.Game))
                    {
                        continue;
                    }

                    var session = tracker.StartSession(runningGame);
                    // Set from the current private mode before the first save, so the stored
                    // record has it from the start.
                    session.IsInvisible = isPrivateMode;
                    tracker.SaveSession(session);
                    Raise(SessionOpened, session, PlaySessionActions.Opened);
                }

                foreach (var session in tracker.OpenSessions)
                {
                    // A session whose game still runs has Tick called; one whose game stopped is
                    // closed here.
                    if (processHelper.IsGameProcessStillRunning(session, processes))
                    {
                        session.Tick();
                    }
                    else
                    {
                        CloseSession(session);
                    }
                }

                // Idle flagging runs after the closes and before the saves, so each Updated
                // announcement carries the flagged state.
                tracker.FlagIdleSessions();
                foreach (var session in tracker.OpenSessions)
                {
                    tracker.SaveSession(session);
                    Raise(SessionUpdated, session, PlaySessionActions.Updated);
                }
            }
            catch (Exception ex)
            {
                // Any error ends the tick early and is only logged; the finally block still
                // releases the lock so later ticks run.
                logger.Error(ex, "An unexpected error occurred tracking the play sessions");
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        private void CloseSession(PlaySession session, DateTime? endDate = null)
        {
            // The session is finished, saved and cleaned up before Closed is raised, so listeners
            // get a finished, saved session.
            tracker.FinishSession(session, endDate);
            tracker.SaveSession(session);
            tracker.CleanupSession(session);
            Raise(SessionClosed, session, PlaySessionActions.Closed);

            if (AutomaticallySubmitSessions)
            {
                // Submission comes only after Closed has been raised.
                submissionQueue.SubmitSession(session);
            }
        }

        private void Raise(EventHandler<PlaySessionEventArgs> handler, PlaySession session, PlaySessionActions action)
        {
            var args = new PlaySessionEventArgs(session, action);
            // Both delivery paths get the same args object; the null checks cover no subscribers
            // and no bus.
            handler?.Invoke(this, args);
            messageBus?.SendMessage(args, this);
        }

        void IEventHandler<PrivateModeEventArgs>.HandleMessage(PrivateModeEventArgs message)
        {
            SetPrivateMode(message.IsPrivate);
        }

        // The submission queue's status of a session is kept
        void IEventHandler<PlaySessionEventArgs>.HandleMessage(PlaySessionEventArgs message)
        {
            // Only Submitting and Submitted are saved; Opened, Updated and Closed messages,
            // including those this class sends on the bus, are left alone here.
            if (message.Action == PlaySessionActions.Submitting || message.Action == PlaySessionActions.Submitted)
            {
                tracker.SaveSession(message.PlaySession);
            }
        }

        void IEventHandler<SessionSubmissionIgnoredEventArgs>.HandleMessage(SessionSubmissionIgnoredEventArgs message)
        {
            // An ignored submission is saved too, so its state is kept like that of submitted
            // sessions.
            tracker.SaveSession(message.PlaySession);
        }
    }
}
