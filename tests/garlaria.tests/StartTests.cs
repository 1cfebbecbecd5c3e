/*
 * Start-up and shutdown checks. The first test uses the shared hosted program to confirm the
 * health and info endpoints, the front end, a page redirect and 404 for unknown API routes. The
 * second launches the client as a separate dotnet process with its own config folder. It waits for
 * the log to show initialization, sends SIGINT, and expects a zero exit code and the cleanup line
 * in the log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace garlaria.tests
{
    [Collection("program")]
    public class StartTests
    {
        private readonly ProgramFixture program;

        public StartTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public async Task Start_ServesTheApiTheFrontEndAndItsRedirect()
        {
            Assert.Equal("ok", (string)(await program.Get("api/system/healthcheck"))["health"]);
            var info = await program.Get("api/system/info");
            // The log path sits under the fixture's config folder inside program.Root.
            Assert.Equal(Path.Combine(program.Root, "config", "garlaria", "garlaria.log"), (string)info["logFilePath"]);
            Assert.False(string.IsNullOrEmpty((string)info["applicationVersion"]));

            Assert.Contains("GarlaRia", await program.Http.GetStringAsync(""));
            // Auto-redirect is off so the 302 itself can be inspected rather than the page it
            // points to.
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = program.Http.BaseAddress })
            {
                var redirect = await http.GetAsync("library/recent");
                Assert.Equal(HttpStatusCode.Found, redirect.StatusCode);
                // A front-end route is sent to the root with the route kept in the redirect query.
                Assert.Equal("/?redirect=/library/recent", redirect.Headers.Location.OriginalString);
            }
            Assert.Equal(HttpStatusCode.NotFound, (await program.Send(HttpMethod.Get, "api/no/such/route")).Status);
        }

        [Fact]
        public async Task CtrlC_EndsTheProgramAfterItsCleanUp()
        {
            var config = Directory.CreateTempSubdirectory("garlaria-run-").FullName;
            var log = Path.Combine(config, "garlaria", "garlaria.log");
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "garlaria.client.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // XDG_CONFIG_HOME puts the client's config, and so its log file, in the fresh
            // temporary folder.
            start.Environment["XDG_CONFIG_HOME"] = config;

            using (var client = Process.Start(start))
            {
                await ProgramFixture.Eventually(() => File.Exists(log) && Read(log).Contains("Application engine initialization complete") ? log : null, 60);
                using (var http = new HttpClient())
                {
                    Assert.Contains("ok", await http.GetStringAsync("http://localhost:41337/api/system/healthcheck"));
                }

                // kill -INT delivers the same signal as Ctrl+C; the client must then exit within
                // 30 seconds with code 0.
                Process.Start("kill", $"-INT {client.Id}").WaitForExit();
                Assert.True(client.WaitForExit(30000));
                Assert.Equal(0, client.ExitCode);
            }
            Assert.Contains("Application engine cleanup complete", Read(log));
        }

        private static string Read(string path)
        {
            // FileShare.ReadWrite lets the log be read while the running client still has it open
            // for writing.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
