/*
 * Start polls the saved drive list every five seconds and keeps one FileSystemWatcher per listed
 * drive that exists, dropping watchers for drives no longer listed or no longer present and
 * announcing the missing ones with DriveRemovedEventArgs. Watcher events are handled on the
 * watchers' own threads: a new directory or .exe is matched against the master catalog, and a
 * deleted path is compared with the paths of the installed games. Findings go out as
 * InstalledGameEventArgs on the message bus; this class only reads the catalogs and keeps no list
 * of games of its own.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Serilog;
using garlaria.engine.catalog;
using garlaria.engine.data.settings;
using garlaria.engine.files.events;
using garlaria.engine.games.events;
using garlaria.engine.messaging;
using garlaria.engine.scanning.match;

namespace garlaria.engine.monitors.files
{
    // Watches the monitored drives for games that are installed or removed, and for drives that go away
    public class FileMonitor
    {
        private static readonly ILogger logger = Log.ForContext<FileMonitor>();

        /// <summary>
        /// Keyed by the drive string as saved in settings; a concurrent dictionary because the
        /// timer callback and Stop can reach it from different threads.
        /// </summary>
        private readonly ConcurrentDictionary<string, FileSystemWatcher> watchers = new ConcurrentDictionary<string, FileSystemWatcher>();
        /// <summary>
        /// The platform is chosen once per monitor and this one matcher is shared by every watcher,
        /// which is why OnCreated locks on it.
        /// </summary>
        private readonly IGameFileMatcher matcher = RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? (IGameFileMatcher)new OSXGameFileMatcher() : new WindowsGameFileMatcher();
        private readonly IMessageBus messageBus;
        private readonly IApplicationSettingsAdapter settingsAdapter;
        private readonly IGameCatalog gameCatalog;
        private readonly UserGameCatalog userGameCatalog;
        /// <summary>
        /// Null until Start runs; Stop checks for that.
        /// </summary>
        private CancelableTimer timer;

        public FileMonitor(IMessageBus messageBus, IApplicationSettingsAdapter settingsAdapter, IGameCatalog gameCatalog, UserGameCatalog userGameCatalog)
        {
            this.messageBus = messageBus;
            this.settingsAdapter = settingsAdapter;
            this.gameCatalog = gameCatalog;
            this.userGameCatalog = userGameCatalog;
        }

        public void Start()
        {
            // The first pass runs at once, so drives are watched before the first five-second
            // tick.
            UpdateWatchedDrives();
            timer = CancelableTimer.CreateAndStart(TimeSpan.FromSeconds(5), UpdateWatchedDrives);
        }

        public void Stop()
        {
            timer?.Stop();
            // The keys are copied to a list first so the loop works on a fixed set while
            // StopWatching removes entries.
            foreach (var drive in watchers.Keys.ToList())
            {
                StopWatching(drive);
            }
        }

        private void UpdateWatchedDrives()
        {
            // Read fresh on every pass, so a drive list saved in settings takes effect within one
            // tick.
            var drives = settingsAdapter.Get().MonitoredDrives;
            // Drives taken out of the settings are unwatched without sending
            // DriveRemovedEventArgs.
            foreach (var drive in watchers.Keys.Where(d => !drives.Contains(d)).ToList())
            {
                StopWatching(drive);
            }

            foreach (var drive in drives)
            {
                var isWatched = watchers.ContainsKey(drive);
                var exists = Directory.Exists(drive);
                // Four cases: watched and present stays as it is; watched and missing is stopped
                // and announced; unwatched and present starts being watched; unwatched and missing
                // waits. A drive that comes back after removal is watched again on the next pass.
                if (isWatched && !exists)
                {
                    logger.Information("The monitored drive '{Drive}' went away", drive);
                    StopWatching(drive);
                    messageBus.SendMessage(new DriveRemovedEventArgs(drive));
                }
                else if (!isWatched && exists)
                {
                    Watch(drive);
                }
            }
        }

        private void Watch(string drive)
        {
            FileSystemWatcher watcher = null;
            try
            {
                // IncludeSubdirectories lets a single watcher per drive cover the whole tree below
                // it.
                watcher = new FileSystemWatcher(drive) { IncludeSubdirectories = true };
                watcher.Created += (sender, args) => OnCreated(args.FullPath);
                // A rename counts as removal of the old path plus creation of the new one, so a
                // renamed game folder is reported removed and then matched again.
                watcher.Renamed += (sender, args) =>
                {
                    OnDeleted(args.OldFullPath);
                    OnCreated(args.FullPath);
                };
                watcher.Deleted += (sender, args) => OnDeleted(args.FullPath);
                watcher.EnableRaisingEvents = true;
                // The watcher is stored only after events are enabled; if anything before this
                // throws, the drive stays unwatched and the next tick tries again.
                watchers[drive] = watcher;
            }
            catch (Exception ex)
            {
                // watcher is null when the constructor itself threw.
                watcher?.Dispose();
                logger.Warning(ex, "Unable to watch the drive '{Drive}'", drive);
            }
        }

        private void StopWatching(string drive)
        {
            // TryRemove makes stopping a drive that is not watched do nothing.
            if (watchers.TryRemove(drive, out var watcher))
            {
                watcher.Dispose();
            }
        }

        private void OnCreated(string path)
        {
            // Paths that are neither a directory nor an .exe are skipped, e.g.
            // C:\Games\X\readme.txt; the extension check ignores case, so GAME.EXE passes.
            if (!Directory.Exists(path) && !path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            try
            {
                // A new executable is matched through its folder: C:\Games\X\x.exe runs the match
                // on C:\Games\X.
                var directory = Directory.Exists(path) ? new DirectoryInfo(path) : new FileInfo(path).Directory;
                // Watchers for different drives raise events on separate threads, and Initialize
                // followed by PerformMatch has to run as one step on the shared matcher.
                lock (matcher)
                {
                    // Loaded again for every event, so each match uses the current local catalog.
                    matcher.Initialize(gameCatalog.Games);
                    // Games already in the user's catalog are passed over, so another file
                    // appearing inside an installed game's folder does not report that game twice.
                    foreach (var game in matcher.PerformMatch(directory).Where(g => !userGameCatalog.IsGameInCatalog(g)))
                    {
                        logger.Information("The game '{Name}' was installed in {Directory}", game.Name, game.Directory);
                        messageBus.SendMessage(new InstalledGameEventArgs(game, InstalledGameActions.Created));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error is logged and only this event is dropped; the watcher keeps running.
                logger.Warning(ex, "Unable to match the new file {Path} against the catalog", path);
            }
        }

        private void OnDeleted(string path)
        {
            // Matches the game file itself or anything beneath a deleted folder: deleting
            // C:\Games\X matches C:\Games\X\x.exe, and the added separator keeps C:\Games\X2\y.exe
            // from matching.
            var removed = userGameCatalog.Games.Values.Where(g =>
                g.FullName.Equals(path, StringComparison.InvariantCultureIgnoreCase) ||
                g.FullName.StartsWith(path + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase));
            // ToList fixes the matches before any message is sent, so the query is not still
            // reading the catalog while handlers run.
            foreach (var game in removed.ToList())
            {
                logger.Information("The game '{Name}' was removed from {Directory}", game.Name, game.Directory);
                messageBus.SendMessage(new InstalledGameEventArgs(game, InstalledGameActions.Removed));
            }
        }
    }
}
