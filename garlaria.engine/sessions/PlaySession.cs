/*
 * Models one run of a game: its start and end, measured duration, idle segments, matching
 * screenshots and submission status. Tick keeps Duration current while the game runs.
 * FinishSession stamps the end, closes any open idle segment and gathers screenshots. AFK and
 * active time are derived from the idle segments. ToPostSession and ToData turn the session into
 * the API payload and the stored record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Serilog;

using garlaria.engine.api.sessions;
using garlaria.engine.data.sessions;
using garlaria.engine.games;

namespace garlaria.engine.sessions
{
    public class PlaySession
    {
        private static readonly Serilog.ILogger logger = Log.ForContext<PlaySession>();

        public PlaySession()
        {
            Id = Guid.NewGuid();
            IdleTime = new List<IdleSegment>();
            Screenshots = new List<FileInfo>();
            EndDateTime = null;
            Duration = new TimeSpan(0, 0, 0);
        }

        public Guid Id { get; set; }
        public string RemoteId { get; set; }
        public InstalledGame Game { get; set; }
        public int ProcessId { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        public string Version { get; set; }
        public List<IdleSegment> IdleTime { get; set; }
        public List<FileInfo> Screenshots { get; set; }
        public SessionStatus Status { get; set; }
        public string Comments { get; set; }

        public bool IsSubmitted
        {
            get
            {
                return Status == SessionStatus.Submitted;
            }
        }

        public bool IsInvisible { get; set; }

        public bool IsComplete
        {
            get
            {
                return Status == SessionStatus.Complete;
            }
        }

        /// <summary>
        /// The last idle segment that is still open, or null when none is open.
        /// </summary>
        public IdleSegment CurrentIdleInformation
        {
            get
            {
                return IdleTime.LastOrDefault(x => !x.IsClosed);
            }
        }

        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Sums the seconds of every segment, open or closed, and truncates the total to whole
        /// seconds. For example, segments of 12.6 and 30.7 seconds give 43 seconds.
        /// </summary>
        public TimeSpan AfkDuration
        {
            get
            {
                double totalAfk = IdleTime.Sum(i => i.Duration);
                return new TimeSpan(0, 0, (int)totalAfk);
            }
        }

        public TimeSpan ActiveDuration
        {
            get
            {
                // For example, a 60-minute session with 43 seconds of AFK time gives 59 minutes 17
                // seconds active.
                return Duration - AfkDuration;
            }
        }

        public string Summary
        {
            get
            {
                StringBuilder message = new StringBuilder();

                if (EndDateTime == null) // In Progress
                {
                    message.AppendFormat("You've been playing '{0}' for {1} ", Game.Name, Duration);

                    // Idle time is mentioned only while the newest segment is still open. Its
                    // Duration is as of the last ContinueIdling call.
                    var idle = IdleTime.LastOrDefault();
                    if (idle != null && !idle.IsClosed)
                    {
                        message.AppendFormat("and have been idle for {0} seconds", idle.Duration);
                    }
                }
                else // Complete
                {
                    // Session times are compared against UtcNow elsewhere, so the start is
                    // converted to local time here only for display.
                    var localStartDateTime = StartDateTime.ToLocalTime();

                    message.AppendFormat(
                        "You played '{0}' starting at {1} on {2} for a total of {3}.  You spent {4} afk.",
                        Game.Name, 
                        localStartDateTime.ToShortTimeString(),
                        localStartDateTime.ToShortDateString(), 
                        Duration.ToString(),
                        AfkDuration.ToString());
                }

                return message.ToString();
            }
        }

        public void Tick()
        {
            // StartDateTime is subtracted from DateTime.UtcNow, so it is expected in UTC. Callers
            // must invoke this periodically to keep Duration, the idle warm-up check and Summary
            // current.
            Duration = DateTime.UtcNow  - StartDateTime;
        }

        public void FinishSession(DateTime? endDateTime = null)
        {
            Status = SessionStatus.Complete;
            // When endDateTime is given, both Duration and the closing of the open idle segment
            // use it instead of the current time.
            EndDateTime = endDateTime ?? DateTime.UtcNow;
            Duration = EndDateTime.Value - StartDateTime;
 
           var lastIdle = IdleTime.LastOrDefault();

            // Closing the open segment at the session end stops idle time from counting past the
            // end of play.
            if (lastIdle != null && !lastIdle.IsClosed)
            {
                lastIdle.Close(EndDateTime.Value.Ticks);
            }

            logger.Information($"Completing session '{Id}' for {Game.Name}.  Total time played was {ActiveDuration.ToReadableTime()}");

            // The screenshot scan touches the file system. Any failure is only logged as a
            // warning, so the session still completes.
            try
            {
                LoadScreenshots();
            }
            catch (Exception ex)
            {
                logger.Warning(ex, "Encountered an unexpected exception attempting to load screenshots on the session");
            }
        }

        /// <summary>
        /// Requires a finished session: EndDateTime.Value throws InvalidOperationException when
        /// EndDateTime is null. Durations are sent as seconds, and a null comment is sent as an
        /// empty string.
        /// </summary>
        public PostSession ToPostSession()
        {
            return new PostSession()
            {
                GameId = Game.GameId,
                StartDate = StartDateTime,
                EndDate = EndDateTime.Value,
                Version = Version,
                Duration = Duration.TotalSeconds,
                IsInvisible = IsInvisible,
                IdleDuration = AfkDuration.TotalSeconds,
                Platform = Game.Platform,
                Comments = Comments ?? string.Empty,
                IdleTime = IdleTime.Select(x => new IdleTime()
                {
                    Duration = x.Duration,
                    StartDate = x.StartDateTime,
                    IsClosed = x.IsClosed
                }).ToList()
            };
        }

        /// <summary>
        /// Produces the stored record that PlaySessionFactory.Create(PlaySessionData) reads back.
        /// GameId and GamePath together form the catalog key used there, and screenshots are saved
        /// as full paths.
        /// </summary>
        public PlaySessionData ToData()
        {
            return new PlaySessionData()
            {
                Id = Id,
                RemoteId = RemoteId,
                ProcessId = ProcessId,
                GamePath = Game.Directory,
                StartDateTime = StartDateTime,
                EndDateTime = EndDateTime,
                Duration = Duration.TotalSeconds,
                Status = (int)Status,
                IsSubmitted = IsSubmitted,
                IsInvisible = IsInvisible,
                IsComplete = IsComplete,
                Version = Version,
                GameId = Game.GameId,
                Comments = Comments,
                IdleTime = IdleTime.Select(x => x.ToData()).ToList(),
                Screenshots = Screenshots.Select(ss => ss.FullName).ToList()
            };
        }

        /// <summary>
        /// Rescans the game's screenshot folder and replaces Screenshots with every .jpg or .png
        /// file, in any letter case, whose creation or last-write time falls within the session. An
        /// open session uses the current time as its end.
        /// </summary>
        public void LoadScreenshots()
        {
            // No screenshot dir configured - nothing to do
            if (string.IsNullOrWhiteSpace(Game.ScreenshotDirectory))
            {
                return;
            }

            // FileInfo times are local, so the session bounds are converted to local time before
            // they are compared.
            DateTime startDate = StartDateTime.ToLocalTime();
            DateTime endDate = EndDateTime == null ? DateTime.Now.ToLocalTime() : EndDateTime.Value.ToLocalTime();

            List<string> screenshots = Directory.EnumerateFiles(Game.ScreenshotDirectory).ToList();
            logger.Debug($"Scanning {Game.ScreenshotDirectory} for files changed between {startDate} and {endDate} for session '{Id}'");
            // The previous count lets the log report only the files added since the last scan. For
            // example, 3 files before and 5 now logs 2.
            int screenshotCount = Screenshots.Count;

            Screenshots = screenshots.Select(x => new FileInfo(x))
                .Where(x => 
                    (x.CreationTime >= startDate && x.CreationTime <= endDate) || 
                    (x.LastWriteTime >= startDate && x.LastWriteTime <= endDate)
                ).Where(x => 
                    x.Extension.ToLower() == ".jpg" || 
                    x.Extension.ToLower() == ".png"
                ).AsParallel().ToList();

            if (Screenshots.Count != screenshotCount)
            {
                logger.Information($"Located {Screenshots.Count - screenshotCount} screenshots taken since last check for session '{Id}'");
            }
        }
    }
}
