/*
 * Serves the user's installed games through EmbedIO routes and applies the user's changes to them.
 * Every per-game route looks the game up in UserGameCatalog.Games by its InstanceId string,
 * answers 404 when none matches, and returns an InstalledGameModel of the result. Changes are
 * written back through UserGameCatalog, while Refresh only posts a FetchStartEventArgs on the
 * message bus for its handlers, such as CatalogFetcher.
 */
using System.Collections.Generic;
using System.Linq;
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using garlaria.engine.catalog;
using garlaria.engine.catalog.events;
using garlaria.engine.data.catalog;
using garlaria.engine.games;
using garlaria.engine.messaging;

namespace garlaria.engine.web.catalog
{
    public class CatalogController : WebApiController
    {
        public UserGameCatalog Catalog { get; set; }

        public ICatalogAdapter Adapter { get; set; }

        public INativeMethods NativeMethods { get; set; }

        public IMessageBus MessageBus { get; set; }

        public CatalogController()
        {
            Catalog = ServiceContainer.Instance.Resolve<UserGameCatalog>();
            Adapter = ServiceContainer.Instance.Resolve<ICatalogAdapter>();
            NativeMethods = ServiceContainer.Instance.Resolve<INativeMethods>();
            MessageBus = ServiceContainer.Instance.Resolve<IMessageBus>();
        }

        [Route(HttpVerbs.Get, "/catalog")]
        public List<InstalledGameModel> GetGames()
        {
            // Sorted by name so the client receives a stable order; each entry carries the
            // InstanceId string that the other routes take as id.
            return Catalog.Games.Values.OrderBy(g => g.Name).Select(g => new InstalledGameModel(g)).ToList();
        }

        [Route(HttpVerbs.Put, "/catalog/{id}/ignored/{isIgnored}")]
        public InstalledGameModel SetIgnoredState(string id, bool isIgnored)
        {
            // Find runs first, so an unknown id answers 404 before SetIgnoredState is called; the
            // game that call returns is what gets modelled.
            return new InstalledGameModel(Catalog.SetIgnoredState(Find(id).InstanceId.ToString(), isIgnored));
        }

        [Route(HttpVerbs.Put, "/catalog/{id}/favorite/{isFavorite}")]
        public InstalledGameModel SetFavorite(string id, bool isFavorite)
        {
            var game = Find(id);
            // The flag is set on the stored object itself, then Save persists it; the catalog's
            // dictionary needs no separate update.
            game.IsFavorite = isFavorite;
            Catalog.Save(game);
            return new InstalledGameModel(game);
        }

        [Route(HttpVerbs.Put, "/catalog/{id}/match/{gameId}")]
        public InstalledGameModel UpdateGameMatch(string id, string gameId)
        {
            var game = Find(id);
            // The target id is checked against the local master catalog first, so an unknown game
            // id answers 404 instead of matching the install to nothing.
            if (Adapter.GetGame(gameId) == null)
            {
                throw HttpException.NotFound("No game in the catalog has an ID of " + gameId);
            }
            return new InstalledGameModel(Catalog.UpdateGameMatch(game, gameId));
        }

        [Route(HttpVerbs.Put, "/catalog/{id}/screenshots")]
        public InstalledGameModel SelectScreenshotDirectory(string id)
        {
            var game = Find(id);
            // Opens a native folder picker on the machine running the engine; a null, empty or
            // blank answer leaves the directory as it was and saves nothing.
            var folder = NativeMethods.SelectFolder();
            if (!string.IsNullOrWhiteSpace(folder))
            {
                game.ScreenshotDirectory = folder;
                Catalog.Save(game);
            }
            return new InstalledGameModel(game);
        }

        [Route(HttpVerbs.Post, "/catalog/refresh")]
        public void Refresh()
        {
            // The route returns no data; the refresh work is left to whichever handlers take
            // FetchStartEventArgs.
            MessageBus.SendMessage(new FetchStartEventArgs());
        }

        private InstalledGame Find(string id)
        {
            // A linear search over all installed games comparing against the Guid's default
            // string, which is lowercase and hyphenated, so an id in another form, such as upper
            // case or with braces, gives 404.
            return Catalog.Games.Values.FirstOrDefault(g => g.InstanceId.ToString() == id)
                ?? throw HttpException.NotFound("No installed game has an ID of " + id);
        }
    }
}
