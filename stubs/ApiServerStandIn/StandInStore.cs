// Stand-in for the GarlaRia API server's data (that server can't be had here): held in memory,
// starting from a JSON file of games, IGDB games, GiantBomb games, users and provider secrets.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace ApiServerStandIn
{
    public class StandInStore
    {
        public StandInStore(JsonObject data)
        {
            Games = Items(data, "games");
            IgdbGames = Items(data, "igdbGames");
            GiantBombGames = Items(data, "giantBombGames");
            Users = Items(data, "users");
            Secrets = data["secrets"]?.AsObject() ?? new JsonObject();
        }

        public List<JsonObject> Games { get; }
        public List<JsonObject> IgdbGames { get; }
        public List<JsonObject> GiantBombGames { get; }
        public List<JsonObject> Users { get; }
        public JsonObject Secrets { get; }
        public List<JsonObject> Sessions { get; } = new List<JsonObject>();
        public ConcurrentDictionary<string, byte[]> Uploads { get; } = new ConcurrentDictionary<string, byte[]>();
        public ConcurrentDictionary<string, string> Signatures { get; } = new ConcurrentDictionary<string, string>();

        public static StandInStore Load(string path)
        {
            return new StandInStore(JsonNode.Parse(File.ReadAllText(path)).AsObject());
        }

        public JsonObject UserByToken(string token)
        {
            return Users.FirstOrDefault(u => token != null && (string)u["token"] == token);
        }

        private static List<JsonObject> Items(JsonObject data, string name)
        {
            return (data[name]?.AsArray() ?? new JsonArray()).Select(x => x.AsObject()).ToList();
        }
    }
}
