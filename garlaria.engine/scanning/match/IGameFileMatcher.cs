/*
 * Matches files in a directory against the games passed to Initialize and returns the installed
 * games found. A fast match and a recursive slow match are offered. Events are raised for each
 * located game and each checked file, and the cancel flag requests an early stop.
 */
using System.Collections.Generic;
using System.IO;
using garlaria.engine.api.games;
using garlaria.engine.games;
using garlaria.engine.games.events;
using garlaria.engine.progress.events;

namespace garlaria.engine.scanning.match
{
    public interface IGameFileMatcher
    {
        event System.EventHandler<InstalledGameEventArgs> GameLocated;
        
        event System.EventHandler<ProgressUpdatedEventArgs> FileChecked;
        
        void Initialize(IEnumerable<Game> games);
        
        List<InstalledGame> PerformMatch(DirectoryInfo directory);

        List<InstalledGame> PerformRecursiveSlowMatch(DirectoryInfo directory);
        
        bool IsCancelRequested { get; set; }
    }
}
