/*
 * A generic envelope that pairs a type string with a data payload. ToJson serializes the whole
 * envelope with Newtonsoft, so clients receive a type key and a data key.
 */
using Newtonsoft.Json;

namespace garlaria.engine.web
{
    public class Message<T> where T : class
    {
        public Message()
        {
        }

        public Message(string type, T data)
        {
            Type = type;
            Data = data;
        }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("data")]
        public T Data { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
