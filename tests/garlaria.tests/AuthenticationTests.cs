/*
 * Checks sign-in and sign-out through the program's local HTTP routes on the shared fixture. A
 * provider login must store the account's token in the application settings and logout must clear
 * it. A provider id with no account must get a 404 answer.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using garlaria.engine.data.settings;

namespace garlaria.tests
{
    [Collection("program")]
    public class AuthenticationTests
    {
        private readonly ProgramFixture program;

        public AuthenticationTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public async Task SignIn_ThenSignOut_WithAProviderAccount()
        {
            Assert.Equal("garlaria-client", (string)(await program.Get("auth/secrets/steam"))["clientId"]);

            var user = await program.Login();
            Assert.True((bool)user["isLoggedIn"]);
            Assert.Equal("ada", (string)user["userName"]);
            // The token saved by the login must be the one the settings adapter now holds, and
            // after logout that token must be null.
            Assert.Equal("token-ada-7f3c", ProgramFixture.Resolve<IApplicationSettingsAdapter>().Get().Token);

            Assert.False((bool)(await program.Send(HttpMethod.Post, "auth/logout")).Body["isLoggedIn"]);
            Assert.False((bool)(await program.Get("auth/user"))["isLoggedIn"]);
            Assert.Null(ProgramFixture.Resolve<IApplicationSettingsAdapter>().Get().Token);

            // Signing in again at the end leaves the shared program logged in for the other tests
            // in the collection.
            Assert.True((bool)(await program.Login())["isLoggedIn"]);
        }

        [Fact]
        public async Task SignIn_WithAnIdThatHasNoAccount_AnswersNotFound()
        {
            // Send is used here because, unlike Get and Put, it does not assert a 200 status, so
            // the 404 can be checked.
            var (status, body) = await program.Send(HttpMethod.Post, "auth/login/steam/1234");
            Assert.Equal(HttpStatusCode.NotFound, status);
            Assert.Equal(404, (int)body["code"]);
        }
    }
}
