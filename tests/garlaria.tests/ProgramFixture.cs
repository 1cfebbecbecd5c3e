/*
 * Starts one client engine and one API server from StandInServer for a whole xUnit collection, and
 * gives tests helpers to drive the program over HTTP and websockets. The constructor fixes the
 * start-up order. It first creates a temporary root and config folder, then starts the server
 * loaded from data.json, then picks a pair of free ports and starts the engine. The engine takes
 * HTTP on the first port of the pair and websockets on the next. Tests change state through the
 * HTTP routes, read results by polling with Eventually, and take pushed messages from
 * SocketListener. Dispose cleans up the engine and then stops the server.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ApiServerStandIn;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Xunit;
using garlaria.client;
using garlaria.engine.config;
using garlaria.engine.messaging;

namespace garlaria.tests
{
    /// <summary>
    /// Test classes marked with the "program" collection share this one fixture and, being in the
    /// same xUnit collection, do not run in parallel with each other.
    /// </summary>
    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }

    // The engine as the client program starts it, with its protected start steps reachable
    public class TestEngine : ClientApplicationEngine
    {
        /// <summary>
        /// Lets a test run the reconciliation of incomplete sessions at a moment it chooses.
        /// </summary>
        public void Reconcile() => ReconcileIncompleteSessions();
    }

    // One running program for all tests: the stand-in API server and the client engine, started as Main starts it
    public class ProgramFixture : IDisposable
    {
        public const string Provider = "steam";
        /// <summary>
        /// Provider and ProviderId together make up the route that Login posts to.
        /// </summary>
        public const string ProviderId = "76561190000000001";

        public ProgramFixture()
        {
            Root = Directory.CreateTempSubdirectory("garlaria-tests-").FullName;
            // On Linux, .NET resolves the application-data folder from XDG_CONFIG_HOME. Setting it
            // before the engine starts makes files written there, such as the autostart entry from
            // NativeMethods, land in the temporary root.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Root, "config")).FullName);
            Store = StandInStore.Load(Path.Combine(AppContext.BaseDirectory, "data.json"));
            // A constructor cannot await, so the server start is waited for here, before the
            // engine is created.
            StartStandIn().GetAwaiter().GetResult();

            // The port is set before the engine is created, so the HttpClient below and Listen
            // reach the engine on this port and on the one after it.
            Configuration.LocalPort = FreePortPair();
            Engine = new TestEngine();
            Engine.Initialize();
            Http = new HttpClient { BaseAddress = new Uri($"http://localhost:{Configuration.LocalPort}/") };
        }

        public string Root { get; }
        public StandInStore Store { get; }
        public WebApplication StandIn { get; private set; }
        public TestEngine Engine { get; }
        public HttpClient Http { get; }

        // The stand-in on the configured address; one that a test stopped comes back with the same data
        public async Task StartStandIn()
        {
            StandIn = StandInServer.Create(Store, Configuration.ApiServer.TrimEnd('/'));
            await StandIn.StartAsync();
        }

        public static T Resolve<T>() => ServiceContainer.Instance.Resolve<T>();

        public async Task<(HttpStatusCode Status, JToken Body)> Send(HttpMethod method, string path, string body = null)
        {
            // Every request carries a JSON content type and a body, which is empty when none is
            // given.
            var request = new HttpRequestMessage(method, path) { Content = new StringContent(body ?? string.Empty, Encoding.UTF8, "application/json") };
            using (var response = await Http.SendAsync(request))
            {
                var text = await response.Content.ReadAsStringAsync();
                // An empty answer body gives null instead of a parse error.
                return (response.StatusCode, string.IsNullOrEmpty(text) ? null : JToken.Parse(text));
            }
        }

        public async Task<JToken> Get(string path)
        {
            var (status, body) = await Send(HttpMethod.Get, path);
            // Get and Put fail the test on any status other than 200; tests use Send to check
            // other statuses.
            Assert.Equal(HttpStatusCode.OK, status);
            return body;
        }

        public async Task<JToken> Put(string path, string body = null)
        {
            var (status, result) = await Send(HttpMethod.Put, path, body);
            Assert.Equal(HttpStatusCode.OK, status);
            return result;
        }

        /// <summary>
        /// The body is returned whatever the status, so a failed sign-in shows up in the returned
        /// JSON.
        /// </summary>
        public async Task<JToken> Login() => (await Send(HttpMethod.Post, $"auth/login/{Provider}/{ProviderId}")).Body;

        // A new monitored drive holding the given games ("Folder/file.exe"), each a copy of sleep
        public async Task<string> CreateDrive(string name, params string[] games)
        {
            // Drives are folders under Root/drives. Registering one through the settings route
            // makes the program monitor it.
            var drive = Path.Combine(Root, "drives", name);
            Directory.CreateDirectory(drive);
            foreach (var game in games)
            {
                Install(Path.Combine(drive, game));
            }
            // The path is escaped so that its slashes stay inside one route segment.
            await Put($"api/settings/drives/{Uri.EscapeDataString(drive)}/true");
            return drive;
        }

        public static void Install(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Each game is a copy of /bin/sleep, so running it with a number of seconds behaves as
            // a game process that lives that long. An existing file is overwritten.
            File.Copy("/bin/sleep", path, true);
        }

        public async Task<JToken> ScanFor(string fullName)
        {
            await Put("api/scan/true");
            // The scan runs in the background, so the catalog is polled until an entry with
            // exactly this full path appears. The test fails after 20 seconds.
            return await Eventually(async () => (await Get("api/catalog")).FirstOrDefault(g => (string)g["fullName"] == fullName));
        }

        public static Process Play(string executable, double seconds)
        {
            // The invariant culture keeps the decimal point, so 1.5 reaches sleep as "1.5" under
            // any locale.
            return Process.Start(executable, seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        // The newest saved session of a game that started after the given time and meets the condition
        public async Task<JToken> SessionOf(string gameId, DateTime since, Func<JToken, bool> condition, int seconds = 20)
        {
            // Sessions that started more than one second before since are skipped, so sessions
            // left by earlier tests of the same game do not match.
            return await Eventually(async () => (await Get("api/sessions")).FirstOrDefault(s =>
                (string)s.SelectToken("game.id") == gameId && (DateTime)s["startDate"] >= since.AddSeconds(-1) && condition(s)), seconds);
        }

        /// <summary>
        /// Polls every 200 ms until the probe gives a non-null result or the deadline passes. The
        /// probe runs once more after the deadline, and a null result then fails the test through
        /// Assert.NotNull. For example, with seconds set to 20, a probe that first succeeds about 3
        /// seconds in returns after roughly 16 polls.
        /// </summary>
        public static async Task<T> Eventually<T>(Func<Task<T>> probe, int seconds = 20) where T : class
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                var result = await probe();
                if (result != null || DateTime.UtcNow > deadline)
                {
                    Assert.NotNull(result);
                    return result;
                }
                await Task.Delay(200);
            }
        }

        /// <summary>
        /// This overload is for synchronous probes, such as a search of the websocket messages
        /// already queued.
        /// </summary>
        public static Task<T> Eventually<T>(Func<T> probe, int seconds = 20) where T : class => Eventually(() => Task.FromResult(probe()), seconds);

        public async Task<SocketListener> Listen(string path)
        {
            var listener = new SocketListener();
            // The engine's websocket server listens on the port after LocalPort. Messages it sent
            // before this connection opened are never seen.
            await listener.Socket.ConnectAsync(new Uri($"ws://localhost:{Configuration.LocalPort + 1}{path}"), CancellationToken.None);
            listener.Start();
            return listener;
        }

        /// <summary>
        /// Finds a port p such that p + 1 is also free. The system picks p and then p + 1 is tried;
        /// if p + 1 is taken, a new p is drawn. After 21 failed tries the SocketException escapes.
        /// </summary>
        private static int FreePortPair()
        {
            for (var attempt = 0; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                try
                {
                    var next = new TcpListener(IPAddress.Loopback, port + 1);
                    next.Start();
                    next.Stop();
                    return port;
                }
                catch (SocketException) when (attempt < 20)
                {
                }
            }
        }

        public void Dispose()
        {
            // The engine is cleaned up first, then the server is stopped.
            Engine.CleanUp();
            StandIn.StopAsync().GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// Collects every text message from one websocket connection into a queue that Next searches. A
    /// message stays in the queue after it matches, so two calls to Next can return the same
    /// message.
    /// </summary>
    public class SocketListener : IDisposable
    {
        public ClientWebSocket Socket { get; } = new ClientWebSocket();
        public ConcurrentQueue<JToken> Messages { get; } = new ConcurrentQueue<JToken>();

        public void Start()
        {
            Task.Run(async () =>
            {
                // A message can arrive over several receives, so the pieces are joined until
                // EndOfMessage and only then parsed as JSON.
                var buffer = new byte[1 << 16];
                while (Socket.State == WebSocketState.Open)
                {
                    var text = new StringBuilder();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await Socket.ReceiveAsync(buffer, CancellationToken.None);
                        text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    } while (!result.EndOfMessage);
                    // Close and binary frames are not queued.
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        Messages.Enqueue(JToken.Parse(text.ToString()));
                    }
                }
            });
        }

        /// <summary>
        /// Waits up to 20 seconds for the first queued message that meets the condition, which may
        /// have arrived before this call.
        /// </summary>
        public Task<JToken> Next(Func<JToken, bool> condition) => ProgramFixture.Eventually(() => Messages.FirstOrDefault(condition));

        public void Dispose() => Socket.Dispose();
    }
}
