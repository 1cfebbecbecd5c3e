/*
 * Holds a sign-in provider's client id and redirect URL, with the same JSON names declared for
 * both the Newtonsoft.Json and Swan serializers.
 */
using Newtonsoft.Json;

namespace garlaria.engine.api.auth
{
    public class Secrets
    {
        [JsonProperty("clientId")]
        [Swan.Formatters.JsonPropertyAttribute("clientId", false)]
        public string ClientId { get; set; }

        [JsonProperty("redirectUrl")]
        [Swan.Formatters.JsonPropertyAttribute("redirectUrl", false)]
        public string RedirectUrl { get; set; }
    }
}
