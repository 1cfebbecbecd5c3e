/*
 * Stores and retrieves two kinds of records in the shared LiteDB repository: catalog entries
 * describing games, and entries for games found installed on disk. CatalogAdapter reads and writes
 * both through RepositoryFactory.Repository. CatalogGameData converts to and from the API Game
 * model, and InstalledGameData derives its document Id from its directory and file name. Saves and
 * removals log failures as warnings instead of throwing, so callers get no signal that a write was
 * lost.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LiteDB;
using Serilog;
using garlaria.engine.api.games;

namespace garlaria.engine.data.catalog
{
    public class CatalogAdapter : ICatalogAdapter
    {
        #region Private Variables

        private static readonly ILogger logger = Log.ForContext<CatalogAdapter>();

        #endregion Private Variables

        #region Public Methods

        public IEnumerable<CatalogGameData> List()
        {
            // The always-true filter returns every stored catalog entry, in whatever order the
            // database yields them.
            return RepositoryFactory.Repository.Query<CatalogGameData>().Where(x => true).ToEnumerable();
        }

        public void Save(CatalogGameData game)
        {
            try
            {
                // Upsert inserts when no document has this Id and replaces the existing document
                // otherwise.
                RepositoryFactory.Repository.Upsert(game);
            }
            catch (Exception ex)
            {
                logger.Warning(ex, $"An unexpected error occurred saving the catalog game {game.Name}");
            }
        }

        public IEnumerable<InstalledGameData> ListInstalledGames()
        {
            return RepositoryFactory.Repository.Query<InstalledGameData>().Where(x => true).ToEnumerable();
        }

        public void Save(InstalledGameData game)
        {
            try
            {
                RepositoryFactory.Repository.Upsert(game);
            }
            catch (Exception ex)
            {
                logger.Warning(ex, $"An unexpected error occurred saving the installed game {game.FullPath}");
            }
        }

        public void Remove(InstalledGameData game)
        {
            try
            {
                // Deletion is keyed by Id, which InstalledGameData computes from Directory and
                // FileName, so both must match the stored values for the record to be found.
                RepositoryFactory.Repository.Delete<InstalledGameData>(game.Id);
            }
            catch (Exception ex)
            {
                logger.Warning(ex, $"An unexpected error occurred removing the installed game {game.FullPath}");
            }
        }

        public CatalogGameData GetGame(string id)
        {
            // Returns null when no entry has this Id.
            return RepositoryFactory.Repository.Query<CatalogGameData>().Where(x => x.Id == id).FirstOrDefault();
        }

        public InstalledGameData GetInstalledGame(string id)
        {
            // The id to pass is the installed game's full path, since that is what its Id returns.
            return RepositoryFactory.Repository.Query<InstalledGameData>().Where(x => x.Id == id).FirstOrDefault();
        }

        #endregion Public Methods
    }

    public class CatalogGameData
    {
        #region Constructors

        public CatalogGameData()
        {
        }

        /// <summary>
        /// Copies a Game into the flat stored shape. Missing Application data leaves empty
        /// executable and bundle lists, and a missing platform section leaves that platform's
        /// fields null.
        /// </summary>
        public CatalogGameData(Game game)
        {
            Id = game.Id;
            Name = game.Name;
            BoxArt = game.BoxArt;
            Executables = game.Application?.Executables ?? new List<string>();           
            Bundles = game.Application?.Bundles ?? new List<string>();
            Executable32 = game.Platforms.Windows?.Executable32;
            Executable64 = game.Platforms.Windows?.Executable64;
            App = game.Platforms.Mac?.App;
            Process = game.Platforms.Mac?.Process;
            LinuxExecutable = game.Platforms.Linux?.Executable;
            LastModified = game.Modified.Date;
            LastModifiedBy = game.Modified.User;
            ExternalId = game.ExternalId;
            ExternalSource = game.ExternalSource;
        }

        #endregion Constructors

        #region Public Properties

        public string Id { get; set; }
        public string Name { get; set; }
        public string BoxArt { get; set; }
        public List<string> Executables { get; set; }
        public List<string> Bundles { get; set; }
        public string Executable32 { get; set; }
        public string Executable64 { get; set; }
        public string App { get; set; }
        public string Process { get; set; }
        public string LinuxExecutable { get; set; }
        public DateTime LastModified { get; set; }
        public string LastModifiedBy { get; set; }
        public string ExternalId { get; set; }
        public string ExternalSource { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Rebuilds the nested Game model with fresh copies of the lists, so the result shares no
        /// list with this record. All three platform objects are always created, so a section that
        /// was missing when saved comes back as an empty object with null fields.
        /// </summary>
        public Game ToGame()
        {
            return new Game()
            {
                Id = Id,
                Name = Name,
                BoxArt = BoxArt,
                Application = new Application()
                {
                    Executables = Executables != null ? new List<string>(Executables) : new List<string>(),
                    Bundles = Bundles != null ? new List<string>(Bundles) : new List<string>()
                },
                Platforms = new Platform()
                {
                    Linux = new Linux()
                    {
                        Executable = LinuxExecutable
                    },
                    Mac = new Mac()
                    {
                        App = App,
                        Process = Process
                    },
                    Windows = new Windows()
                    {
                        Executable32 = Executable32,
                        Executable64 = Executable64
                    }
                },
                Modified = new Audit()
                {
                    User = LastModifiedBy,
                    Date = LastModified
                },
                ExternalId = ExternalId,
                ExternalSource = ExternalSource
            };
        }

        #endregion Public Methods
    }

    public class InstalledGameData
    {
        #region Constructors

        public InstalledGameData()
        {
            Files = new List<string>();
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// The setter ignores its value, so on load Id is recomputed from Directory and FileName;
        /// for Directory D:\Games\X and FileName x.exe it is D:\Games\X\x.exe. Path.Combine throws
        /// if either part is null, so both must be set before the record is saved or removed.
        /// </summary>
        public string Id { get { return  FullPath; } set { /* Do not set cause its just a backwards compatible property */ } }

        public string FullPath { get { return Path.Combine(Directory, FileName); } set {  /* Do not set cause its just a backwards compatible property */  } }

        public string Directory { get; set; }
        public string FileName { get; set; }

        public List<string> Files { get; set; }

        /// <summary>
        /// Not stored; built on each read as ExternalId and Directory joined by a colon, for
        /// example 42:D:\Games\X.
        /// </summary>
        [BsonIgnore]
        public string Key
        {
            get
            {
                return string.Format("{0}:{1}", ExternalId, Directory);
            }
        }

        public string ExternalId { get; set; }
        public string ScreenShotPath { get; set; }
        public bool IsIgnored { get; set; }
        public bool IsFavorite { get; set; }

        #endregion Public Properties
    }
}
