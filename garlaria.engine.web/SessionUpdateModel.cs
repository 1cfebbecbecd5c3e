/*
 * A request body that carries only the comments text for a session update, mapped to the key
 * comments for both Newtonsoft and Swan.
 */
using Newtonsoft.Json;

namespace garlaria.engine.web
{
    public class SessionUpdateModel
    {
        public SessionUpdateModel()
        {
        }

        [JsonProperty("comments")]
        [Swan.Formatters.JsonProperty("comments", false)]
        public string Comments { get; set; }
    }
}
