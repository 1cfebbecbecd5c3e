/*
 * Exercises the GiantBomb and IGDB endpoints end to end through the injected ProgramFixture, which
 * sends GET and POST requests and exposes a Store of raw game lists. Each test first checks
 * existing results, then adds JsonObject entries to Store and repeats the request, so the same
 * endpoints also cover games with no image or no platforms. The IGDB test logs in, loads a game by
 * its external id, edits it and posts it back, then looks for it in Store.Games.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text.Json.Nodes;
using Newtonsoft.Json.Linq;
using Xunit;

namespace garlaria.tests
{
    [Collection("program")]
    public class ThirdPartyTests
    {
        private readonly ProgramFixture program;

        public ThirdPartyTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public async Task GiantBomb_SearchKeepsPcGamesAndGetReadsOne()
        {
            var found = Assert.Single(await program.Get("api/giantbomb/search/starfall"));
            Assert.Equal("5501", (string)found["Id"]);
            Assert.Equal("https://images.example/gb-starfall-thumb.jpg", (string)found["thumbnail"]);

            var game = await program.Get("api/giantbomb/5501");
            Assert.Equal(new[] { "Strategy" }, game["genres"].Select(g => (string)g));

            program.Store.GiantBombGames.Add(new JsonObject { ["id"] = 5590, ["name"] = "Nebula Drift", ["platforms"] = new JsonArray(new JsonObject { ["id"] = 94, ["name"] = "PC" }) });
            program.Store.GiantBombGames.Add(new JsonObject { ["id"] = 5591, ["name"] = "Nebula Sketch" });
            // Both new entries match "nebula", but only 5590 comes back, since it lists a platform
            // named "PC" and 5591 lists none.
            Assert.Null((string)Assert.Single(await program.Get("api/giantbomb/search/nebula"))["thumbnail"]); // a PC game with no image yet
            Assert.Equal("Nebula Sketch", (string)(await program.Get("api/giantbomb/5591"))["Name"]); // no image and no platforms
        }

        [Fact]
        public async Task Igdb_SearchLookUpAndAddAGame()
        {
            await program.Login();
            var found = Assert.Single((await program.Send(HttpMethod.Post, "api/igdb/search/lantern")).Body);
            Assert.Equal("400200", (string)found["steamId"]);
            program.Store.IgdbGames.Add(new JsonObject { ["id"] = 3090, ["name"] = "Unannounced Lighthouse" });
            Assert.Equal("3090", (string)Assert.Single((await program.Send(HttpMethod.Post, "api/igdb/search/unannounced")).Body)["Id"]); // no platforms yet

            // 1942 resolves to a game that already has an id, while 3003 comes back with a null id
            // and canEdit true.
            Assert.Equal("g-starfall", (string)(await program.Get("api/games/1942"))["id"]);
            // The cast to JObject allows setting a nested property below, and ToString turns the
            // edited object into the POST body.
            var fresh = (JObject)await program.Get("api/games/3003");
            Assert.Null((string)fresh["id"]);
            Assert.True((bool)fresh["canEdit"]);

            fresh["application"]["executables"] = new JArray("lantern.exe");
            var (status, saved) = await program.Send(HttpMethod.Post, "api/games", fresh.ToString());
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.True((bool)saved["success"]);
            // The saved game is found by externalId "3003", and its executables list must match
            // the edit.
            Assert.Contains(program.Store.Games, g => (string)g["externalId"] == "3003" && (string)g["application"]["executables"][0] == "lantern.exe");
        }
    }
}
