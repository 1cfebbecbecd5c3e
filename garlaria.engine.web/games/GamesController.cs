/*
 * Serves game lookups and saves over HTTP, with every dependency resolved from the shared
 * ServiceContainer when the controller is built. A lookup by external id first asks the API for a
 * known game. If there is none, it builds an editable game from IGDB data instead. A save reads an
 * AddGameModel from the request body and adds or updates it depending on whether it already
 * carries an id. A successful save then publishes a scan request on the message bus, and the
 * response carries the save result and its status code.
 */
using System.Threading.Tasks;
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using Serilog;
using garlaria.engine.api;
using garlaria.engine.api.games;
using garlaria.engine.api.thirdparty;
using garlaria.engine.catalog;
using garlaria.engine.messaging;
using garlaria.engine.scanning.events;
using Game = garlaria.engine.api.games.Game;

namespace garlaria.engine.web.games
{
    public class GamesController : WebApiController
    {
        private static readonly ILogger logger = Log.ForContext<GamesController>();

        public IApi Api { get; set; }

        public IGameCatalog Catalog { get; set; }


        public IMessageBus MessageBus { get; set; }

        public GamesController()
        {
            MessageBus = ServiceContainer.Instance.Resolve<IMessageBus>();
            Api = ServiceContainer.Instance.Resolve<IApi>();
            Catalog = ServiceContainer.Instance.Resolve<IGameCatalog>();
        }

        [Route(HttpVerbs.Get, "/games/{id}")]
        public async Task<AddGameModel> GetExternal(int id)
        {
            var game = await Api.GetExternal(id);
            // A null result means no stored game uses this external id, so a new unsaved game is
            // made from IGDB. It keeps the IGDB id as text, sets source "igdb" and CanEdit true,
            // and takes the large cover or null when there are no covers.
            if (game == null)
            {
                logger.Information($"No game exists with an external id of {id}.  Creating a new one now.");
                var igdb = await Api.GetIgdbGame(id);
                game = new Game
                {
                    ExternalId = igdb.Id.ToString(),
                    ExternalSource = "igdb",
                    Name = igdb.Name,
                    BoxArt = igdb.Covers?.Large,
                    CanEdit = true,
                    SteamId = igdb.SteamId
                };
            }

            return new AddGameModel(game);
        }

        [Route(HttpVerbs.Post, "/games")]
        public async Task<SaveGameResponse> Save()
        {
            var game = await HttpContext.GetRequestDataAsync<AddGameModel>();
            SaveGameResponse success;
            // An id that is null, empty or whitespace marks a game not yet stored, so it goes to
            // AddGame; any other id is treated as an update.
            if (string.IsNullOrWhiteSpace(game.Id))
            {
                logger.Information($"Received a new game named '{game.Name} ({game.ExternalId})'.  Calling add API");
                success = await Api.AddGame(game);
            }
            else
            {
                logger.Information($"Received updates to '{game.Name}'.  Saving");
                success = await Api.UpdateGame(game);
            }

            // Only a successful add or update starts a scan; if no message bus was resolved, the
            // null-conditional call skips the scan without error.
            if (success.Success)
            {
                MessageBus?.SendMessage(new StartScanEventArgs());
            }

            // The API's own result code becomes the HTTP status, so a failed save still returns
            // its response body but under that code.
            HttpContext.Response.StatusCode = success.Code;

            return success;
        }
    }
}
