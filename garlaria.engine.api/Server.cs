/*
 * Implements IApi over HTTP with JSON bodies handled by Newtonsoft.Json. Each public method builds
 * a relative path, escaping every caller-supplied segment, and passes it to Send, which adds a
 * bearer header when Token is set and a JSON body when one is given. Get and Read turn a response
 * into an object and throw ApiException on any non-success status. GetExternal, SaveSession and
 * SaveGame check the status themselves, so some failures come back as values rather than
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Pathoschild.Http.Client;
using garlaria.engine.api.auth;
using garlaria.engine.api.games;
using garlaria.engine.api.sessions;
using garlaria.engine.api.thirdparty;
using garlaria.engine.api.users;

namespace garlaria.engine.api
{
    public class Server : IApi
    {
        private readonly HttpClient _client;

        public Server(string baseUrl)
        {
            // The base gets exactly one trailing slash so relative paths resolve beneath it; a
            // base ending in "/api" without the slash would make "games" replace "api" instead of
            // being appended after it.
            _client = new HttpClient { BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/") };
        }

        /// <summary>
        /// Read by Send on every request; a null or empty value sends no Authorization header at
        /// all.
        /// </summary>
        public string Token { get; set; }

        public Task<Secrets> GetSecrets(string provider) => Get<Secrets>($"auth/{Escape(provider)}/secrets");

        public Task<User> GetUserByProvider(string provider, string id) => Get<User>($"users/{Escape(provider)}/{Escape(id)}");

        /// <summary>
        /// page and pageSize are integers, so they go into the query string without escaping.
        /// </summary>
        public Task<ListGameResponse> ListGames(int page, int pageSize) => Get<ListGameResponse>($"games?page={page}&pageSize={pageSize}");

        public async Task<Game> GetExternal(int id)
        {
            using (var response = await Send(HttpMethod.Get, $"games/external/igdb/{id}"))
            {
                // A 404 means the server has no game for this external id and gives null; any
                // other failure status still throws through Read.
                return response.StatusCode == HttpStatusCode.NotFound ? null : await Read<Game>(response);
            }
        }

        public Task<SaveGameResponse> AddGame(Game game) => SaveGame(HttpMethod.Post, "games", game);

        public Task<SaveGameResponse> UpdateGame(Game game) => SaveGame(HttpMethod.Put, $"games/{Escape(game.Id)}", game);

        public Task<IgdbGame> GetIgdbGame(int id) => Get<IgdbGame>($"igdb/games/{id}");

        /// <summary>
        /// Parsed as a List and awaited so the result can be returned as the IEnumerable the
        /// interface declares.
        /// </summary>
        public async Task<IEnumerable<IgdbGame>> SearchIgdbGames(string name) => await Get<List<IgdbGame>>($"igdb/search/{Escape(name)}");

        public async Task<AddSessionResponse> SaveSession(PostSession session)
        {
            using (var response = await Send(HttpMethod.Post, "sessions", session))
            {
                var body = await response.Content.ReadAsStringAsync();
                // SaveSession never throws on an HTTP status; the caller decides from Code what
                // happened.
                AddSessionResponse result = null;
                try
                {
                    result = JsonConvert.DeserializeObject<AddSessionResponse>(body);
                }
                catch (JsonException)
                {
                    // not an answer of the API server; the code alone tells what happened
                }
                // DeserializeObject gives null for an empty body and the catch leaves null for a
                // non-JSON body, so both cases end up as an empty response here.
                result = result ?? new AddSessionResponse();
                // Code is ignored by the serializer, so it is set after parsing; a 500 answer with
                // a plain-text body gives a response with Code 500 and null Status and Data.
                result.Code = (int)response.StatusCode;
                return result;
            }
        }

        public async Task AttachScreenshots(string sessionId, List<Screenshot> screenshots)
        {
            using (var response = await Send(HttpMethod.Put, $"sessions/{Escape(sessionId)}/screenshots", screenshots))
            {
                // Read is called only for its status check: a failure throws ApiException, and the
                // parsed body is thrown away.
                await Read<object>(response);
            }
        }

        public Task<SignedUrl> GetSignedUrl(string userId, string gameId, string fileName) =>
            Get<SignedUrl>($"users/{Escape(userId)}/games/{Escape(gameId)}/screenshots/{Escape(fileName)}/signed-url");

        private async Task<SaveGameResponse> SaveGame(HttpMethod method, string path, Game game)
        {
            using (var response = await Send(method, path, game))
            {
                // On a failure status the body is not read and Game stays null; callers tell the
                // outcome from Success and Code, not from an exception.
                var saved = response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<Game>(await response.Content.ReadAsStringAsync()) : null;
                return new SaveGameResponse { Success = response.IsSuccessStatusCode, Code = (int)response.StatusCode, Game = saved };
            }
        }

        private async Task<T> Get<T>(string path)
        {
            using (var response = await Send(HttpMethod.Get, path))
            {
                // The await sits inside the using block, so the response is disposed only after
                // Read has consumed its body.
                return await Read<T>(response);
            }
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, object body = null)
        {
            // path is relative and HttpClient resolves it against the BaseAddress set in the
            // constructor.
            var request = new HttpRequestMessage(method, path);
            if (!string.IsNullOrEmpty(Token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
            }
            if (body != null)
            {
                // When body is null no content is attached, which the GET calls rely on.
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            // The caller owns the returned response and disposes it with a using block.
            return await _client.SendAsync(request);
        }

        private static async Task<T> Read<T>(HttpResponseMessage response)
        {
            var body = await response.Content.ReadAsStringAsync();
            // The body is read before the status check so the error text can include the server's
            // answer, e.g. "The API server answered 500: " followed by that body.
            if (!response.IsSuccessStatusCode)
            {
                throw new ApiException(new Response(response), $"The API server answered {(int)response.StatusCode}: {body}");
            }
            return JsonConvert.DeserializeObject<T>(body);
        }

        /// <summary>
        /// A null value becomes an empty segment rather than an exception, and reserved characters
        /// are percent-encoded so a value stays one segment, e.g. "a/b" becomes "a%2Fb".
        /// </summary>
        private static string Escape(string value) => Uri.EscapeDataString(value ?? string.Empty);
    }
}
