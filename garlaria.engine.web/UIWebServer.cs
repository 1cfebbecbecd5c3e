/*
 * Starts and stops the local UI servers: an EmbedIO HTTP server on localhost at the configured
 * port, and a WebSocket server on the loopback address one port higher. The HTTP side serves the
 * /auth and /api controllers and then static files from a public folder next to the assembly.
 * Unknown paths outside the API are redirected to the root. Start must run before Stop, because
 * Stop uses the token source, socket server and web server that Start creates.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using EmbedIO;
using EmbedIO.Files;
using EmbedIO.WebApi;
using WebSocketSharp.Server;
using garlaria.engine.config;
using garlaria.engine.messaging;
using garlaria.engine.web.authentication;
using garlaria.engine.web.catalog;
using garlaria.engine.web.games;
using garlaria.engine.web.scanning;
using garlaria.engine.web.screenshots;
using garlaria.engine.web.sessions;
using garlaria.engine.web.system;
using garlaria.engine.web.thirdparty;

namespace garlaria.engine.web
{
    public class UIWebServer
    {
        private WebServer _server;
        private WebSocketServer _socketServer;
        private CancellationTokenSource cts;

        public void Start()
        {
            string url = $"http://localhost:{Configuration.LocalPort}/";

            _server = new WebServer(url);
            _socketServer = new WebSocketServer(IPAddress.Loopback, Configuration.LocalPort + 1);

            _server.WithCors(url, "*", "GET,PUT,POST,DELETE,OPTIONS");
            _server.WithLocalSessionManager();

            // KeepClean makes websocket-sharp clean up inactive sessions periodically.
            _socketServer.KeepClean = true;
            _socketServer.AddWebSocketService<ScanSocketServer>("/server/scanner");
            _socketServer.AddWebSocketService<SessionSocketServer>("/server/sessions");
            _socketServer.AddWebSocketService<CatalogSocketServer>("/server/catalog");
            _socketServer.AddWebSocketService<SystemSocketServer>("/server/system");

            // The public folder is found relative to this assembly's file, not the working
            // directory.
            string publicFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetAssembly(typeof(UIWebServer)).Location),
                "public");

            // The API modules are added before the static folder at the root, so their routes are
            // tried first.
            _server.WithWebApi("/auth/", m => m
                .WithController<AuthenticationController>()
            );

            _server.WithWebApi("/api/", m => m
                        .WithController<SystemController>()
                        .WithController<CatalogController>()
                        .WithController<GamesController>()
                        .WithController<ScanController>()
                        .WithController<SettingsController>()
                        .WithController<IGDBController>()
                        .WithController<GiantBombController>()
                        .WithController<ScreenshotController>()
                        .WithController<SessionsController>()
            );

            // Serve static files out of the public folder
            _server.WithStaticFolder("/", publicFolder, true, m => m.WithContentCaching(true));
            _server.HandleHttpException(async (context, exception) =>
            {
                // On a 404, auth and API paths keep the default error response. Any other path is
                // redirected to the root with the requested path in the redirect query, so
                // /library becomes /?redirect=/library.
                if (exception.StatusCode == (int)HttpStatusCode.NotFound)
                {
                    string request = context.Request.Url.LocalPath;

                    if (request.StartsWith("/auth") || request.StartsWith("/api"))
                    {
                        await HttpExceptionHandler.Default(context, exception);
                        return;
                    }

                    context.Redirect($"/?redirect={context.RequestedPath}");
                    return;
                }

                await HttpExceptionHandler.Default(context, exception);
            });

            cts = new CancellationTokenSource();
            // RunAsync is not awaited, so Start returns while the server keeps running until cts
            // is cancelled.
            _server.RunAsync(cts.Token);

            _socketServer.Start();
        }

        public void Stop()
        {
            // The HTTP loop is cancelled before the socket server stops and the web server is
            // disposed.
            cts.Cancel();

            _socketServer.Stop();
            _server.Dispose();
        }
    }
}
