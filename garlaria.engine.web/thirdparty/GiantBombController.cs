/*
 * Exposes two GET routes, a name search and a lookup by numeric id, each awaiting the matching
 * GiantBombAdapter call and returning its ThirdPartyGame result.
 */
using System.Threading.Tasks;
using EmbedIO;
using EmbedIO.WebApi;
using System.Collections.Generic;
using garlaria.engine.thirdparty;
using EmbedIO.Routing;

namespace garlaria.engine.web.thirdparty
{
    public class GiantBombController : WebApiController
    {
        /// <summary>
        /// Created with a literal key string whenever the controller is constructed, and shared by
        /// both routes.
        /// </summary>
        private GiantBombAdapter giantBombAdapter = new GiantBombAdapter("YOUR_GIANTBOMB_API_KEY");

        [Route(HttpVerbs.Get, "/giantbomb/search/{name}")]
        public async Task<List<ThirdPartyGame>> Search(string name)
        {
            return await giantBombAdapter.Search(name);
        }

        [Route(HttpVerbs.Get, "/giantbomb/{id}")]
        public async Task<ThirdPartyGame> Get(int id)
        {
            return await giantBombAdapter.Get(id);
        }
    }
}
