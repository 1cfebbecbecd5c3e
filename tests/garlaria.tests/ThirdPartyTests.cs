using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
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
        }

        [Fact]
        public async Task Igdb_SearchLookUpAndAddAGame()
        {
            await program.Login();
            var found = Assert.Single((await program.Send(HttpMethod.Post, "api/igdb/search/lantern")).Body);
            Assert.Equal("400200", (string)found["steamId"]);

            Assert.Equal("g-starfall", (string)(await program.Get("api/games/1942"))["id"]);
            var fresh = (JObject)await program.Get("api/games/3003");
            Assert.Null((string)fresh["id"]);
            Assert.True((bool)fresh["canEdit"]);

            fresh["application"]["executables"] = new JArray("lantern.exe");
            var (status, saved) = await program.Send(HttpMethod.Post, "api/games", fresh.ToString());
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.True((bool)saved["success"]);
            Assert.Contains(program.Store.Games, g => (string)g["externalId"] == "3003" && (string)g["application"]["executables"][0] == "lantern.exe");
        }
    }
}
