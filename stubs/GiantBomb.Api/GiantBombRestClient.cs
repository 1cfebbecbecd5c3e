// Stand-in for the GiantBomb.Api package (not served by the package registry): an HTTP client of
// GiantBomb's search and game calls. Its base address comes from the app setting "giantbomb_api".
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GiantBomb.Api.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GiantBomb.Api
{
    public class GiantBombRestClient
    {
        private const int ObjectNotFound = 101;
        private static readonly HttpClient Http = new HttpClient();
        private readonly string _apiToken;
        private readonly string _baseUrl;

        public GiantBombRestClient(string apiToken)
        {
            _apiToken = apiToken;
            _baseUrl = (ConfigurationManager.AppSettings["giantbomb_api"] ?? "https://www.giantbomb.com/api/").TrimEnd('/') + "/";
        }

        public async Task<IEnumerable<Game>> SearchForGamesAsync(string query, int page = 1, int pageSize = 100, string[] limitFields = null)
        {
            var results = await GetResults($"search/?query={System.Uri.EscapeDataString(query)}&resources=game&page={page}&limit={pageSize}", limitFields);
            return results?.ToObject<List<Game>>() ?? new List<Game>();
        }

        public async Task<Game> GetGameAsync(int id, string[] limitFields = null)
        {
            var results = await GetResults($"game/3030-{id}/?", limitFields);
            return results?.ToObject<Game>();
        }

        private async Task<JToken> GetResults(string call, string[] limitFields)
        {
            var url = $"{_baseUrl}{call}&api_key={System.Uri.EscapeDataString(_apiToken)}&format=json";
            if (limitFields != null && limitFields.Any())
            {
                url += "&field_list=" + string.Join(",", limitFields);
            }

            using (var response = await Http.GetAsync(url))
            {
                var body = JObject.Parse(await response.Content.ReadAsStringAsync());
                if ((int?)body["status_code"] == ObjectNotFound)
                {
                    return null;
                }
                if ((int?)body["status_code"] != 1)
                {
                    throw new GiantBombHttpException((string)body["error"]);
                }
                return body["results"];
            }
        }
    }

    public class GiantBombHttpException : System.Exception
    {
        public GiantBombHttpException(string message) : base(message)
        {
        }
    }
}

namespace GiantBomb.Api.Model
{
    public class Game
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("deck")] public string Deck { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("image")] public Image Image { get; set; }
        [JsonProperty("platforms")] public List<Platform> Platforms { get; set; }
        [JsonProperty("genres")] public List<Genre> Genres { get; set; }
    }

    public class Image
    {
        [JsonProperty("super_url")] public string SuperUrl { get; set; }
        [JsonProperty("thumb_url")] public string ThumbUrl { get; set; }
    }

    public class Platform
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
    }

    public class Genre
    {
        [JsonProperty("name")] public string Name { get; set; }
    }
}
