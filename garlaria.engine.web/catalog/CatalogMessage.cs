/*
 * Shapes installed games into the JSON sent to the web client. CatalogMessage pairs an
 * InstalledGameActions value with a game, and InstalledGameModel copies the game's values into
 * plain properties, using the InstanceId string as the id that the catalog routes accept.
 */
using Newtonsoft.Json;
using garlaria.engine.games;
using garlaria.engine.games.events;

namespace garlaria.engine.web.catalog
{
    public class CatalogMessage
    {
        public CatalogMessage(InstalledGameActions action, InstalledGame installedGame)
        {
            // The action goes out as its underlying integer, so the client has to know the numbers
            // of InstalledGameActions; reordering that enum changes what the client receives.
            Action = (int)action;
            Game = new InstalledGameModel(installedGame);
        }

        [JsonProperty("action")]
        public int Action { get; set; }

        [JsonProperty("game")]
        public InstalledGameModel Game { get; set; }
    }

    public class InstalledGameModel
    {
        public InstalledGameModel(InstalledGame game)
        {
            // Id is the per-instance Guid, not the catalog GameId, so two installs of the same
            // game get different ids.
            Id = game.InstanceId.ToString();
            GameId = game.GameId;
            Name = game.Name;
            BoxArt = game.BoxArt;
            Platform = game.Platform;
            Directory = game.Directory;
            FullName = game.FullName;
            ScreenshotDirectory = game.ScreenshotDirectory;
            IsIgnored = game.IsIgnored;
            IsFavorite = game.IsFavorite;
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("gameId")]
        public string GameId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The key is "boxart" in all lower case, unlike the camelCase of the other keys.
        /// </summary>
        [JsonProperty("boxart")]
        public string BoxArt { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("directory")]
        public string Directory { get; set; }

        [JsonProperty("fullName")]
        public string FullName { get; set; }

        [JsonProperty("screenshotDirectory")]
        public string ScreenshotDirectory { get; set; }

        [JsonProperty("isIgnored")]
        public bool IsIgnored { get; set; }

        [JsonProperty("isFavorite")]
        public bool IsFavorite { get; set; }
    }
}
