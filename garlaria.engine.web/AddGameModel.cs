/*
 * Wraps a Game for the add-game screen, copying its fields and adding a path plus two computed
 * flags, each serialized under the same key by both Newtonsoft and Swan. The copy constructor
 * takes the source game's values but builds a new Application. IsReadOnly depends on
 * IsPlatformComplete, which checks only the executables needed by the OS the engine is running on.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using garlaria.engine.api.games;

namespace garlaria.engine.web
{
    public class AddGameModel : Game
    {
        public AddGameModel()
        {
        }

        public AddGameModel(Game game)
        {
            Platforms = game.Platforms;
            BoxArt = game.BoxArt;
            ExternalId = game.ExternalId;
            ExternalSource = game.ExternalSource;
            Id = game.Id;
            Launcher = game.Launcher;
            Modified = game.Modified;
            Name = game.Name;
            CanEdit = game.CanEdit;
            SteamId = game.SteamId;
            // Empty lists replace a missing Application or missing Executables or Bundles list, so
            // later code can enumerate them without null checks.
            Application = new Application
            {
                Executables = game.Application?.Executables ?? new List<string>(),
                Bundles = game.Application?.Bundles ?? new List<string>(),
            };
        }

        [JsonProperty("path")]
        [Swan.Formatters.JsonProperty("path", false)]
        public string Path { get; set; }

        [JsonProperty("isReadOnly")]
        [Swan.Formatters.JsonProperty("isReadOnly", false)]
        public bool IsReadOnly
        {
            get
            {
                // An editable game is never read-only. Otherwise it is read-only only when the
                // current platform's entries are complete.
                if (CanEdit)
                {
                    return false;
                }

                if (!IsPlatformComplete)
                {
                    return false;
                }

                return true;
            }
        }

        [JsonProperty("isPlatformComplete")]
        [Swan.Formatters.JsonProperty("isPlatformComplete", false)]
        public bool IsPlatformComplete
        {
            get
            {
                // On macOS both the app and the process entry must be set. A null Mac entry counts
                // as incomplete.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    if (Platforms.Mac?.App == null)
                    {
                        return false;
                    }

                    return Platforms.Mac?.Process != null;
                }

                // On Windows both the 32-bit and the 64-bit executable are required, so a game
                // with only Executable64 is incomplete.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    if (Platforms.Windows?.Executable32 == null)
                    {
                        return false;
                    }

                    return Platforms.Windows?.Executable64 != null;
                }

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    return Platforms.Linux?.Executable != null;
                }

                // Any other OS has nothing to check, so the game counts as complete.
                return true;
            }
        }
    }
}
