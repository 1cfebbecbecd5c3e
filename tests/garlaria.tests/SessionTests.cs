/*
 * Session tests play real processes against the hosted program, or feed sessions straight into the
 * submission queue and session store. They then check what the program keeps locally and what
 * reaches program.Store. A typical path scans a drive so the game is known and runs it with
 * ProgramFixture.Play. It then finds its session through the API or SessionOf and waits for it to
 * close and be submitted. Settings flipped for a test are set back in finally blocks because the
 * fixture is shared across the collection. Helpers build finished PlaySession objects for the
 * queue and PlaySessionData rows saved through ISessionAdapter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;
using garlaria.engine;
using garlaria.engine.api.games;
using garlaria.engine.data.sessions;
using garlaria.engine.messaging;
using garlaria.engine.monitors.gameplay;
using garlaria.engine.sessions;
using garlaria.engine.sessions.events;
using garlaria.engine.sessions.submission;

namespace garlaria.tests
{
    [Collection("program")]
    public class SessionTests
    {
        private readonly ProgramFixture program;

        public SessionTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public async Task Playing_TimesTheSessionAndSubmitsItWithItsScreenshot()
        {
            await program.Login();
            // Automatic submission sends the session to the server on its own once it closes.
            await program.Put("api/settings/automatic-submission/true");
            var drive = await program.CreateDrive("play", "Starfall/starfall.exe");
            var exe = Path.Combine(drive, "Starfall", "starfall.exe");
            var id = (string)(await program.ScanFor(exe))["id"];
            var shots = Directory.CreateDirectory(Path.Combine(program.Root, "shots-play")).FullName;
            // The screenshots endpoint below reads its folder from standard input, so the path and
            // a newline are queued there first.
            Console.SetIn(new StringReader(shots + Environment.NewLine));
            await program.Put($"api/catalog/{id}/screenshots");
            // Arbitrary bytes, compared byte for byte after upload and after download.
            var screenshot = new byte[] { 137, 80, 78, 71, 1, 2, 3 };

            // Listening starts before the game runs so its SESSION_CLOSED message cannot be
            // missed.
            using (var sessions = await program.Listen("/server/sessions"))
            using (var game = ProgramFixture.Play(exe, 12))
            {
                // Matches game id and a start no earlier than a second before this process
                // started, so an older g-starfall session from another test is not picked.
                var active = await ProgramFixture.Eventually(async () => (await program.Get("api/sessions?active=true"))
                    .FirstOrDefault(s => (string)s.SelectToken("game.id") == "g-starfall" && (DateTime)s["startDate"] >= game.StartTime.ToUniversalTime().AddSeconds(-1)));
                var sessionId = (string)active["id"];
                // Comments can be set while the session is still active, and the response echoes
                // them.
                Assert.Equal("first win", (string)(await program.Put($"api/sessions/{sessionId}/comments", "{\"comments\":\"first win\"}"))["comments"]);
                // Written while the game still runs, into the folder registered above, so it
                // becomes the session's screenshot.
                File.WriteAllBytes(Path.Combine(shots, "victory.jpg"), screenshot);
                game.WaitForExit();

                await sessions.Next(m => (string)m["type"] == "SESSION_CLOSED" && (string)m["data"]["session"]["id"] == sessionId);
                // Polls until the saved status reads Submitted; the 30 passed as second argument
                // raises the wait limit.
                var submitted = await ProgramFixture.Eventually(async () =>
                {
                    var saved = await program.Get($"api/sessions/{sessionId}");
                    return (string)saved["status"] == "Submitted" ? saved : null;
                }, 30);

                // The range 11 to 16 brackets the 12 passed to Play, leaving slack for start-up
                // and shutdown.
                Assert.InRange((double)submitted["duration"], 11, 16);
                Assert.NotEmpty(submitted["idleTime"]); // sleep uses no processor time, so it idles after the first ten seconds
                // remoteId links the local session to the record the server stored.
                var remote = program.Store.Sessions.Single(s => (string)s["id"] == (string)submitted["remoteId"]);
                Assert.Equal("g-starfall", (string)remote["game"]["id"]);
                Assert.Equal("first win", (string)remote["comments"]);
                Assert.Equal("victory.jpg", (string)remote["screenshots"].AsArray().Single()["name"]);
                // Uploads are keyed by user, game id and file name.
                Assert.Equal(screenshot, program.Store.Uploads["u-ada/g-starfall/victory.jpg"]);
                // The program serves the session's screenshot url back with a JPEG content type
                // and the original bytes.
                var shown = await program.Http.GetAsync((string)submitted["screenshots"].Single()["url"]);
                Assert.Equal("image/jpeg", shown.Content.Headers.ContentType.MediaType);
                Assert.Equal(screenshot, await shown.Content.ReadAsByteArrayAsync());
            }
        }

        [Fact]
        public async Task SubmittingByHand_SendsCompleteSessionsOnly()
        {
            await program.Login();
            // Turned off so sessions stay Complete until submitted by hand; the finally turns it
            // back on for later tests.
            await program.Put("api/settings/automatic-submission/false");
            try
            {
                var drive = await program.CreateDrive("manual", "Harbor/harborlights.exe");
                var exe = Path.Combine(drive, "Harbor", "harborlights.exe");
                await program.ScanFor(exe);
                var since = DateTime.UtcNow;
                ProgramFixture.Play(exe, 1.5).WaitForExit();
                var id = (string)(await program.SessionOf("g-harbor", since, s => (string)s["status"] == "Complete"))["id"];

                // An unknown id gives 404, the complete session 200, and a second submit of the
                // now Submitted session 400.
                Assert.Equal(HttpStatusCode.NotFound, (await program.Send(HttpMethod.Post, $"api/sessions/{Guid.NewGuid()}/submit")).Status);
                Assert.Equal(HttpStatusCode.OK, (await program.Send(HttpMethod.Post, $"api/sessions/{id}/submit")).Status);
                await program.SessionOf("g-harbor", since, s => (string)s["id"] == id && (string)s["status"] == "Submitted");
                Assert.Equal(HttpStatusCode.BadRequest, (await program.Send(HttpMethod.Post, $"api/sessions/{id}/submit")).Status);

                // A second play gives a fresh Complete session for the bulk submit below.
                since = DateTime.UtcNow;
                ProgramFixture.Play(exe, 1.5).WaitForExit();
                await program.SessionOf("g-harbor", since, s => (string)s["status"] == "Complete");
                // Submits all complete sessions in one call; the new one must become Submitted.
                await program.Send(HttpMethod.Post, "api/sessions/submit");
                await program.SessionOf("g-harbor", since, s => (string)s["status"] == "Submitted");
            }
            finally
            {
                await program.Put("api/settings/automatic-submission/true");
            }
        }

        [Fact]
        public async Task SubmissionAnswers_IgnoredAndInvalidSessionsAreKeptAsSuch()
        {
            await program.Login();
            var answers = new SubmissionAnswers();
            // Registering the handler lets the test see the responses for sessions the server
            // rejects.
            ServiceContainer.RegisterEventHandlerType(answers);
            var queue = ProgramFixture.Resolve<ISessionSubmissionQueue>();
            var start = DateTime.UtcNow.AddHours(-3);

            // first and again share game and times, so again is a duplicate; backwards ends 30
            // minutes before it starts; unknownGame names a game the server lacks.
            var first = Finished("g-quarry", start, start.AddMinutes(30));
            var again = Finished("g-quarry", start, start.AddMinutes(30));
            var backwards = Finished("g-quarry", start, start.AddMinutes(-30));
            var unknownGame = Finished("g-not-on-the-server", start, start.AddMinutes(30));
            queue.SubmitSession(first);
            // first is sent alone and awaited so it is on the server before its duplicate arrives.
            await ProgramFixture.Eventually(() => first.Status == SessionStatus.Submitted ? "submitted" : null);
            queue.SubmitSession(again);
            queue.SubmitSession(backwards);
            queue.SubmitSession(unknownGame);

            // The duplicate ends up saved with Ignored status.
            await ProgramFixture.Eventually(() => ProgramFixture.Resolve<ISessionAdapter>().Get(again.Id)?.Status == (int)SessionStatus.Ignored ? "ignored" : null);
            // The reversed session comes back with 403 and the unknown game with 404; Eventually
            // waits until the handler has stored each answer.
            Assert.Equal(403, (await ProgramFixture.Eventually(() => answers.Invalid.GetValueOrDefault(backwards.Id))).Code);
            Assert.Equal(404, (await ProgramFixture.Eventually(() => answers.Invalid.GetValueOrDefault(unknownGame.Id))).Code);
            // Only one g-quarry session with this start reached the server, so the duplicate was
            // not stored twice.
            Assert.Single(program.Store.Sessions, s => (DateTime)s["startDate"] == start && (string)s["game"]["id"] == "g-quarry");
        }

        [Fact]
        public async Task SubmissionWhileTheServerIsDown_IsSentWhenItIsBack()
        {
            await program.Login();
            var queue = ProgramFixture.Resolve<ISessionSubmissionQueue>();
            var start = DateTime.UtcNow.AddHours(-5);
            var offline = Finished("g-harbor", start, start.AddMinutes(20));

            // With the server stopped the attempt fails; the test waits for Submitting, then lets
            // 1.5 seconds of failed tries pass.
            await program.StandIn.StopAsync();
            try
            {
                queue.SubmitSession(offline);
                await ProgramFixture.Eventually(() => offline.Status == SessionStatus.Submitting ? "tried" : null);
                await Task.Delay(1500);
            }
            finally
            {
                // Restarting in finally keeps the server up for later tests even if the waits
                // above fail.
                await program.StartStandIn();
            }

            // Once the server is back the queued session is retried, ends Submitted and is stored
            // only once.
            await ProgramFixture.Eventually(() => offline.Status == SessionStatus.Submitted ? "submitted" : null);
            Assert.Single(program.Store.Sessions, s => (DateTime)s["startDate"] == start && (string)s["game"]["id"] == "g-harbor");
        }

        [Fact]
        public async Task SavedSessions_TakeCommentsAndThePrivateFlagAndCanBeDeleted()
        {
            var adapter = ProgramFixture.Resolve<ISessionAdapter>();
            // The Complete session accepts edits; the Submitted one shows that edits are refused
            // after submission.
            var saved = Saved(SessionStatus.Complete);
            var sent = Saved(SessionStatus.Submitted);

            Assert.Equal("boss fight", (string)(await program.Put($"api/sessions/{saved.Id}/comments", "{\"comments\":\"boss fight\"}"))["comments"]);
            Assert.Equal("boss fight", adapter.Get(saved.Id).Comments);
            // A malformed JSON body gives 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await program.Send(HttpMethod.Put, $"api/sessions/{saved.Id}/comments", "{not json")).Status);
            Assert.True((bool)(await program.Put($"api/sessions/{saved.Id}/private/true"))["isInvisible"]);
            Assert.True(adapter.Get(saved.Id).IsInvisible);
            // Comments on a Submitted session are refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await program.Send(HttpMethod.Put, $"api/sessions/{sent.Id}/comments", "{\"comments\":\"late\"}")).Status);
            Assert.Equal(HttpStatusCode.NotFound, (await program.Send(HttpMethod.Put, $"api/sessions/{Guid.NewGuid()}/private/true")).Status);

            // Delete returns 200 and the session then reads as 404.
            Assert.Equal(HttpStatusCode.OK, (await program.Send(HttpMethod.Delete, $"api/sessions/{saved.Id}")).Status);
            Assert.Equal(HttpStatusCode.NotFound, (await program.Send(HttpMethod.Get, $"api/sessions/{saved.Id}")).Status);
        }

        [Fact]
        public async Task PrivateMode_MakesNewSessionsInvisible()
        {
            // Private mode is on for this test only and is turned off in finally.
            await program.Put("api/settings/private/true");
            try
            {
                var drive = await program.CreateDrive("private", "Quarry/quarryrun.exe");
                var exe = Path.Combine(drive, "Quarry", "quarryrun.exe");
                await program.ScanFor(exe);
                var since = DateTime.UtcNow;
                ProgramFixture.Play(exe, 1.5).WaitForExit();
                // Waits for a session whose end date is after since, that is, the one this play
                // closed.
                var session = await program.SessionOf("g-quarry", since, s => (DateTime)s["endDate"] > since);
                Assert.True((bool)session["isInvisible"]);
            }
            finally
            {
                await program.Put("api/settings/private/false");
            }
        }

        [Fact]
        public async Task SessionsLeftOpen_AreReattachedWhileTheGameRunsAndClosedOtherwise()
        {
            var drive = await program.CreateDrive("reconcile", "Starfall/starfall.exe", "Harbor/harborlights.exe");
            var running = Path.Combine(drive, "Starfall", "starfall.exe");
            await program.ScanFor(running);
            await program.ScanFor(Path.Combine(drive, "Harbor", "harborlights.exe"));
            var monitor = ProgramFixture.Resolve<IGameplayMonitor>();
            var adapter = ProgramFixture.Resolve<ISessionAdapter>();

            // The gameplay monitor is stopped while the open rows are saved and reconciled, and
            // started again in finally.
            monitor.Stop();
            using (var game = ProgramFixture.Play(running, 4))
            {
                // alive carries the running game's process id, so Reconcile is expected to
                // reattach the monitor to it.
                var alive = Open("g-starfall", Path.Combine(drive, "Starfall"), game.Id, DateTime.UtcNow.AddMinutes(-5));
                // ended carries process id int.MaxValue, which matches no running game here, so
                // Reconcile is expected to close it.
                var ended = Open("g-harbor", Path.Combine(drive, "Harbor"), int.MaxValue, DateTime.UtcNow.AddHours(-2));
                try
                {
                    await program.Put("api/settings/automatic-submission/false"); // so the closed session stays Complete, not queued
                    program.Engine.Reconcile();
                }
                finally
                {
                    monitor.Start();
                    await program.Put("api/settings/automatic-submission/true");
                }

                // Indexing the monitor by session id returns the reattached session.
                Assert.NotNull(monitor[alive.Id]);
                var closed = adapter.Get(ended.Id);
                Assert.Equal((int)SessionStatus.Complete, closed.Status);
                // A session closed this way ends at start plus its stored Duration, not now:
                // started 2 hours ago with Duration 120, it ends 2 minutes after start, within one
                // second.
                Assert.Equal(ended.StartDateTime.AddSeconds(ended.Duration), closed.EndDateTime.Value.ToUniversalTime(), TimeSpan.FromSeconds(1));

                game.WaitForExit();
                // After the game exits, the reattached session gets its end date like any tracked
                // session.
                await ProgramFixture.Eventually(() => adapter.Get(alive.Id).EndDateTime != null ? "closed" : null);
            }
        }

        /// <summary>
        /// Builds a finished session for the queue: created Active, then closed by FinishSession at
        /// the given end, which may lie before start.
        /// </summary>
        private static PlaySession Finished(string gameId, DateTime start, DateTime end)
        {
            var session = new PlaySession
            {
                Game = InstalledGameFactory.Create(new Game { Id = gameId, Name = gameId }, "/games/" + gameId + "/game.exe"),
                StartDateTime = start,
                Status = SessionStatus.Active
            };
            session.FinishSession(end);
            return session;
        }

        /// <summary>
        /// Saves a one-hour session (Duration 3600) from a day ago with the given status directly
        /// into the session store.
        /// </summary>
        private static PlaySessionData Saved(SessionStatus status)
        {
            var start = DateTime.UtcNow.AddDays(-1);
            var data = new PlaySessionData { Id = Guid.NewGuid(), GameId = "g-quarry", GamePath = "/games/quarry", StartDateTime = start, EndDateTime = start.AddHours(1), Duration = 3600, Status = (int)status };
            ProgramFixture.Resolve<ISessionAdapter>().Save(data);
            return data;
        }

        /// <summary>
        /// Saves an Active session with no end date and 120 seconds already counted, tied to the
        /// given process and folder.
        /// </summary>
        private static PlaySessionData Open(string gameId, string directory, int processId, DateTime start)
        {
            var data = new PlaySessionData { Id = Guid.NewGuid(), GameId = gameId, GamePath = directory, ProcessId = processId, StartDateTime = start, Duration = 120, Status = (int)SessionStatus.Active };
            ProgramFixture.Resolve<ISessionAdapter>().Save(data);
            return data;
        }

        /// <summary>
        /// Keeps the latest invalid response per session id; a concurrent dictionary because
        /// HandleMessage may run while the test reads it.
        /// </summary>
        public class SubmissionAnswers : IEventHandler<SessionSubmissionInvalidEventArgs>
        {
            public ConcurrentDictionary<Guid, garlaria.engine.api.sessions.AddSessionResponse> Invalid { get; } = new ConcurrentDictionary<Guid, garlaria.engine.api.sessions.AddSessionResponse>();

            public void HandleMessage(SessionSubmissionInvalidEventArgs message) => Invalid[message.PlaySession.Id] = message.Response;
        }
    }
}
