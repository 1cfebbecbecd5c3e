/*
 * Models a game found on disk, tying a master catalog Game to the file that matched it. Name,
 * GameId and BoxArt read through to CatalogGame, so replacing that game changes them at once,
 * while the path values are fixed when the object is built. The subclasses name their platform,
 * and ToData turns an instance into the form that is stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using garlaria.engine.api.games;
using garlaria.engine.data.catalog;

namespace garlaria.engine.games
{
    public abstract class InstalledGame
    {
        protected InstalledGame(Game game, string fullPath, string matchedDirectory = null)
        {
            // A new Guid on every construction, so building the same install again gives a new id;
            // Key stays the same for the same game and directory.
            InstanceId = Guid.NewGuid();
            CatalogGame = game;
            FullName = fullPath;
            FileName = Path.GetFileName(fullPath);
            // A matched directory, when given, wins over the file's own folder: a file
            // C:\Games\X\bin\x.exe matched with C:\Games\X gets Directory C:\Games\X.
            Directory = matchedDirectory ?? Path.GetDirectoryName(fullPath);
        }

        public Guid InstanceId { get; }
        public Game CatalogGame { get; set; }
        /// <summary>
        /// CatalogGame must not be null, since GameId, Name, BoxArt and Key all read from it.
        /// </summary>
        public string GameId => CatalogGame.Id;
        public string Name => CatalogGame.Name;
        public string BoxArt => CatalogGame.BoxArt ?? string.Empty;
        public abstract string Platform { get; }
        public string Directory { get; }
        public string FileName { get; }
        public string FullName { get; }
        public string ScreenshotDirectory { get; set; }
        public bool IsIgnored { get; set; }
        public bool IsFavorite { get; set; }

        // The key of UserGameCatalog.Games, as PlaySessionFactory reads it
        public string Key => $"{GameId}:{Directory}";

        /// <summary>
        /// Built anew on each read and holding only FullName, so changes to the returned list are
        /// lost.
        /// </summary>
        public List<string> MatchedFiles => new List<string> { FullName };

        public InstalledGameData ToData()
        {
            // FileName is stored relative to Directory: Directory C:\Games\X with FullName
            // C:\Games\X\bin\x.exe stores bin\x.exe.
            return new InstalledGameData
            {
                Directory = Directory,
                FileName = Path.GetRelativePath(Directory, FullName),
                Files = MatchedFiles,
                ExternalId = GameId,
                ScreenShotPath = ScreenshotDirectory,
                IsIgnored = IsIgnored,
                IsFavorite = IsFavorite
            };
        }
    }

    public class WindowsInstalledGame : InstalledGame
    {
        public WindowsInstalledGame(Game game, string fullPath, string matchedDirectory = null) : base(game, fullPath, matchedDirectory)
        {
        }

        public override string Platform => "windows";
    }

    public class OSXInstalledGame : InstalledGame
    {
        public OSXInstalledGame(Game game, string fullPath, string matchedDirectory = null) : base(game, fullPath, matchedDirectory)
        {
        }

        public override string Platform => "mac";

        // Windows executables of the game, run under Wine
        public List<string> WineExecutables => MatchedFiles.Where(f => f.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)).ToList();
    }
}
