/*
 * Describes an account as the API server returns it for a provider lookup: its id, user name,
 * avatar and a token string.
 */
using Newtonsoft.Json;

namespace garlaria.engine.api.users
{
    public class User
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("avatar")]
        public string Avatar { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
