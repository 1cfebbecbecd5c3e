/*
 * Wraps the GiantBomb REST client to search for games and to fetch one game's details, turning
 * each result into a ThirdPartyGame. Both methods build a new client from the token given at
 * construction and request only a fixed list of fields. Both copy the id, the name and both image
 * URLs, and take the short deck as the description, falling back to the full description and then
 * to an empty string.
 */
using GiantBomb.Api;
using GiantBomb.Api.Model;
using Serilog;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace garlaria.engine.thirdparty
{
    public class GiantBombAdapter
    {
        private static readonly ILogger logger = Log.Logger;
        /// <summary>
        /// Kept for the object's lifetime; each call builds its own client from it.
        /// </summary>
        private readonly string _token = string.Empty;

        public GiantBombAdapter(string token)
        {
            _token = token;
        }

        public async Task<List<ThirdPartyGame>> Search(string gameName)
        {
            GiantBombRestClient gbClient = new GiantBombRestClient(_token);

            logger.Debug("Attempting to locate '{GameName}' on GiantBomb", gameName);

            // Requests page 1 with up to 100 results. Genres are not in the field list, so search
            // results keep the empty Genres list the constructor makes.
            IEnumerable<Game> games = await gbClient.SearchForGamesAsync(gameName, 1, 100, new string[] { "id", "name", "image", "platforms", "deck", "description" });

            // Keeps only games listing a platform whose Id is 94; dropping games with null
            // Platforms also protects the unguarded Select below.
            return games
                .Where(g => g.Platforms != null && g.Platforms.Any(p => p.Id == 94))
                .Select(g => new ThirdPartyGame
                {
                    Id = g.Id.ToString(),
                    Name = g.Name,
                    BoxArt = g.Image?.SuperUrl,
                    Thumbnail = g.Image?.ThumbUrl,
                    Description = g.Deck ?? g.Description ?? string.Empty,
                    Platforms = g.Platforms.Select(p => p.Name).ToList()
                }).ToList();
        }

        public async Task<ThirdPartyGame> Get(int id)
        {
            GiantBombRestClient gbClient = new GiantBombRestClient(_token);

            logger.Debug("Getting details for '{Id}' on GiantBomb", id);

            Game g = await gbClient.GetGameAsync(id, new string[] { "id", "name", "image", "platforms", "deck", "description", "genres" });

            // A null game is passed on to the caller as null rather than thrown.
            if (g == null)
            {
                return null;
            }

            // The null-conditional selects set Platforms or Genres to null when GiantBomb omits
            // them, replacing the constructor's empty lists.
            return new ThirdPartyGame
            {
                Id = g.Id.ToString(),
                Name = g.Name,
                BoxArt = g.Image?.SuperUrl,
                Thumbnail = g.Image?.ThumbUrl,
                Description = g.Deck ?? g.Description ?? string.Empty,
                Platforms = g.Platforms?.Select(p => p.Name).ToList(),
                Genres = g.Genres?.Select(p => p.Name).ToList()
            };
        }
    }
}
