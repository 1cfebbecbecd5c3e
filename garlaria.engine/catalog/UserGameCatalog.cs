/*
 * Keeps the user's local catalog of installed games in a concurrent dictionary keyed by each
 * game's Key. Each add or remove is mirrored into the adapter's stored configuration and announced
 * through this class's events and the message bus. LoadFromConfiguration reads the saved entries,
 * then on a background task rebuilds those that still match the master catalog, exist on disk and
 * lie on a monitored path. It deletes the rest from storage and finally raises CatalogLoaded.
 * Later, installed-game and drive-removed messages keep the dictionary current. Catalog, Adapter
 * and MonitoredDrives must be set before loading; only MessageBus is null-checked.
 */
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using garlaria.engine.api.games;
using garlaria.engine.data.catalog;
using garlaria.engine.files;
using garlaria.engine.files.events;
using garlaria.engine.games;
using garlaria.engine.games.events;
using garlaria.engine.messaging;
using garlaria.engine.monitors.gameplay.events;
using garlaria.engine.catalog.events;

namespace garlaria.engine.catalog
{
    public class UserGameCatalog : IDisposable, IEventHandler<InstalledGameEventArgs>, IEventHandler<DriveRemovedEventArgs>
    {
        // ================================================================================
        // Properties
        // ================================================================================

        private static readonly ILogger logger = Log.ForContext<UserGameCatalog>();

        /// <summary>
        /// Keyed by InstalledGame.Key, so adding a second game with the same key does nothing.
        /// </summary>
        public ConcurrentDictionary<string, InstalledGame> Games { get; } = new ConcurrentDictionary<string, InstalledGame>();

        /// <summary>
        /// Master catalog used during loading to resolve each saved entry's ExternalId to a Game.
        /// </summary>
        public IGameCatalog Catalog { get; set; }

        public ICatalogAdapter Adapter { get; set; }

        public IMessageBus MessageBus { get; set; }
        
        public IMonitoredDrives MonitoredDrives { get; set; } 
        
        // ================================================================================
        // Events
        // ================================================================================

        public event EventHandler<InstalledGameEventArgs> GameLocated;

        /// <summary>
        /// Raised after every background load, whether or not any games were added or removed.
        /// </summary>
        public event EventHandler<CatalogLoadedEventArgs> CatalogLoaded; 
        
        public event EventHandler<InstalledGameEventArgs> GameRemoved; 
        
        // ================================================================================
        // Constructor
        // ================================================================================

        public UserGameCatalog()
        {
            
        }

        /// <summary>
        /// Holds nothing that needs releasing.
        /// </summary>
        public void Dispose()
        {
        }

        // ================================================================================
        // Public Methods
        // ================================================================================

        public Task LoadFromConfiguration()
        {
            // The saved list is read and copied on the calling thread; only the matching and disk
            // checks run on the background task.
            var configurationGames = Adapter
                .ListInstalledGames()
                .ToList();
            // The returned task completes when the background load does; callers that need the
            // loaded games should await it or wait for CatalogLoaded.
            return Task.Factory.StartNew(() => BackgroundLoadFromConfiguration(configurationGames));
        }

        public bool IsGameInCatalog(InstalledGame game)
        {
            return Games.ContainsKey(game.Key);
        }

        public bool IsGameInCatalog(InstalledGameData game)
        {
            return Games.ContainsKey(game.Key);
        }

        /// <summary>
        /// Returns the first entry whose FullName equals the given game's, ignoring case, whatever
        /// its key.
        /// </summary>
        public InstalledGame GetMismatchedGameInCatalog(InstalledGame game)
        {
            return this.Games.Values.FirstOrDefault(g =>
                g.FullName.Equals(game.FullName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Converts every dictionary entry to its stored-data form.
        /// </summary>
        public List<InstalledGameData> ToConfiguration()
        {
            return Games
                .Values
                .Select(x => x.ToData())
                .ToList();
        }

        /// <summary>
        /// Writes one game's data through the adapter without touching the dictionary.
        /// </summary>
        public void Save(InstalledGame game)
        {
            Adapter.Save(game.ToData());
        }

        public InstalledGame UpdateGameMatch(InstalledGame installedGame, string newGameId)
        {
            // Loads the newly chosen master game from the adapter before the local entry changes.
            var catalogGameData = Adapter.GetGame(newGameId);
            var catalogGame = catalogGameData.ToGame();

            if (this.IsGameInCatalog(installedGame))
            {
                // Removing first lets the re-add below succeed under the same key, and it also
                // sends a Removed notification followed by a Located one.
                RemoveGameFromLocalCatalog(installedGame);
            }

            installedGame.CatalogGame = catalogGame;
            AddGameToLocalCatalog(installedGame);
            return installedGame;
        }

        public InstalledGame SetIgnoredState(string id, bool isIgnored)
        {
            // Matches by the string form of InstanceId and returns null when no entry has that id.
            var game = this.Games.Values.FirstOrDefault(g => g.InstanceId.ToString() == id);
            if (game == null)
            {
                return null;
            }

            return SetIgnoredState(game, isIgnored);
        }

        public InstalledGame SetIgnoredState(InstalledGame game, bool isIgnored)
        {
            game.IsIgnored = isIgnored;

            // An ignored game cannot stay a favorite; un-ignoring leaves IsFavorite as it is.
            if (isIgnored)
            {
                game.IsFavorite = false;
            }

            // Persists the change and notifies the bus; the dictionary entry is the same object,
            // so it needs no update.
            this.Save(game);
            MessageBus?.SendMessage(new IgnoredGameEventArgs(isIgnored, game));
            return game;
        }

        /// <summary>
        /// Located adds only unknown keys, Removed removes only known keys, and Created first drops
        /// any entry with the same full name before adding; any other action is ignored.
        /// </summary>
        public void HandleMessage(InstalledGameEventArgs message)
        {
            if (message.Action == InstalledGameActions.Located)
            {
                var gameAlreadyInCatalog = this.IsGameInCatalog(message.InstalledGame);
                if (!gameAlreadyInCatalog)
                {
                    AddGameToLocalCatalog(message.InstalledGame);
                }
            }
            else if (message.Action == InstalledGameActions.Removed)
            {
                var gameInCatalog = this.IsGameInCatalog(message.InstalledGame);
                if (gameInCatalog)
                {
                    RemoveGameFromLocalCatalog(message.InstalledGame);
                }
            }
            else if (message.Action == InstalledGameActions.Created)
            {
                // Handle the case where the user installs the game, enters the wrong directory, and then installs it in a new directory.
                var existingMatchedGame = this.GetMismatchedGameInCatalog(message.InstalledGame);
                if (existingMatchedGame != null)
                {
                    // This removal runs before the key check below, so an entry with both the same
                    // name and the same key is removed and then re-added from the message.
                    RemoveGameFromLocalCatalog(existingMatchedGame);
                }
                
                // Now add the new one...
                var gameAlreadyInCatalog = this.IsGameInCatalog(message.InstalledGame);
                if (!gameAlreadyInCatalog)
                {
                    AddGameToLocalCatalog(message.InstalledGame);
                }
            }
        }

        // ================================================================================
        // Event Handlers
        // ================================================================================

        private void AddGameToLocalCatalog(InstalledGame game)
        {
            // A duplicate key returns early, so nothing is saved and no second Located
            // notification is sent.
            if (!Games.TryAdd(game.Key, game))
            {
                return;
            }
            Adapter.Save(game.ToData());
            this.SendMessage(GameLocated, new InstalledGameEventArgs(game, InstalledGameActions.Located));
        }

        private void RemoveGameFromLocalCatalog(InstalledGame game)
        {
            // The adapter removal and the Removed notification run even if the key was not in the
            // dictionary.
            Games.TryRemove(game.Key, out _);
            Adapter.Remove(game.ToData());

            this.SendMessage(GameRemoved, new InstalledGameEventArgs(game, InstalledGameActions.Removed));
        }

        private void OnGameRemoved(object sender, EventArgs e)
        {
            var game = sender as InstalledGame;
            RemoveGameFromLocalCatalog(game);
        }

        private void SendMessage<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            // Local subscribers are invoked first, then the same args go to the message bus if one
            // is set.
            handler?.Invoke(this, args);
            MessageBus?.SendMessage(args);
        }

        // ================================================================================
        // Helpers
        // ================================================================================

        private void BackgroundLoadFromConfiguration(List<InstalledGameData> configurationGames)
        {
            var missingGames = new List<InstalledGameData>();
            
            // Each saved entry is kept only if it passes every check below in turn; the first
            // failing check logs a warning and marks the entry missing.
            foreach (var configGame in configurationGames)
            {
                // The game might have been loaded already by the registry or if the user has not upgraded their catalog.
                if (this.IsGameInCatalog(configGame))
                {
                    continue;
                }

                // Matches the saved ExternalId against the master catalog's Game.Id.
                var matchingGame = this.Catalog.Games.FirstOrDefault(x => x.Id == configGame.ExternalId);
                if (matchingGame == null)
                {
                    logger.Warning("Unable to find the game in the folder {Directory} in the master catalog.  Has it been deleted?",
                        configGame.Directory);
                    missingGames.Add(configGame);
                    continue;
                }

                if (!System.IO.Directory.Exists(configGame.Directory))
                {
                    logger.Warning("Unable to find the game {Name} in the folder {Directory} since the folder is missing.  Has it been deleted?",
                        matchingGame.Name, configGame.Directory);
                    missingGames.Add(configGame);
                    continue;
                }

                if (configGame.Files != null)
                {
                    // One existing file or directory in the saved list is enough; a null list
                    // skips this check.
                    var doesAnyFileExist = configGame.Files.Any(fileName => System.IO.File.Exists(fileName) || System.IO.Directory.Exists(fileName));
                    if (!doesAnyFileExist)
                    {
                        logger.Warning("Unable to find the game file {FileName} for '{Name}' in the folder {Directory}.  Has it been deleted?",
                            configGame.FileName, matchingGame.Name, configGame.Directory);
                        missingGames.Add(configGame);
                        continue;
                    }
                }
                
                // The user might have removed the directory
                if (!MonitoredDrives.IsFileInMonitoredPath(configGame.Directory))
                {
                    logger.Warning("Found a matching game executable {FileName}, in the folder {Directory}, but this path is not being monitored.  Skipping this game.", configGame.FileName, configGame.Directory);
                    missingGames.Add(configGame);
                    continue;
                }
                
                // Otherwise, create/register
                var game = InstalledGameFactory.Create(matchingGame, configGame.FullPath);
                game.IsIgnored = configGame.IsIgnored;
                game.IsFavorite = configGame.IsFavorite;
                game.ScreenshotDirectory = configGame.ScreenShotPath;

                this.AddGameToLocalCatalog(game);
            }

            if (missingGames.Any())
            {
                this.RemoveOrphanedGamesFromCatalog(missingGames);
            }

            this.SendMessage(CatalogLoaded, new CatalogLoadedEventArgs());
        }

        private void RemoveOrphanedGamesFromCatalog(List<InstalledGameData> gamesToRemove)
        {
            foreach (var g in gamesToRemove)
            {
                // Deletes only the stored entries: missing games were never added to the
                // dictionary during this load, so no Removed notification is sent.
                Adapter.Remove(g);
            }

            logger.Information("Removed {Count} orphaned games from the user's local catalog", gamesToRemove.Count);
        }

        void IEventHandler<DriveRemovedEventArgs>.HandleMessage(DriveRemovedEventArgs message)
        {
            // Runs on a thread-pool task so the message handler returns at once; Values returns a
            // snapshot, so removing entries inside the loop is allowed.
            Task.Run(() =>
            {
                logger.Information("Removing all games in the catalog housed on the drive '" + message.Drive + "'");
                foreach (var g in Games.Values)
                {
                    // Case-sensitive prefix test on the directory string, so drive D:\ removes a
                    // game stored in D:\Games\X.
                    if (g.Directory.StartsWith(message.Drive))
                    {
                        RemoveGameFromLocalCatalog(g);
                    }
                }
            });
        }
    }
}
