/*
 * Declares the calls the engine makes to the remote API server: provider secrets, user lookup by
 * provider, paging through the game catalog, Igdb game data, saving play sessions, attaching
 * screenshots and getting signed screenshot URLs. Every call is asynchronous, and Token carries
 * the credential an implementation can send with each request.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using garlaria.engine.api.auth;
using garlaria.engine.api.games;
using garlaria.engine.api.sessions;
using garlaria.engine.api.thirdparty;
using garlaria.engine.api.users;

namespace garlaria.engine.api
{
    public interface IApi
    {
        string Token { get; set; }

        Task<Secrets> GetSecrets(string provider);

        Task<User> GetUserByProvider(string provider, string id);

        Task<ListGameResponse> ListGames(int page, int pageSize);

        Task<Game> GetExternal(int id);

        Task<SaveGameResponse> AddGame(Game game);

        Task<SaveGameResponse> UpdateGame(Game game);

        Task<IgdbGame> GetIgdbGame(int id);

        Task<IEnumerable<IgdbGame>> SearchIgdbGames(string name);

        Task<AddSessionResponse> SaveSession(PostSession session);

        Task AttachScreenshots(string sessionId, List<Screenshot> screenshots);

        Task<SignedUrl> GetSignedUrl(string userId, string gameId, string fileName);
    }
}
