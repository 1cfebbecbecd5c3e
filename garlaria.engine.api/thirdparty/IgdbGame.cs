/*
 * Maps a game record with its cover links and platform list, using only Newtonsoft attributes,
 * unlike the game types that also carry Swan attributes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace garlaria.engine.api.thirdparty
{
    public class IgdbCover
    {
        
        [JsonProperty("small")]
        public string Small { get; set; }
        
        [JsonProperty("large")]
        public string Large { get; set; }
    }
    public class IgdbPlatform
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
    
    public class IgdbGame
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("summary")]
        public string Summary { get; set; }

        [JsonProperty("steamId")]
        public string SteamId { get; set; }

        /// <summary>
        /// A single object holding small and large cover strings, not a list.
        /// </summary>
        [JsonProperty("covers")]
        public IgdbCover Covers { get; set; }

        /// <summary>
        /// Null when the key is absent; each entry pairs a numeric id with a name.
        /// </summary>
        [JsonProperty("platforms")]
        public List<IgdbPlatform> Platforms { get; set; }
    }
}
