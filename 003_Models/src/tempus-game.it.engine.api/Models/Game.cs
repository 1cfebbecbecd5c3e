using System.Collections.Generic;
using Newtonsoft.Json;
using garlaria.engine.api.thirdparty;

namespace garlaria.engine.api.games
{

    public class Application
    {
        [JsonProperty("executables")]
        [Swan.Formatters.JsonPropertyAttribute("executables", false)]
        public List<string> Executables { get; set; }

        [JsonProperty("bundles")]
        [Swan.Formatters.JsonPropertyAttribute("bundles", false)]
        public List<string> Bundles { get; set; }
    }

    public class ListGameResponse
    {
        [JsonProperty("games")]
        [Swan.Formatters.JsonPropertyAttribute("games", false)]
        public Game[] Games { get; set; }
        
        [JsonProperty("count")]
        [Swan.Formatters.JsonPropertyAttribute("count", false)]
        public int Count { get; set; }
        
        [JsonProperty("page")]
        [Swan.Formatters.JsonPropertyAttribute("page", false)]
        public int Page { get; set; }
        
        [JsonProperty("pageSize")]
        [Swan.Formatters.JsonPropertyAttribute("pageSize", false)]
        public int PageSize { get; set; }
        
        [JsonProperty("totalPages")]
        [Swan.Formatters.JsonPropertyAttribute("totalPages", false)]
        public int TotalPages { get; set; }
    }
}
