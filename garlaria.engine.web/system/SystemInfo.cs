/*
 * Carries the host operating system and application version, serialized by Swan under camelCase
 * JSON names.
 */
using Swan.Formatters;

namespace garlaria.engine.web.system
{
    public class SystemInfo
    {
        [JsonProperty("operatingSystem")]
        public string OperatingSystem { get; set; }
        
        [JsonProperty("applicationVersion")]
        public string ApplicationVersion { get; set; }
    }
}
