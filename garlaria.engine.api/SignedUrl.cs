/*
 * Carries a URL and its content type, read from or written to JSON keys "url" and "contentType".
 */
using Newtonsoft.Json;

namespace garlaria.engine.api
{
    public class SignedUrl
    {
        [JsonProperty("url")]
        public string Url { get; set; }
        
        [JsonProperty("contentType")]
        public string ContentType { get; set; }
    }
}
