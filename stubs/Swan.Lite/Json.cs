// Stand-in for Swan.Lite's Swan.Formatters (not served by the package registry): the JsonProperty
// attribute and the Json serializer that EmbedIO uses, handed on to Newtonsoft.Json.
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Swan.Formatters
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class JsonPropertyAttribute : Attribute
    {
        public JsonPropertyAttribute(string propertyName, bool ignored = false)
        {
            PropertyName = propertyName;
            Ignored = ignored;
        }

        public string PropertyName { get; }
        public bool Ignored { get; }
    }

    public enum JsonSerializerCase
    {
        None,
        PascalCase,
        CamelCase
    }

    public static class Json
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new SwanNamesResolver() };

        public static string Serialize(object obj, bool format = false)
        {
            return JsonConvert.SerializeObject(obj, format ? Formatting.Indented : Formatting.None, Settings);
        }

        /// <summary>
        /// The jsonSerializerCase argument is ignored in this stub, so names are matched only as
        /// the contract resolver gives them, unlike Swan.Lite, which applies the chosen case to
        /// member names.
        /// </summary>
        public static T Deserialize<T>(string json, JsonSerializerCase jsonSerializerCase = JsonSerializerCase.None)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json, Settings);
            }
            catch (JsonException ex)
            {
                throw new FormatException(ex.Message, ex);
            }
        }

        // Swan's own names win where a member carries them.
        private class SwanNamesResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                var swan = member.GetCustomAttribute<JsonPropertyAttribute>();
                if (swan != null)
                {
                    property.PropertyName = swan.PropertyName;
                    property.Ignored = swan.Ignored;
                }
                return property;
            }
        }
    }
}
