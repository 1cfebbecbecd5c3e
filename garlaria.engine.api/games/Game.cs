/*
 * Describes the JSON shape of a game record and of the responses that wrap it, for two serializers
 * at once: each property carries both a Newtonsoft and a Swan attribute giving the same camelCase
 * key. A Game nests one Application, one Platform holding per-system launch details, and one
 * Audit. SaveGameResponse wraps a single Game, and ListGameResponse wraps an array of games with
 * paging numbers. Nothing here validates any value.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using garlaria.engine.api.thirdparty;

namespace garlaria.engine.api.games
{

    /// <summary>
    /// Holds lists of executable and bundle names; both lists stay null unless the payload or the
    /// caller sets them.
    /// </summary>
    public class Application
    {
        [JsonProperty("executables")]
        [Swan.Formatters.JsonPropertyAttribute("executables", false)]
        public List<string> Executables { get; set; }

        [JsonProperty("bundles")]
        [Swan.Formatters.JsonPropertyAttribute("bundles", false)]
        public List<string> Bundles { get; set; }
    }

    /// <summary>
    /// Only Platforms and Modified get default instances, so every other reference property is null
    /// until it is set.
    /// </summary>
    public class Game
    {
        [JsonProperty("id")]
        [Swan.Formatters.JsonPropertyAttribute("id", false)]
        public string Id { get; set; }

        [JsonProperty("name")]
        [Swan.Formatters.JsonPropertyAttribute("name", false)]
        public string Name { get; set; }

        [JsonProperty("boxArt")]
        [Swan.Formatters.JsonPropertyAttribute("boxArt", false)]
        public string BoxArt { get; set; }

        [JsonProperty("application")]
        [Swan.Formatters.JsonPropertyAttribute("application", false)]
        public Application Application { get; set; }

        /// <summary>
        /// Starts as an empty Platform, so Platforms.Windows can be read without first checking
        /// Platforms for null, though the three system entries inside are still null. JSON that
        /// omits this key keeps the default, while with Newtonsoft an explicit null replaces it.
        /// </summary>
        [JsonProperty("platforms")]
        [Swan.Formatters.JsonPropertyAttribute("platforms", false)]
        public Platform Platforms { get; set; } = new Platform();

        /// <summary>
        /// Gets the same kind of default as Platforms: the new Audit has a null User and a Date of
        /// DateTime.MinValue until it is filled.
        /// </summary>
        [JsonProperty("modified")]
        [Swan.Formatters.JsonPropertyAttribute("modified", false)]
        public Audit Modified { get; set; } = new Audit();

        [JsonProperty("externalId")]
        [Swan.Formatters.JsonPropertyAttribute("externalId", false)]
        public string ExternalId { get; set; }

        [JsonProperty("externalSource")]
        [Swan.Formatters.JsonPropertyAttribute("externalSource", false)]
        public string ExternalSource { get; set; }

        [JsonProperty("launcher")]
        [Swan.Formatters.JsonPropertyAttribute("launcher", false)]
        public string Launcher { get; set; }

        /// <summary>
        /// Plain bool, so a payload missing this key reads as false.
        /// </summary>
        [JsonProperty("canEdit")]
        [Swan.Formatters.JsonPropertyAttribute("canEdit", false)]
        public bool CanEdit { get; set; }

        [JsonProperty("steamId")]
        [Swan.Formatters.JsonPropertyAttribute("steamId", false)]
        public string SteamId { get; set; }
    }

    /// <summary>
    /// Holds one entry per operating system; a key absent from the payload leaves that entry null.
    /// </summary>
    public class Platform
    {
        [JsonProperty("windows")]
        [Swan.Formatters.JsonPropertyAttribute("windows", false)]
        public Windows Windows { get; set; }

        [JsonProperty("mac")]
        [Swan.Formatters.JsonPropertyAttribute("mac", false)]
        public Mac Mac { get; set; }

        [JsonProperty("linux")]
        [Swan.Formatters.JsonPropertyAttribute("linux", false)]
        public Linux Linux { get; set; }
    }

    /// <summary>
    /// The 32-bit and 64-bit executable names are independent, and either one may be null.
    /// </summary>
    public class Windows
    {
        [JsonProperty("executable32")]
        [Swan.Formatters.JsonPropertyAttribute("executable32", false)]
        public string Executable32 { get; set; }

        [JsonProperty("executable64")]
        [Swan.Formatters.JsonPropertyAttribute("executable64", false)]
        public string Executable64 { get; set; }
    }

    /// <summary>
    /// App and Process are separate strings; nothing here ties one to the other.
    /// </summary>
    public class Mac
    {
        [JsonProperty("app")]
        [Swan.Formatters.JsonPropertyAttribute("app", false)]
        public string App { get; set; }

        [JsonProperty("process")]
        [Swan.Formatters.JsonPropertyAttribute("process", false)]
        public string Process { get; set; }
    }

    public class Linux
    {
        [JsonProperty("executable")]
        [Swan.Formatters.JsonPropertyAttribute("executable", false)]
        public string Executable { get; set; }
    }

    public class Audit
    {
        [JsonProperty("user")]
        [Swan.Formatters.JsonPropertyAttribute("user", false)]
        public string User { get; set; }

        /// <summary>
        /// DateTime is a value type, so a missing date reads as DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty("date")]
        [Swan.Formatters.JsonPropertyAttribute("date", false)]
        public System.DateTime Date { get; set; }
    }

    public class SaveGameResponse
    {
        [JsonProperty("success")]
        [Swan.Formatters.JsonPropertyAttribute("success", false)]
        public bool Success { get; set; }

        /// <summary>
        /// An int with no default, so an absent code reads as 0, the same as an explicit 0.
        /// </summary>
        [JsonProperty("code")]
        [Swan.Formatters.JsonPropertyAttribute("code", false)]
        public int Code { get; set; }

        [JsonProperty("game")]
        [Swan.Formatters.JsonPropertyAttribute("game", false)]
        public Game Game { get; set; }
    }

    /// <summary>
    /// Paging fields are read exactly as given. Nothing here checks that Games.Length, Count, Page,
    /// PageSize and TotalPages agree, and any absent number reads as 0.
    /// </summary>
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
