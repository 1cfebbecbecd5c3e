/*
 * These tests build engine objects directly instead of going through the program's HTTP API. They
 * cover four pieces: the idle segments PlaySessionTracker opens and closes as a scripted idle
 * monitor flips state, and FileTools splitting a command line into folder and file name. They also
 * cover WindowsGameFileMatcher's recursive match over a temporary folder tree, and a
 * CancelableTimer stopped before its first tick. The idle test drives one PlaySession through
 * idle, active and idle again, then FinishSession, and counts the segments left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using garlaria.engine.api.games;
using garlaria.engine.files;
using garlaria.engine.games;
using garlaria.engine.monitors;
using garlaria.engine.monitors.idle;
using garlaria.engine.scanning.match;
using garlaria.engine.sessions;
using garlaria.engine.sessions.tracking;

namespace garlaria.tests
{
    public class RulesTests
    {
        [Fact]
        public void IdleSegments_OpenWhileIdleAndCloseWhenActiveAgain()
        {
            var idle = new ScriptedIdleMonitor { Idle = true };
            var tracker = new PlaySessionTracker(idle, null);
            var game = new WindowsInstalledGame(new Game { Id = "g-starfall", Name = "Starfall Tactics" }, "/games/Starfall/starfall.exe");
            var session = new PlaySession { Game = game, ProcessId = 42, StartDateTime = DateTime.UtcNow.AddSeconds(-5) };
            session.Tick();

            tracker.CheckAndUpdateIdleState(session);
            Assert.Empty(session.IdleTime); // not in the first ten seconds

            session.StartDateTime = DateTime.UtcNow.AddSeconds(-60);
            session.Tick();
            tracker.CheckAndUpdateIdleState(session);
            // A second check while still idle must leave the one open segment as it is; it does
            // not start another.
            tracker.CheckAndUpdateIdleState(session);
            Assert.False(Assert.Single(session.IdleTime).IsClosed);

            // Activity coming back closes the open segment rather than removing it.
            idle.Idle = false;
            tracker.CheckAndUpdateIdleState(session);
            Assert.True(session.IdleTime.Single().IsClosed);

            idle.Idle = true;
            tracker.CheckAndUpdateIdleState(session);
            // FinishSession closes the segment opened by the last idle check, so both segments end
            // closed.
            session.FinishSession();
            Assert.Equal(2, session.IdleTime.Count);
            Assert.All(session.IdleTime, segment => Assert.True(segment.IsClosed));
        }

        /// <summary>
        /// The unquoted line loses its argument, giving folder C:\Games\Starfall and file
        /// starfall.exe; the quoted one keeps its inner space, giving the file "harbor launcher"; a
        /// program without an extension still yields "runner".
        /// </summary>
        [Theory]
        [InlineData(@"C:\Games\Starfall\starfall.exe -windowed", @"C:\Games\Starfall", "starfall.exe")]
        [InlineData(@"""C:\Program Files\Harbor\harbor launcher"" --fullscreen", @"C:\Program Files\Harbor", "harbor launcher")]
        [InlineData(@"C:\Tools\runner --fast", @"C:\Tools", "runner")]
        public void CommandLines_GiveTheirProgramsFolderAndFile(string commandLine, string path, string fileName)
        {
            Assert.Equal(path, FileTools.GetPath(commandLine));
            Assert.Equal(fileName, FileTools.GetFileName(commandLine));
        }

        [Fact]
        public void SlowMatch_FindsGamesAndPassesOverTheIgnoredPaths()
        {
            var root = Directory.CreateTempSubdirectory("garlaria-match-").FullName;
            // The same file name under Windows/WinSxS and an uncatalogued setup.exe must both be
            // passed over, leaving a single match.
            foreach (var file in new[] { "Games/Starfall/starfall.exe", "Windows/WinSxS/starfall.exe", "Games/Tools/setup.exe" })
            {
                ProgramFixture.Install(Path.Combine(root, file));
            }
            var matcher = new WindowsGameFileMatcher();
            matcher.Initialize(new List<Game>
            {
                new Game { Id = "g-starfall", Name = "Starfall Tactics", Application = new Application { Executables = new List<string> { "starfall.exe" } } }
            });

            var game = Assert.Single(matcher.PerformRecursiveSlowMatch(new DirectoryInfo(root)));
            Assert.Equal(Path.Combine(root, "Games", "Starfall"), game.Directory);
            // The key joins game id and folder with a colon, for example
            // g-starfall:<root>/Games/Starfall, and ToData must carry it unchanged.
            Assert.Equal($"g-starfall:{game.Directory}", game.Key);
            Assert.Equal(game.Key, game.ToData().Key);
        }

        [Fact]
        public async Task Timer_StoppedRightAfterItStarts_NeverTicks()
        {
            var ticks = 0;
            // Interlocked is used because the callback may run on a timer thread rather than the
            // test's own.
            var timer = CancelableTimer.CreateAndStart(50, () => Interlocked.Increment(ref ticks));
            Assert.Equal(50, timer.Interval);
            timer.Stop();
            // Waiting 300 ms spans six 50 ms intervals, so any tick that escaped Stop would show
            // up in the count.
            await Task.Delay(300);
            Assert.Equal(0, ticks);
        }

        /// <summary>
        /// Reports every process as monitored and lets the test set idleness directly; registering
        /// and removing processes do nothing.
        /// </summary>
        private class ScriptedIdleMonitor : IIdleMonitor
        {
            public bool Idle { get; set; }
            public void RegisterProcess(int processId) { }
            public bool IsIdle(int processId) => Idle;
            public bool IsProcessMonitored(int processId) => true;
            public void RemoveProcess(int processId) { }
        }
    }
}
