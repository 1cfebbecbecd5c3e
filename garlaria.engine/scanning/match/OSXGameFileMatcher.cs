/*
 * Finds installed games under a macOS directory by querying Spotlight through mdfind, in two
 * passes over its results. Initialize must run first: it splits the catalog into games listing
 * Windows executables and games listing bundles, and one game may be in both. PerformMatch matches
 * .exe files by file name, then application results by bundle path, raising FileChecked for each
 * entry and GameLocated for each new find. IsCancelRequested is checked before the scan and at
 * every entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Serilog;
using garlaria.engine.api.games;
using garlaria.engine.games;
using garlaria.engine.games.events;
using garlaria.engine.progress;
using garlaria.engine.progress.events;

namespace garlaria.engine.scanning.match
{
    public class OSXGameFileMatcher : IGameFileMatcher
    {
        #region Class Variables

        private IEnumerable<Game> bundleBasedApplications;
        private IEnumerable<Game> executableBasedApplications;

        private static readonly ILogger logger = Log.ForContext<OSXGameFileMatcher>();

        #endregion

        #region IGameFileMatcher Implementation

        public bool IsCancelRequested { get; set; }

        public event EventHandler<InstalledGameEventArgs> GameLocated;

        public event EventHandler<ProgressUpdatedEventArgs> FileChecked;

        public void Initialize(IEnumerable<Game> games)
        {
            bundleBasedApplications = games.Where(game => game.Application?.Bundles != null && game.Application.Bundles.Any());
            executableBasedApplications = games.Where(game => game.Application?.Executables != null && game.Application.Executables.Any());
        }

        public List<InstalledGame> PerformMatch(DirectoryInfo directory)
        {
            var games = new List<InstalledGame>();
            
            // /System is skipped only when it is the scan root itself, compared exactly.
            if (IsCancelRequested || directory.FullName == "/System")
            {
                return games;
            }

            logger.Debug($"Looking for executables in {directory.FullName}");

            // The Spotlight query matches names ending in .exe; OfType below keeps only files and
            // drops directories with such names.
            var executables = GetFileNames(directory, "(kMDItemFSName=\"*.exe\")");
            
            var foundPaths = new List<string>();
            
            logger.Debug($"Located {executables.Count()} executables inside of {directory.FullName}");
            foreach (var match in executables.OfType<FileInfo>())
            {
                try
                {
                    if (IsCancelRequested) break;
                    
                    FileChecked?.Invoke(this, new ProgressUpdatedEventArgs(ProgressType.Scan, match.FullName));
                    
                    // Matches on file name alone, ignoring case, and the first catalog game
                    // listing that name wins.
                    var game = executableBasedApplications.Where(application => application.Application.Executables.Contains(match.Name, StringComparer.InvariantCultureIgnoreCase)).FirstOrDefault();
                    
                    // Only one game per directory: another matching .exe in an already matched
                    // folder is skipped.
                    if (game == null || foundPaths.Contains(match.DirectoryName)) continue;
                    
                    var installedGame = InstalledGameFactory.Create(game, match.FullName);
                    GameLocated?.Invoke(this, new InstalledGameEventArgs(installedGame, InstalledGameActions.Located));
                    games.Add(installedGame);
                    foundPaths.Add(match.DirectoryName);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Unable to match the executable {File}", match.FullName);
                }
            }
            
            logger.Debug($"Looking for application bundles in {directory.FullName}");

            // Results are wrapped as DirectoryInfo or FileInfo by their attributes, so both kinds
            // reach this loop.
            var apps = GetFileNames(directory, "kind:app");

            logger.Debug($"Located {apps.Count()} applications inside of {directory.FullName}");
            
            foreach (var match in apps)
            {
                try
                {
                    if (IsCancelRequested) break;
                    
                    FileChecked?.Invoke(this, new ProgressUpdatedEventArgs(ProgressType.Scan, match.FullName));
                    
                    string path = null;
                    Game matchedGame = null;
                    // Every game and bundle is checked without stopping, so when several match,
                    // the last one wins.
                    foreach (var game in bundleBasedApplications)
                    {
                        foreach (string bundle in game.Application.Bundles)
                        {
                            // Normalizes the catalog bundle: backslashes become the separator,
                            // doubled separators collapse, and a leading separator is added, so
                            // "Games\\Foo.app" becomes "/Games/Foo.app".
                            var normalizedBundle = bundle.Replace(@"\",Path.DirectorySeparatorChar.ToString());
                            var normalizedBundleWithoutDoubles = normalizedBundle.Replace($"{Path.DirectorySeparatorChar}{Path.DirectorySeparatorChar}", Path.DirectorySeparatorChar.ToString());
                            var relativeBundle = Path.Combine(Path.DirectorySeparatorChar.ToString(), normalizedBundleWithoutDoubles);

                            // For "/Volumes/Data/Games/Foo.app", the last occurrence of
                            // "/Games/Foo.app" starts after "/Volumes/Data", which becomes the
                            // install path.
                            var index = match.FullName.LastIndexOf(relativeBundle, StringComparison.InvariantCultureIgnoreCase);
                            if (index >= 0)
                            {
                                path = match.FullName.Substring(0, index);
                                matchedGame = game;
                            }
                            else if (bundle.Contains(".app/"))
                            {
                                // A bundle naming a file inside an .app matches only when that
                                // file exists relative to the found directory's parent, which then
                                // becomes the path.
                                if(match is DirectoryInfo directoryInfo && File.Exists(Path.Combine(directoryInfo.Parent.FullName, normalizedBundleWithoutDoubles)))
                                {
                                    path = directoryInfo.Parent.FullName;
                                    matchedGame = game;
                                }
                            }
                        }
                    }
                    
                    // Skips a game already added by either pass, comparing the catalog Id with
                    // each found game's GameId.
                    if (matchedGame != null && games.Find(game => matchedGame.Id == game.GameId) == null)
                    {
                        var installedGame = InstalledGameFactory.Create(matchedGame, match.FullName, path);
                        GameLocated?.Invoke(this, new InstalledGameEventArgs(installedGame, InstalledGameActions.Located));
                        games.Add(installedGame);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Unable to match the application {File}", match.FullName);
                }
            }

            return games;
        }

        /// <summary>
        /// There is no slow recursive search on macOS; this returns an empty list.
        /// </summary>
        public List<InstalledGame> PerformRecursiveSlowMatch(DirectoryInfo directory) => new List<InstalledGame>();

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs mdfind limited to the directory and wraps each result path. ArgumentList passes the
        /// path and query as separate arguments, so spaces in the path need no quoting.
        /// </summary>
        private List<FileSystemInfo> GetFileNames(DirectoryInfo directory, string query)
        {
            var list = new List<FileSystemInfo>();
            
            using var process = new System.Diagnostics.Process()
            {
                StartInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "mdfind",
                    ArgumentList = { "-onlyin", directory.FullName, query },
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                },
                EnableRaisingEvents = true,
            };

            process.Start();
            
            // Output is read to the end before waiting, so a full output pipe cannot stall mdfind.
            var result = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            
            var matches = result.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            
            foreach (var match in matches)
            {
                try
                {
                    // A path whose attributes cannot be read, such as one removed since the
                    // search, is logged and left out.
                    if (File.GetAttributes(match).HasFlag(FileAttributes.Directory))
                    {
                        list.Add(new DirectoryInfo(match));
                    }
                    else
                    {
                        list.Add(new FileInfo(match));
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Unable to read the search result {File}", match);
                }
            }

            return list;
        }

        #endregion
    }
}
