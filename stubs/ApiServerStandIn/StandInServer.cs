// Stand-in for the GarlaRia API server and the GiantBomb API (neither can be had here): a small
// ASP.NET Core program on 127.0.0.1 that answers exactly the calls the client makes, from its data file
// and what the client sends it. Start: ApiServerStandIn <data.json> [--urls http://127.0.0.1:5080]
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace ApiServerStandIn
{
    public static class StandInServer
    {
        public static void Main(string[] args)
        {
            var url = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5080";
            Create(StandInStore.Load(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "data.json")), url).Run();
        }

        public static WebApplication Create(StandInStore store, string url)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            var sync = new object();

            app.MapGet("/auth/{provider}/secrets", (string provider) =>
                store.Secrets[provider] is JsonNode secrets ? Results.Json(secrets) : Results.NotFound());

            app.MapGet("/users/{provider}/{id}", (string provider, string id) =>
            {
                var user = store.Users.FirstOrDefault(u => (string)u["provider"] == provider && (string)u["providerId"] == id);
                return user == null ? Results.NotFound() : Results.Json(PublicUser(user, true));
            });

            app.MapGet("/games", (int? page, int? pageSize) =>
            {
                int size = pageSize ?? 100, number = page ?? 1;
                lock (sync)
                {
                    return Results.Json(new JsonObject
                    {
                        ["games"] = new JsonArray(store.Games.Skip((number - 1) * size).Take(size).Select(g => g.DeepClone()).ToArray()),
                        ["count"] = store.Games.Count,
                        ["page"] = number,
                        ["pageSize"] = size,
                        ["totalPages"] = (store.Games.Count + size - 1) / size
                    });
                }
            });

            app.MapGet("/games/external/igdb/{id}", (string id) =>
            {
                lock (sync)
                {
                    var game = store.Games.FirstOrDefault(g => (string)g["externalSource"] == "igdb" && (string)g["externalId"] == id);
                    return game == null ? Results.NotFound() : Results.Json(game);
                }
            });

            app.MapPost("/games", async (HttpContext context) =>
            {
                var user = Authorize(store, context);
                var game = await ReadObject(context);
                if (user == null || game == null || string.IsNullOrWhiteSpace((string)game["name"]))
                {
                    return user == null ? Results.Unauthorized() : Results.BadRequest();
                }
                game["id"] = Guid.NewGuid().ToString("N");
                game["modified"] = new JsonObject { ["user"] = (string)user["userName"], ["date"] = DateTime.UtcNow };
                lock (sync)
                {
                    store.Games.Add(game);
                }
                return Results.Json(game);
            });

            app.MapPut("/games/{id}", async (string id, HttpContext context) =>
            {
                var user = Authorize(store, context);
                var game = await ReadObject(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }
                lock (sync)
                {
                    var index = store.Games.FindIndex(g => (string)g["id"] == id);
                    if (index < 0 || game == null)
                    {
                        return index < 0 ? Results.NotFound() : Results.BadRequest();
                    }
                    game["id"] = id;
                    game["modified"] = new JsonObject { ["user"] = (string)user["userName"], ["date"] = DateTime.UtcNow };
                    store.Games[index] = game;
                    return Results.Json(game);
                }
            });

            app.MapGet("/igdb/games/{id:int}", (int id) =>
                store.IgdbGames.FirstOrDefault(g => (int)g["id"] == id) is JsonObject game ? Results.Json(game) : Results.NotFound());

            app.MapGet("/igdb/search/{name}", (string name) =>
                Results.Json(store.IgdbGames.Where(g => ((string)g["name"]).Contains(name, StringComparison.OrdinalIgnoreCase))));

            app.MapPost("/sessions", async (HttpContext context) =>
            {
                var user = Authorize(store, context);
                var posted = await ReadObject(context);
                if (user == null || posted == null)
                {
                    return user == null ? Results.Unauthorized() : Results.BadRequest();
                }
                lock (sync)
                {
                    var game = store.Games.FirstOrDefault(g => (string)g["id"] == (string)posted["gameId"]);
                    if (game == null)
                    {
                        return Results.Json(new JsonObject { ["status"] = "not found" }, statusCode: 404);
                    }
                    var start = (DateTime)posted["startDate"];
                    if ((DateTime)posted["endDate"] < start)
                    {
                        return Results.Json(new JsonObject { ["status"] = "invalid" }, statusCode: 403);
                    }
                    if (store.Sessions.Any(s => (string)s["user"]["id"] == (string)user["id"] && (string)s["game"]["id"] == (string)game["id"] && (DateTime)s["startDate"] == start))
                    {
                        return Results.Json(new JsonObject { ["status"] = "ignored" }, statusCode: 403);
                    }

                    var session = posted.DeepClone().AsObject();
                    session["id"] = Guid.NewGuid().ToString("N");
                    session["game"] = new JsonObject { ["id"] = (string)game["id"], ["name"] = (string)game["name"] };
                    session["user"] = PublicUser(user, false);
                    session["screenshots"] = new JsonArray();
                    store.Sessions.Add(session);
                    return Results.Json(new JsonObject { ["status"] = "saved", ["data"] = session.DeepClone() });
                }
            });

            app.MapPut("/sessions/{id}/screenshots", async (string id, HttpContext context) =>
            {
                var user = Authorize(store, context);
                var screenshots = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()) as JsonArray;
                lock (sync)
                {
                    var session = store.Sessions.FirstOrDefault(s => (string)s["id"] == id);
                    if (user == null || session == null || (string)session["user"]["id"] != (string)user["id"])
                    {
                        return user == null ? Results.Unauthorized() : Results.NotFound();
                    }
                    session["screenshots"] = screenshots ?? new JsonArray();
                    return Results.Json(session);
                }
            });

            app.MapGet("/users/{userId}/games/{gameId}/screenshots/{fileName}/signed-url", (string userId, string gameId, string fileName, HttpContext context) =>
            {
                var user = Authorize(store, context);
                if (user == null || (string)user["id"] != userId)
                {
                    return user == null ? Results.Unauthorized() : Results.Forbid();
                }
                var key = $"{userId}/{gameId}/{fileName}";
                var signature = Guid.NewGuid().ToString("N");
                store.Signatures[key] = signature;
                var contentType = fileName.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "image/jpeg";
                return Results.Json(new JsonObject
                {
                    ["url"] = $"{context.Request.Scheme}://{context.Request.Host}/uploads/{Uri.EscapeDataString(userId)}/{Uri.EscapeDataString(gameId)}/{Uri.EscapeDataString(fileName)}?signature={signature}",
                    ["contentType"] = contentType
                });
            });

            app.MapPut("/uploads/{userId}/{gameId}/{fileName}", async (string userId, string gameId, string fileName, string signature, HttpContext context) =>
            {
                var key = $"{userId}/{gameId}/{fileName}";
                if (signature == null || !store.Signatures.TryRemove(new System.Collections.Generic.KeyValuePair<string, string>(key, signature)))
                {
                    return Results.StatusCode(403);
                }
                using (var body = new MemoryStream())
                {
                    await context.Request.Body.CopyToAsync(body);
                    store.Uploads[key] = body.ToArray();
                }
                return Results.Ok();
            });

            // Giant Bomb's resources, limit and field_list parameters are ignored here, and every
            // game whose name contains the query comes back in a single answer.
            app.MapGet("/giantbomb/search/", (string query, string api_key) =>
                string.IsNullOrEmpty(api_key) ? GiantBomb(100, "Invalid API Key", null)
                    : GiantBomb(1, "OK", new JsonArray(store.GiantBombGames.Where(g => ((string)g["name"]).Contains(query ?? "", StringComparison.OrdinalIgnoreCase)).Select(g => g.DeepClone()).ToArray())));

            app.MapGet("/giantbomb/game/3030-{id:int}/", (int id, string api_key) =>
                string.IsNullOrEmpty(api_key) ? GiantBomb(100, "Invalid API Key", null)
                    : store.GiantBombGames.FirstOrDefault(g => (int)g["id"] == id) is JsonObject game ? GiantBomb(1, "OK", game.DeepClone())
                    : GiantBomb(101, "Object Not Found", new JsonArray()));

            return app;
        }

        /// <summary>
        /// Answers carry only error, status_code and results; the public Giant Bomb API also sends
        /// limit, offset, number_of_page_results, number_of_total_results and version, which this
        /// stub leaves out.
        /// </summary>
        private static IResult GiantBomb(int statusCode, string error, JsonNode results)
        {
            return Results.Json(new JsonObject { ["error"] = error, ["status_code"] = statusCode, ["results"] = results });
        }

        private static JsonObject PublicUser(JsonObject user, bool withToken)
        {
            var result = new JsonObject { ["id"] = (string)user["id"], ["userName"] = (string)user["userName"], ["avatar"] = (string)user["avatar"] };
            if (withToken)
            {
                result["token"] = (string)user["token"];
            }
            return result;
        }

        private static JsonObject Authorize(StandInStore store, HttpContext context)
        {
            var header = context.Request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") ? store.UserByToken(header.Substring("Bearer ".Length)) : null;
        }

        private static async Task<JsonObject> ReadObject(HttpContext context)
        {
            try
            {
                return JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()) as JsonObject;
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
        }
    }
}
