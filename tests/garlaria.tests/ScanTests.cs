/*
 * End-to-end scan and catalog tests go through the running program's HTTP API, then check the
 * engine's stored state via ProgramFixture.Resolve. Each scan test builds a drive folder with
 * CreateDrive and subscribes to the scanner channel before starting work. It then waits on ScanFor
 * or on PROGRESS_COMPLETED. Other tests refresh the catalog from program.Store, reload the user
 * catalog from saved data, and toggle automatic scanning. Being in the "program" collection, the
 * class shares one ProgramFixture with the other classes there and does not run in parallel with
 * them, so state changed here carries over.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;
using garlaria.engine.catalog;
using garlaria.engine.data.catalog;
using garlaria.engine.data.settings;

namespace garlaria.tests
{
    [Collection("program")]
    public class ScanTests
    {
        private readonly ProgramFixture program;

        public ScanTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public async Task Scan_AddsTheCatalogGamesOnAMonitoredDrive()
        {
            var drive = await program.CreateDrive("scan", "Starfall/starfall.exe", "Tools/setup.exe");
            // Listening opens before the scan starts so the PROGRESS_COMPLETED message awaited at
            // the end cannot be missed.
            using (var progress = await program.Listen("/server/scanner"))
            {
                var game = await program.ScanFor(Path.Combine(drive, "Starfall", "starfall.exe"));

                Assert.Equal("g-starfall", (string)game["gameId"]);
                // setup.exe is on the drive but not in the server catalog, so it must not appear
                // among installed games.
                Assert.DoesNotContain(await program.Get("api/catalog"), g => ((string)g["fullName"]).EndsWith("setup.exe"));
                var stored = ProgramFixture.Resolve<ICatalogAdapter>().ListInstalledGames().Single(g => g.Directory == Path.Combine(drive, "Starfall"));
                Assert.Equal("g-starfall", stored.ExternalId);
                // Scanning for a file also adds its drive to the monitored drives setting.
                Assert.Contains(drive, ProgramFixture.Resolve<IApplicationSettingsAdapter>().Get().MonitoredDrives);
                await progress.Next(m => (string)m["type"] == "PROGRESS_COMPLETED");
            }
        }

        [Fact]
        public async Task Scan_AskedForTwiceAtOnce_RunsOnce()
        {
            await program.CreateDrive("twice", "Harbor/harborlights.exe");
            using (var progress = await program.Listen("/server/scanner"))
            {
                // Two scan requests are sent together; only one scan may start.
                await Task.WhenAll(program.Put("api/scan/true"), program.Put("api/scan/true"));
                await progress.Next(m => (string)m["type"] == "PROGRESS_COMPLETED");
                // Eventually polls until the callback returns non-null: null while IsExecuting is
                // true, "done" once the scan has ended.
                await ProgramFixture.Eventually(async () => (bool)(await program.Get("api/scan"))["IsExecuting"] ? null : "done");
                // The pause gives a second scan, had one been started, time to send its own
                // PROGRESS_STARTED before the count.
                await Task.Delay(500);
                Assert.Single(progress.Messages, m => (string)m["type"] == "PROGRESS_STARTED");
            }
        }

        [Fact]
        public async Task Scan_AfterAStoppedScan_StillFindsGames()
        {
            var first = await program.CreateDrive("before-stop", "Harbor/harborlights.exe");
            await program.ScanFor(Path.Combine(first, "Harbor", "harborlights.exe"));
            await ProgramFixture.Eventually(async () => (bool)(await program.Get("api/scan"))["IsExecuting"] ? null : "done");
            // Stops the scanner after it has gone idle; the second scan below shows later requests
            // still find games.
            await program.Put("api/scan/false");

            var second = await program.CreateDrive("after-stop", "Quarry/quarryrun.exe");
            await program.ScanFor(Path.Combine(second, "Quarry", "quarryrun.exe"));
        }

        [Fact]
        public async Task CatalogRefresh_StoresEveryPageOfTheServersGames()
        {
            // 150 extra server entries; g-bulk-149, the last one added, is checked because it
            // would be absent if the refresh stopped early.
            for (var i = 0; i < 150; i++)
            {
                program.Store.Games.Add(new JsonObject
                {
                    ["id"] = $"g-bulk-{i}",
                    ["name"] = $"Bulk Game {i}",
                    ["modified"] = new JsonObject { ["user"] = "catalog", ["date"] = "2026-11-05T00:00:00Z" }
                });
            }
            var before = DateTime.UtcNow;

            await program.Send(HttpMethod.Post, "api/catalog/refresh");

            var catalog = ProgramFixture.Resolve<IGameCatalog>();
            Assert.Contains(catalog.Games, g => g.Id == "g-bulk-149");
            Assert.Contains(catalog.Games, g => g.Id == "g-starfall");
            // The one-second margin allows for clock granularity between the test and the program;
            // the stored date goes to UTC first because it may be local.
            Assert.True(catalog.LastRefreshedDate.ToUniversalTime() >= before.AddSeconds(-1));
        }

        [Fact]
        public async Task UserCatalog_AtStart_ReloadsItsGamesAndDropsThoseWhoseFolderIsGone()
        {
            await program.Send(HttpMethod.Post, "api/catalog/refresh");
            var drive = await program.CreateDrive("reload", "Quarry/quarryrun.exe");
            var kept = Path.Combine(drive, "Quarry", "quarryrun.exe");
            // The Gone folder is never created, so this game's files are missing when the catalog
            // reloads.
            var gone = Path.Combine(drive, "Gone", "harborlights.exe");
            var adapter = ProgramFixture.Resolve<ICatalogAdapter>();
            adapter.Save(new InstalledGameData { Directory = Path.GetDirectoryName(kept), FileName = "quarryrun.exe", Files = { kept }, ExternalId = "g-quarry", IsFavorite = true });
            adapter.Save(new InstalledGameData { Directory = Path.GetDirectoryName(gone), FileName = "harborlights.exe", Files = { gone }, ExternalId = "g-harbor" });

            // Reloading must keep the kept game with its favorite flag and delete the record whose
            // folder is gone.
            await ProgramFixture.Resolve<UserGameCatalog>().LoadFromConfiguration();

            var game = (await program.Get("api/catalog")).Single(g => (string)g["fullName"] == kept);
            Assert.True((bool)game["isFavorite"]);
            Assert.Null(adapter.GetInstalledGame(gone));
            Assert.NotNull(adapter.GetInstalledGame(kept));
        }

        [Fact]
        public async Task AutoScan_IsSavedAndCanBeTurnedOff()
        {
            // One PUT both enables auto-scanning and stores the interval, here 3.
            var settings = await program.Put("api/settings/autoscan/3");
            Assert.True((bool)settings["IsAutoScanningEnabled"]);
            Assert.Equal(3, (int)settings["AutoScanningInterval"]);

            // DELETE turns it off again; Send returns the body alongside the status.
            settings = (await program.Send(HttpMethod.Delete, "api/settings/autoscan")).Body;
            Assert.False((bool)settings["IsAutoScanningEnabled"]);
        }
    }
}
