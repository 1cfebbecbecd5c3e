/*
 * A Web API controller that exposes an IGDB search by name. It awaits the API client's search and
 * maps each result to a ThirdPartyGame. The Api client is resolved from the global container when
 * the controller is created.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using garlaria.engine.api;
using garlaria.engine.api.thirdparty;
using garlaria.engine.messaging;
using garlaria.engine.thirdparty;

namespace garlaria.engine.web.thirdparty
{
    public class IGDBController : WebApiController
    {
        public IApi Api { get; set; }

        public IGDBController()
        {
            Api = ServiceContainer.Instance.Resolve<IApi>();
        }

        [Route(HttpVerbs.Post, "/igdb/search/{name}")]
        public async Task<List<ThirdPartyGame>> Search(string name)
        {
            IEnumerable<IgdbGame> response = await Api.SearchIgdbGames(name);

            // Numeric ids become strings. Missing covers or platforms become null fields instead
            // of throwing, and Platforms keeps only the platform names.
            return response.Select(g => new ThirdPartyGame
            {
                Id = g.Id.ToString(),
                Name = g.Name,
                BoxArt = g.Covers?.Large,
                Thumbnail = g.Covers?.Small,
                Description = g.Summary,
                Platforms = g.Platforms?.Select(p => p.Name).ToList(),
                SteamId = g.SteamId
            }).ToList();
        }
    }
}
