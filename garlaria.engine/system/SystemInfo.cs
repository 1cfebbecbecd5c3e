/*
 * Plain data holder filled by SystemInfoProvider. Its properties carry camelCase names for Swan's
 * JSON serializer only, with no Newtonsoft attributes.
 */
using System;

using Newtonsoft.Json;
using Swan.Formatters;

namespace garlaria.engine.system
{
    public class SystemInfo
    {
        [Swan.Formatters.JsonProperty("operatingSystem")]
        public string OperatingSystem { get; set; }

        [Swan.Formatters.JsonProperty("applicationVersion")]
        public string ApplicationVersion { get; set; }

        [Swan.Formatters.JsonProperty("logFilePath")]
        public string LogFilePath { get; set; }

        [Swan.Formatters.JsonProperty("catalogLastRefreshedAt")]
        public DateTime CatalogLastRefreshedAt { get; set; }
    }
}
