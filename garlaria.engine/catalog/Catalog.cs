/*
 * Keeps a local copy of the master game catalog and refreshes it from the API server page by page.
 * Games and LastRefreshedDate read only the local store and settings, so they answer without
 * contacting the server. CatalogFetcher connects the message bus to Refresh and blocks its handler
 * until a refresh ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using garlaria.engine.api;
using garlaria.engine.api.games;
using garlaria.engine.catalog.events;
using garlaria.engine.data.catalog;
using garlaria.engine.data.settings;
using garlaria.engine.messaging;

namespace garlaria.engine.catalog
{
    // The master catalog: the games that the API server knows, kept in the local database
    public class Catalog : IGameCatalog
    {
        /// <summary>
        /// Games asked for per page; with 250 games the server would report three pages, answered
        /// with 100, 100 and 50 games.
        /// </summary>
        private const int PageSize = 100;

        private static readonly ILogger logger = Log.ForContext<Catalog>();

        private readonly IApi api;
        private readonly ICatalogAdapter adapter;
        private readonly IApplicationSettingsAdapter settingsAdapter;

        public Catalog(IApi api, ICatalogAdapter adapter, IApplicationSettingsAdapter settingsAdapter)
        {
            this.api = api;
            this.adapter = adapter;
            this.settingsAdapter = settingsAdapter;
        }

        /// <summary>
        /// ToList gives callers a snapshot, and the store is read again on each access.
        /// </summary>
        public IEnumerable<Game> Games => adapter.List().Select(x => x.ToGame()).ToList();

        public DateTime LastRefreshedDate => settingsAdapter.Get().CatalogLastRefreshed;

        public async Task Refresh()
        {
            try
            {
                var page = 1;
                ListGameResponse response;
                do
                {
                    // page++ asks for the current page and then moves on: with TotalPages 3 the
                    // loop asks for pages 1, 2 and 3 and stops when page reaches 4. The body runs
                    // once even when TotalPages is 0.
                    response = await api.ListGames(page++, PageSize);
                    foreach (var game in response.Games)
                    {
                        // Each game is saved as it arrives, so a failure on a later page leaves
                        // the earlier pages stored.
                        adapter.Save(new CatalogGameData(game));
                    }
                } while (page <= response.TotalPages);

                var settings = settingsAdapter.Get();
                // The date is stamped only after every page has been fetched; a failed refresh
                // keeps the earlier date.
                settings.CatalogLastRefreshed = DateTime.UtcNow;
                settingsAdapter.Save(settings);
                // Count is read from the last page's response.
                logger.Information("Refreshed the master catalog with {Count} games", response.Count);
            }
            catch (Exception ex)
            {
                // Every exception is logged and swallowed here, so callers of Refresh never see a
                // failure.
                logger.Warning(ex, "Unable to refresh the master catalog; the games stored locally stay in use");
            }
        }
    }

    public class CatalogFetcher : IEventHandler<FetchStartEventArgs>
    {
        private readonly IGameCatalog catalog;

        public CatalogFetcher(IGameCatalog catalog)
        {
            this.catalog = catalog;
        }

        public void HandleMessage(FetchStartEventArgs message)
        {
            // Wait blocks the bus handler until the refresh finishes; since Refresh catches its
            // own exceptions, they do not surface through Wait.
            catalog.Refresh().Wait();
        }
    }
}
