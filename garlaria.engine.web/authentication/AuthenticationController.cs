/*
 * Exposes the local sign-in state through EmbedIO web API routes. Each route delegates to the
 * IAuthentication service taken from the ServiceContainer and answers with an AuthenticationModel
 * snapshot of the logged-in flag, user name and avatar. Login turns a missing account into a 404
 * and a false login result into a 401, so the client gets HTTP errors instead of a body in those
 * cases.
 */
using System.Net;
using System.Threading.Tasks;
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using Newtonsoft.Json;
using garlaria.engine.api.auth;
using garlaria.engine.authentication;
using garlaria.engine.messaging;

namespace garlaria.engine.web.authentication
{
    public class AuthenticationController : WebApiController
    {
        public IAuthentication Authentication { get; set; }

        public AuthenticationController()
        {
            // The service comes from the ServiceContainer, which lets the controller be built
            // without constructor arguments.
            Authentication = ServiceContainer.Instance.Resolve<IAuthentication>();
        }

        [Route(HttpVerbs.Get, "/user")]
        public AuthenticationModel GetUser()
        {
            // A new model is built from the service on each call, so the answer shows the state at
            // the moment of the request.
            return new AuthenticationModel(Authentication);
        }

        [Route(HttpVerbs.Get, "/secrets/{provider}")]
        public async Task<Secrets> GetProviderSecret(string provider)
        {
            return await Authentication.GetProviderSecret(provider);
        }

        [Route(HttpVerbs.Post, "/login/{provider}/{id}")]
        public async Task<AuthenticationModel> Login(string provider, string id)
        {
            bool isLoggedIn;
            try
            {
                isLoggedIn = await Authentication.Login(provider, id);
            }
            catch (NoAccountException)
            {
                // Only NoAccountException is mapped here; any other exception from Login passes
                // through unchanged.
                throw HttpException.NotFound($"No account exists for this {provider} user");
            }

            if (!isLoggedIn)
            {
                // A false result without an exception becomes 401, which keeps it apart from the
                // 404 for an unknown account.
                throw new HttpException((int)HttpStatusCode.Unauthorized, "Unable to sign in");
            }
            return new AuthenticationModel(Authentication);
        }

        [Route(HttpVerbs.Post, "/logout")]
        public AuthenticationModel Logout()
        {
            // The model is built after Logout returns, so it reports the state Logout left behind.
            Authentication.Logout();
            return new AuthenticationModel(Authentication);
        }
    }

    /// <summary>
    /// Copies the three values once at construction; later changes to the service do not alter a
    /// model already built.
    /// </summary>
    public class AuthenticationModel
    {
        public AuthenticationModel(IAuthentication authentication)
        {
            IsLoggedIn = authentication.IsLoggedIn;
            UserName = authentication.UserName;
            Avatar = authentication.Avatar;
        }

        [JsonProperty("isLoggedIn")]
        public bool IsLoggedIn { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("avatar")]
        public string Avatar { get; set; }
    }
}
