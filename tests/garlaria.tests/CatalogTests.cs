/*
 * Exercises the catalog routes and the file monitor end to end through the shared program. One
 * test marks a scanned game as ignored, then as a favourite, gives it a screenshot folder and
 * matches it to another game id. The other tests check that the catalog follows files and drives
 * that appear or vanish while the program runs. Game files are copies of sleep, so playing one
 * runs for the given number of seconds. Results of background work are awaited by polling with
 * Eventually or by waiting for websocket messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using garlaria.engine.data.catalog;

namespace garlaria.tests
{
    [Collection("program")]
    public class CatalogTests
    {
        private readonly ProgramFixture program;

        public CatalogTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public async Task CatalogRoutes_IgnoreFavoriteScreenshotFolderAndMatch()
        {
            var drive = await program.CreateDrive("routes", "Harbor/harborlights.exe");
            var exe = Path.Combine(drive, "Harbor", "harborlights.exe");
            var id = (string)(await program.ScanFor(exe))["id"];
            // Sessions are filtered by start time from here on, so plays of the same game in other
            // tests do not count.
            var since = DateTime.UtcNow;

            Assert.True((bool)(await program.Put($"api/catalog/{id}/ignored/true"))["isIgnored"]);
            // The game runs for 1.5 seconds and the test waits for it to exit, then waits 1.5
            // seconds more before checking that no session of the ignored game was saved.
            ProgramFixture.Play(exe, 1.5).WaitForExit();
            await Task.Delay(1500);
            Assert.DoesNotContain(await program.Get("api/sessions"), s => (string)s.SelectToken("game.id") == "g-harbor" && (DateTime)s["startDate"] >= since.AddSeconds(-1));

            Assert.True((bool)(await program.Put($"api/catalog/{id}/favorite/true"))["isFavorite"]);
            var shots = Directory.CreateDirectory(Path.Combine(program.Root, "shots-routes")).FullName;
            // The console folder picker reads the path from standard input, so the path is queued
            // there before the screenshots route asks for a folder.
            Console.SetIn(new StringReader(shots + Environment.NewLine));
            Assert.Equal(shots, (string)(await program.Put($"api/catalog/{id}/screenshots"))["screenshotDirectory"]);

            var stored = ProgramFixture.Resolve<ICatalogAdapter>().GetInstalledGame(exe);
            Assert.True(stored.IsIgnored);
            Assert.True(stored.IsFavorite);
            Assert.Equal(shots, stored.ScreenShotPath);
            // The answers expect un-ignoring to keep the favourite flag and ignoring again to
            // clear it.
            Assert.True((bool)(await program.Put($"api/catalog/{id}/ignored/false"))["isFavorite"]);
            Assert.False((bool)(await program.Put($"api/catalog/{id}/ignored/true"))["isFavorite"]);

            // Matching to a game id that exists in the API server's data stores that id as the
            // game's ExternalId.
            Assert.Equal("g-quarry", (string)(await program.Put($"api/catalog/{id}/match/g-quarry"))["gameId"]);
            Assert.Equal("g-quarry", ProgramFixture.Resolve<ICatalogAdapter>().GetInstalledGame(exe).ExternalId);

            // A random catalog id and a game id missing from the server's data must both get 404.
            // Send is used because Put would assert 200.
            Assert.Equal(HttpStatusCode.NotFound, (await program.Send(HttpMethod.Put, $"api/catalog/{Guid.NewGuid()}/favorite/true")).Status);
            Assert.Equal(HttpStatusCode.NotFound, (await program.Send(HttpMethod.Put, $"api/catalog/{id}/match/g-no-such-game")).Status);
        }

        [Fact]
        public async Task FileMonitor_GameInstalledOrRemovedWhileRunning_ChangesTheCatalog()
        {
            await program.Send(HttpMethod.Post, "api/catalog/refresh"); // new files are matched against the stored master catalog
            var drive = await program.CreateDrive("watched");
            await Task.Delay(6000); // the file monitor takes up new drives within five seconds
            // Listening starts before the game file is written, so the INSTALLED_GAME message
            // cannot go out before the socket is connected.
            using (var catalogSocket = await program.Listen("/server/catalog"))
            {
                var exe = Path.Combine(drive, "Starfall", "starfall.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(exe));
                await Task.Delay(500);
                ProgramFixture.Install(exe);

                // Eventually polls the catalog every 200 ms for up to 20 seconds and fails the
                // test if the game never appears.
                await ProgramFixture.Eventually(async () => (await program.Get("api/catalog")).FirstOrDefault(g => (string)g["fullName"] == exe));
                await catalogSocket.Next(m => (string)m["type"] == "INSTALLED_GAME" && (string)m["data"]["game"]["fullName"] == exe);

                File.Delete(exe);
                // The probe gives null while the game is still listed, so polling continues until
                // the entry is gone.
                await ProgramFixture.Eventually(async () => (await program.Get("api/catalog")).Any(g => (string)g["fullName"] == exe) ? null : "removed");
            }
        }

        [Fact]
        public async Task FileMonitor_DriveThatGoesAway_TakesItsGamesAlong()
        {
            // The drive is scanned and then given six seconds, so the file monitor is already
            // watching it before it disappears.
            var drive = await program.CreateDrive("usb", "Quarry/quarryrun.exe");
            await program.ScanFor(Path.Combine(drive, "Quarry", "quarryrun.exe"));
            await Task.Delay(6000);

            // Renaming the folder makes the drive's path vanish, as an unplugged drive would,
            // without deleting the game file.
            Directory.Move(drive, drive + ".unplugged");
            try
            {
                // Every catalog entry whose directory lies under the old drive path must drop out.
                await ProgramFixture.Eventually(async () => (await program.Get("api/catalog")).Any(g => ((string)g["directory"]).StartsWith(drive)) ? null : "removed");
                using (var progress = await program.Listen("/server/scanner"))
                {
                    await program.Put("api/scan/true");
                    await progress.Next(m => (string)m["type"] == "PROGRESS_COMPLETED"); // the drive stays monitored, but scans pass it over
                }
            }
            finally
            {
                // The drive setting is switched off in finally, so the missing drive stays out of
                // later tests even when an assertion fails.
                await program.Put($"api/settings/drives/{Uri.EscapeDataString(drive)}/false");
            }
        }
    }
}
