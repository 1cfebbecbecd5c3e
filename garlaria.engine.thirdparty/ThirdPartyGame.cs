/*
 * Carries one game's details from a third-party source, with platform and genre lists that start
 * empty and explicit JSON names for both Newtonsoft and Swan serializers.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace garlaria.engine.thirdparty
{
    public class ThirdPartyGame
    {
        public ThirdPartyGame()
        {
            Platforms = new List<string>();
            Genres = new List<string>();
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string BoxArt { get; set; }
        /// <summary>
        /// Thumbnail through SteamId carry explicit lowercase JSON names for both serializers; Id,
        /// Name and BoxArt use each serializer's default naming.
        /// </summary>
        [JsonProperty("thumbnail")]
        [Swan.Formatters.JsonProperty("thumbnail", false)]
        public string Thumbnail { get; set; }
        [JsonProperty("description")]
        [Swan.Formatters.JsonProperty("description", false)]
        public string Description { get; set; }
        [JsonProperty("platforms")]
        [Swan.Formatters.JsonProperty("platforms", false)]
        public List<string> Platforms { get; internal set; }
        [JsonProperty("genres")]
        [Swan.Formatters.JsonProperty("genres", false)]
        public List<string> Genres { get; internal set; }
        [JsonProperty("steamId")]
        [Swan.Formatters.JsonProperty("steamId", false)]
        public string SteamId { get; set; }
    }
}
