/*
 * System and settings endpoint tests against the shared hosted program. The first runs a program
 * from a tools folder and finds it in the process list, then checks the drive, update, installer
 * and screenshot endpoints. The second walks the catalog display, start-up, debug logging and
 * monitored-drive settings. It reads each value back from the PUT or DELETE response and, for
 * logging, from the resolved LoggingLevelSwitch.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Serilog.Core;
using Serilog.Events;
using Xunit;

namespace garlaria.tests
{
    [Collection("program")]
    public class SystemTests
    {
        private readonly ProgramFixture program;

        public SystemTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public async Task System_ListsProcessesDrivesUpdatesAndScreenshots()
        {
            var tool = Path.Combine(program.Root, "tools", "overlay.exe");
            ProgramFixture.Install(tool);
            using (var process = ProgramFixture.Play(tool, 5))
            {
                // all=true asks for every process; the one started here is found by its pid.
                var listed = (await program.Get("api/system/processes?all=true")).Single(p => (int)p["pid"] == process.Id);
                Assert.Equal("overlay.exe", (string)listed["executable"]);
                // extendedPath holds the parent folder and the file name, not the full path.
                Assert.Equal("tools/overlay.exe", (string)listed["extendedPath"]);
            }
            Assert.NotEmpty(await program.Get("api/system/drives"));
            Assert.False((bool)await program.Get("api/system/updates"));
            Assert.Equal(HttpStatusCode.NotFound, (await program.Send(HttpMethod.Get, "api/system/installer")).Status);

            // The file exists but lies outside any screenshot folder, so it must give 404 just as
            // a missing file does.
            var outsideScreenshotFolders = Path.Combine(program.Root, "shot.jpg");
            File.WriteAllBytes(outsideScreenshotFolders, new byte[] { 255, 216, 255, 1 });
            Assert.Equal(HttpStatusCode.NotFound, (await program.Http.GetAsync("api/screenshots?file=" + outsideScreenshotFolders)).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await program.Http.GetAsync("api/screenshots?file=/no/such/shot.png")).StatusCode);
        }

        [Fact]
        public async Task Settings_CatalogFiltersStartupLoggingAndDrives()
        {
            var settings = await program.Put("api/settings/catalog/ignored/true");
            Assert.True((bool)settings["ShowIgnoredGames"]);
            // Showing favorites clears ShowIgnoredGames, so the two filters are never on together.
            settings = await program.Put("api/settings/catalog/favorites/true");
            Assert.True((bool)settings["ShowFavorites"]);
            Assert.False((bool)settings["ShowIgnoredGames"]);
            Assert.Equal("star", (string)(await program.Put("api/settings/catalog/filter?value=star"))["CatalogFilterText"]);
            // Resetting the catalog settings clears the favorites flag and empties the filter
            // text.
            settings = (await program.Send(HttpMethod.Delete, "api/settings/catalog")).Body;
            Assert.False((bool)settings["ShowFavorites"]);
            Assert.Equal("", (string)settings["CatalogFilterText"]);

            Assert.True((bool)(await program.Put("api/settings/startup/true"))["LaunchOnStartUp"]);
            // Set back so launching on start-up stays off for later tests.
            await program.Put("api/settings/startup/false");

            // The debug flag changes the live logging level: Debug when on, Information once it is
            // off again.
            await program.Put("api/settings/logging/debug/true");
            Assert.Equal(LogEventLevel.Debug, ProgramFixture.Resolve<LoggingLevelSwitch>().MinimumLevel);
            Assert.False((bool)(await program.Put("api/settings/logging/debug/false"))["IsDebugLoggingEnabled"]);
            Assert.Equal(LogEventLevel.Information, ProgramFixture.Resolve<LoggingLevelSwitch>().MinimumLevel);

            var drive = await program.CreateDrive("unwatched");
            // The drive path is escaped because its slashes would otherwise split the route.
            settings = await program.Put($"api/settings/drives/{System.Uri.EscapeDataString(drive)}/false");
            Assert.DoesNotContain(drive, settings["MonitoredDrives"].Select(d => (string)d));
        }
    }
}
