/*
 * Finds installed games under a Windows directory by listing .exe files and matching their paths
 * against each game's executable entries. PerformMatch lists files with a glob matcher, and
 * PerformRecursiveSlowMatch uses ProtectedFileSystemEnumerable. Both pass the ignore list and hand
 * the paths to MatchGamesFromFiles, which raises FileChecked per file and GameLocated per new
 * match. Initialize must run first and keeps only games that list executables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.FileSystemGlobbing;
using Serilog;
using garlaria.engine.api.games;
using garlaria.engine.files;
using garlaria.engine.games;
using garlaria.engine.games.events;
using garlaria.engine.progress;
using garlaria.engine.progress.events;

namespace garlaria.engine.scanning.match
{
    public class WindowsGameFileMatcher : IGameFileMatcher
    {
        #region Class Variables

        /// <summary>
        /// Relative folder paths left out of both searches, wherever they appear below the root.
        /// </summary>
        private static readonly List<string> pathsToIgnore = new List<string>(new string[] { "Windows\\WinSxS", "Windows\\servicing\\LCU" });
        
        private static readonly ILogger logger = Log.ForContext<WindowsGameFileMatcher>();
        
        private IEnumerable<Game> games;
        
        #endregion

        #region IGameFileMatcher Implementation

        public bool IsCancelRequested { get; set; }

        public event EventHandler<InstalledGameEventArgs> GameLocated;

        public event EventHandler<ProgressUpdatedEventArgs> FileChecked;

        public void Initialize(IEnumerable<Game> games)
        {
            this.games = games.Where(game => game.Application?.Executables != null && game.Application.Executables.Any());
        }

        public List<InstalledGame> PerformMatch(DirectoryInfo directory)
        {
            if (IsCancelRequested) return new List<InstalledGame>();

            var matcher = new Matcher();
            matcher.AddInclude(@"**\*.exe");
            // Each ignored folder gets a **\ prefix so it is excluded at any depth.
            matcher.AddExcludePatterns(pathsToIgnore.Select(path => $@"**\{path}"));
            var matchingFiles = matcher.GetResultsInFullPath(directory.FullName);
            return MatchGamesFromFiles(matchingFiles, directory.FullName);
        }
        
        public List<InstalledGame> PerformRecursiveSlowMatch(DirectoryInfo directory)
        {
            if (IsCancelRequested) return new List<InstalledGame>();
            
            var matchingFiles = new ProtectedFileSystemEnumerable(directory, "*.exe", SearchOption.AllDirectories, pathsToIgnore)
                .Select(x => x.FullName);
            return MatchGamesFromFiles(matchingFiles, directory.FullName);
        }

        private List<InstalledGame> MatchGamesFromFiles(IEnumerable<string> matchingFiles, string directoryFullName)
        {
            // Keyed by the matched file's directory, so each folder yields at most one game.
            var foundGames = new Dictionary<string, InstalledGame>();
            
            foreach (var fullFile in matchingFiles)
            {
                // Cancelling ends the loop, and the games found so far are still returned.
                if (IsCancelRequested) break;
                
                FileChecked?.Invoke(this, new ProgressUpdatedEventArgs(ProgressType.Scan, fullFile));
                    
                Game      matchedGame = null;
                string    path        = null;

                logger.Debug($"Checking {fullFile} for matches against the game catalog");
                foreach (var pair in games.SelectMany(game => game.Application.Executables, (game, executable) => new { game, executable }))
                {
                    // The executable entry gets '/' turned into the separator and a leading
                    // separator, then is searched in the full path ignoring case: "bin/Game.exe"
                    // becomes "\bin\Game.exe" and matches "D:\Games\Foo\bin\Game.exe".
                    var index = fullFile.LastIndexOf(Path.Combine(Path.DirectorySeparatorChar.ToString(), pair.executable.Replace('/', Path.DirectorySeparatorChar)), StringComparison.InvariantCultureIgnoreCase);
                    
                    if (index >= 0)
                    {
                        // The path is the file's own folder, "D:\Games\Foo\bin" in that example,
                        // not the text before the match.
                        path   = fullFile.Substring(0,     fullFile.LastIndexOf(Path.DirectorySeparatorChar));
                        matchedGame = pair.game;
                        // The first matching game and executable pair wins.
                        break;
                    }
                }
                    
                if (matchedGame != null)
                {
                    // A later match in the same folder, even for another game, is logged and
                    // skipped.
                    if (foundGames.ContainsKey(path))
                    {
                        logger.Information($"Found a match for {matchedGame.Name} at {fullFile} but we've already matched to the directory {path}.  Skipping this match");
                    }
                    else
                    {
                        logger.Debug($"Matched {fullFile} to {matchedGame.Name}");
                        var installedGame = InstalledGameFactory.Create(matchedGame, fullFile, path);
                        GameLocated?.Invoke(this, new InstalledGameEventArgs(installedGame, InstalledGameActions.Located));
                        foundGames.Add(path, installedGame);
                    }
                }
            }
            
            logger.Information($"Matched {foundGames.Values.Count} game executables inside of {directoryFullName} out of a total of {matchingFiles.Count()} available matches");
            
            return foundGames.Values.ToList();
        }

        #endregion
    }
}
