/*
 * End-to-end tests against the running player server. Each test seeds rows through the fixture's
 * Sql, calls endpoints with Get or Send, and checks the JSON, text or status code that comes back.
 * All tests share one fixture and one database, so rows from other tests stay around and
 * assertions rely on fresh ids or membership, not exact counts. Tests that change shared state,
 * such as the scheduler flag, the stored version or files on disk, restore it in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SuperTicker.PlayerServer.Core;
using Xunit;

namespace SuperTicker.Tests
{
    [Collection("Server")]
    public class ServerTests
    {
        private readonly ServerFixture server;

        public ServerTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Inserts a project, a rundown set that points to it, and a show that points to both,
        /// chaining the returned ids. For "Morning" the rows are "Morning project" (path
        /// Morning.xpf), "Morning rundown" and "Morning"; a null code leaves LiteSwitchCode NULL.
        /// Returns the show id.
        /// </summary>
        private long Show(string name, string code = null)
        {
            var project = server.Sql("INSERT INTO project (name, path, details) VALUES (@p0, @p1, 'd')", name + " project", name + ".xpf");
            var set = server.Sql("INSERT INTO rundown_set (name, projectID) VALUES (@p0, @p1)", name + " rundown", project);
            return server.Sql("INSERT INTO `show` (name, LiteSwitchCode, rundown_setID, projectID) VALUES (@p0, @p1, @p2, @p3)", name, code, set, project);
        }

        private void SetPlayer(long? showId, long? channelId = null)
        {
            server.Sql("INSERT INTO player (player_name, current_theme, channelID) VALUES (@p0, @p1, @p2) ON DUPLICATE KEY UPDATE current_theme=@p1, channelID=@p2",
                ServerFixture.PlayerName, showId, channelId);
        }

        [Fact]
        public void PlayerPageGivesTitleAndPaths()
        {
            var page = server.Get("/");
            Assert.Contains("<title>Chameleon</title>", page);
            Assert.Contains($"var root = \"{server.BaseUrl}/\";", page);
            Assert.Contains("var resourceFolder = \"" + server.BaseUrl + "/project/\";", page);
        }

        [Fact]
        public void ShowsAreListedAndFoundByIdOrCode()
        {
            var id = Show("Morning", "MRN");
            var all = JArray.Parse(server.Get("/api/show"));
            Assert.Contains(all, s => (string)s["name"] == "Morning");

            var byId = JObject.Parse(server.Get("/api/show?id=" + id));
            Assert.Equal("Morning", (string)byId["name"]);
            Assert.Equal("Morning rundown", (string)byId["rundown"]["name"]);
            // The nested rundown carries an absolute link back to the rundown endpoint, built from
            // the server's base URL.
            Assert.Equal($"{server.BaseUrl}/api/rundown?id={byId["rundown"]["id"]}", (string)byId["rundown"]["href"]);

            var byCode = JObject.Parse(server.Get("/api/show?code=MRN"));
            Assert.Equal("MRN", (string)byCode["code"]);
            Assert.Equal("Morning project", (string)byCode["project"]["name"]);

            // An unknown id gets a plain text message, not JSON.
            Assert.Equal("No show found with ID: 99999.", server.Get("/api/show?id=99999"));
        }

        [Fact]
        public void DefaultShowComesFromThePlayerRowOrTheSchedule()
        {
            var assigned = Show("Assigned");
            var scheduled = Show("Scheduled");
            var repeated = Show("Repeated");
            // Puts channel 7 on the player row, and the schedule rows below use the same channel.
            // With the scheduler off, the default show comes from current_theme.
            SetPlayer(assigned, 7);
            Assert.Equal("Assigned", (string)JObject.Parse(server.Get("/api/default"))["name"]);

            var scheduler = server.Instance.Settings.SchedulerSettings;
            // This changes the settings object that the running Instance uses. The finally block
            // turns it off again so other tests still get the player row's show.
            scheduler.Enabled = true;
            try
            {
                server.Sql("DELETE FROM channel_schedule");
                // With the scheduler on and no schedule rows, the endpoint answers with the JSON
                // literal null, even though the player row names a show.
                Assert.Equal("null", server.Get("/api/default"));

                // A daily series that began a week ago and runs now.
                var start = DateTime.Now.Date.AddDays(-7).Add(DateTime.Now.TimeOfDay).AddMinutes(-30);
                // Example: at 14:00 the start is 13:30 seven days ago and the end is 14:30, so
                // today's occurrence of the daily rule runs from 13:30 to 14:30 and covers now.
                // DTSTART and DTEND repeat those times in iCalendar form.
                server.Sql("INSERT INTO channel_schedule (showID, channelID, scheduleStart, scheduleEnd, recurrenceRule) VALUES (@p0, 7, @p1, @p2, @p3)",
                    repeated, start, start.AddHours(1), $"DTSTART:{start:yyyyMMdd'T'HHmmss}\nDTEND:{start.AddHours(1):yyyyMMdd'T'HHmmss}\nRRULE:FREQ=DAILY;INTERVAL=1\n");
                Assert.Equal("Repeated", (string)JObject.Parse(server.Get("/api/default"))["name"]);

                // The running occurrence's day excluded: nothing runs.
                server.Sql("UPDATE channel_schedule SET recurrenceRule=CONCAT(recurrenceRule, @p0)", $"EXDATE:{start.AddDays(7).Date.AddHours(12):yyyyMMdd'T'HHmmss'Z'}");
                // start.AddDays(7) is today's occurrence, and the EXDATE names noon of that date.
                // No other row applies, so the result is null.
                Assert.Equal("null", server.Get("/api/default"));

                server.Sql("INSERT INTO channel_schedule (showID, channelID, scheduleStart, scheduleEnd) VALUES (@p0, 7, @p1, @p2)",
                    scheduled, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
                Assert.Equal("Scheduled", (string)JObject.Parse(server.Get("/api/default"))["name"]);
                Assert.Equal("Scheduled", server.Instance.CurrentShowName);
            }
            finally
            {
                scheduler.Enabled = false;
            }
        }

        [Fact]
        public void ShowChangeAnswersOnASignalOrAtTheTimeout()
        {
            SetPlayer(Show("Polled"));
            var watch = Stopwatch.StartNew();
            // The request runs on another task so this thread can send the signal while it waits;
            // the 300 ms delay gives the request time to reach the server first.
            var poll = Task.Run(() => server.Get("/api/showchange"));
            Task.Delay(300).Wait();
            server.Instance.SignalShowChange();
            Assert.Equal("Polled", (string)JObject.Parse(poll.Result)["name"]);
            // The lower bound holds because the signal is sent only after the delay; the upper
            // bound shows the answer came from the signal and not from a timeout.
            Assert.InRange(watch.ElapsedMilliseconds, 300, 4000);

            watch.Restart();
            Assert.Equal("Polled", (string)JObject.Parse(server.Get("/api/showchange"))["name"]);
            // With no signal, the call still returns the current show, but only after a wait
            // asserted to be between 4.5 and 9 seconds.
            Assert.InRange(watch.ElapsedMilliseconds, 4500, 9000);
        }

        [Fact]
        public void BlobsAreServedThroughTheCache()
        {
            var media = server.Sql("INSERT INTO media (name, ext, width, height, media) VALUES ('clip', 'png', 1, 1, @p0)", Encoding.ASCII.GetBytes("first"));
            var tomorrow = DateTime.Now.AddDays(1).ToString("s");
            var yesterday = DateTime.Now.AddDays(-1).ToString("s");
            // The asserted results fit a cache that reloads from the database when the timestamp
            // is later than its stored copy and otherwise serves that copy. The tomorrow timestamp
            // loads "first", the yesterday timestamp then hides the update, and a later tomorrow
            // request sees "second".
            Assert.Equal("first", server.Get($"/api/media?id={media}&timestamp={tomorrow}"));
            server.Sql("UPDATE media SET media=@p0 WHERE ID=@p1", Encoding.ASCII.GetBytes("second"), media);
            Assert.Equal("first", server.Get($"/api/media?id={media}&timestamp={yesterday}"));
            Assert.Equal("second", server.Get($"/api/media?id={media}&timestamp={tomorrow}"));
            Assert.Contains(JArray.Parse(server.Get("/api/media")), m => (long)m["ID"] == media && (string)m["name"] == "clip");
            // Uses Send here, not Get, to see the 404 status for an unknown id.
            Assert.Equal(404, ServerFixture.Send(server.BaseUrl + "/api/media?id=99999").Status);

            // Promo art, tweet avatars and user pictures are returned raw by their row id in the
            // same way.
            var art = server.Sql("INSERT INTO promo_art (fileName, width, height, art) VALUES ('art.png', 1, 1, @p0)", Encoding.ASCII.GetBytes("art"));
            Assert.Equal("art", server.Get("/api/promoart?id=" + art));
            var tweet = server.Sql("INSERT INTO tweet (tweet, avatar) VALUES ('t', @p0)", Encoding.ASCII.GetBytes("avatar"));
            Assert.Equal("avatar", server.Get("/api/avatar?id=" + tweet));
            var user = server.Sql("INSERT INTO fb_user (name, picture) VALUES ('u', @p0)", Encoding.ASCII.GetBytes("picture"));
            Assert.Equal("picture", server.Get("/api/fbuserimage?id=" + user));
        }

        [Fact]
        public void MediaIsFetchedFromUrlsAndStoredQueries()
        {
            var media = server.Sql("INSERT INTO media (name, width, height, media) VALUES ('feed', 1, 1, @p0)", Encoding.ASCII.GetBytes("camera"));
            var mediaUrl = $"{server.BaseUrl}/api/media?id={media}";
            // The traffic row's cameraFeedName holds a URL pointing back at this server's media
            // endpoint, so the camera feed request returns the media bytes.
            var traffic = server.Sql("INSERT INTO traffic (roadName, cameraFeedName) VALUES ('A1', @p0)", mediaUrl);
            Assert.Equal("camera", server.Get("/api/camerafeed?id=" + traffic));
            Assert.Equal("camera", server.Get("/api/urlmedia?url=" + Uri.EscapeDataString(mediaUrl)));
            // A file URI to the fixture's flow.txt gets 404 and not the file's contents.
            Assert.Equal(404, ServerFixture.Send(server.BaseUrl + "/api/urlmedia?url=" + Uri.EscapeDataString(new Uri(Path.Combine(server.ProjectFolder, "flow.txt")).AbsoluteUri)).Status);

            // The stored query selects the media blob under the column name picture, and varName
            // then names that column.
            var query = server.Sql("INSERT INTO `query` (name, `query`) VALUES ('q', @p0)", $"SELECT media AS picture FROM media WHERE ID={media}");
            Assert.Equal("camera", server.Get($"/api/querymedia?subtopicId={query}&id=1&varName=picture"));
            // The query returns one row: id=1 finds its picture and id=2 gets 404.
            Assert.Equal(404, ServerFixture.Send($"{server.BaseUrl}/api/querymedia?subtopicId={query}&id=2&varName=picture").Status);
            var text = server.Sql("INSERT INTO `query` (name, `query`) VALUES ('t', 'SELECT ''IMGA'' AS pic')");
            // Here the column holds text, not binary data, and the endpoint answers 500.
            Assert.Equal(500, ServerFixture.Send($"{server.BaseUrl}/api/querymedia?subtopicId={text}&id=1&varName=pic").Status);
        }

        [Fact]
        public void ProjectsTheirDataAndResourcesAreServed()
        {
            var show = Show("Projected", "PRJ");
            var project = (long)JObject.Parse(server.Get("/api/show?id=" + show))["project"]["id"];
            var zone = server.Sql("INSERT INTO zone (name, projectID) VALUES ('main', @p0)", project);
            var type = server.Sql("INSERT INTO scene_type (name, sceneClass) VALUES ('crawl', 'topic')");
            // Creates a zone and a scene type and ties a scene to them and the project, so the
            // project JSON lists the scene as a graphic with its zone name.
            server.Sql("INSERT INTO scene (name, projectID, sceneTypeID, zoneID) VALUES ('Crawl', @p0, @p1, @p2)", project, type, zone);

            var one = JObject.Parse(server.Get($"/api/project?id={project}&showId={show}"));
            Assert.Equal("Projected", (string)one["file"]);
            Assert.Equal("Crawl", (string)one["graphics"][0]["name"]);
            Assert.Equal("main", (string)one["graphics"][0]["zone"]);
            Assert.Contains(JArray.Parse(server.Get("/api/project")), p => (long)p["id"] == project);

            Directory.CreateDirectory(Path.Combine(server.ProjectFolder, "Projected"));
            File.WriteAllText(Path.Combine(server.ProjectFolder, "Projected", "Projected.json"), "{\"zones\":[\"main\"]}");
            // dataUrl is absolute, so cutting off the base URL gives the path for Get. The data
            // comes from Projected/Projected.json in the project folder, which was written just
            // above.
            Assert.Equal("main", (string)JObject.Parse(server.Get((string)one["dataUrl"].ToString().Substring(server.BaseUrl.Length)))["zones"][0]);
            Assert.Equal("{}", server.Get("/api/projectdata?id=99999"));

            File.WriteAllText(Path.Combine(server.ProjectFolder, "Projected", "logo.txt"), "logo");
            Assert.Equal("logo", server.Get("/api/resource?path=Projected/logo.txt"));
            Assert.Equal(204, ServerFixture.Send(server.BaseUrl + "/api/resource?path=Projected/none.txt").Status);
            // A file beside the project folder in the temp directory, named after the folder plus
            // .txt. Projected/../../ climbs from the project's subfolder up to that directory.
            var outside = Path.Combine(Path.GetDirectoryName(server.ProjectFolder), Path.GetFileName(server.ProjectFolder) + ".txt");
            File.WriteAllText(outside, "outside");
            try
            {
                // The file exists, but a path that leaves the project folder gets the same 204 as
                // a missing file.
                Assert.Equal(204, ServerFixture.Send(server.BaseUrl + "/api/resource?path=Projected/../../" + Path.GetFileName(outside)).Status);
            }
            finally
            {
                File.Delete(outside);
            }
        }

        [Fact]
        public void AsRunReportsAreStored()
        {
            // No show and channel 3: the stored reports below take their channel from this row.
            SetPlayer(null, 3);
            var sponsor = server.Sql("INSERT INTO sponsor (name, campaignId) VALUES ('s', 'CAMPAIGN')");
            // These two posts' statuses are not checked; the database rows are checked below
            // instead.
            ServerFixture.Send(server.BaseUrl + "/api/asrun", "POST", $"{{\"type\":\"sponsor\",\"id\":{sponsor},\"start\":\"2026-12-13T10:00:00\",\"end\":\"2026-12-13T10:00:10\"}}");
            ServerFixture.Send(server.BaseUrl + "/api/asrun", "POST", "{\"type\":\"promo\",\"id\":42,\"start\":\"2026-12-13T10:01:00\",\"end\":\"2026-12-13T10:01:10\"}");
            // A body cut off mid-object gets 500.
            Assert.Equal(500, ServerFixture.Send(server.BaseUrl + "/api/asrun", "POST", "{\"type\":\"sponsor\",\"id\":").Status);
            using (var db = server.Db())
            {
                // The sponsor report is found by the sponsor row's campaign id, although the post
                // sent only the sponsor's id.
                dynamic asrun = db.QuerySingle("SELECT campaignID, `start`, channelID FROM asrun WHERE campaignID=@c", "@c", "CAMPAIGN");
                Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 0), (DateTime)asrun.start);
                Assert.Equal(3, (int)asrun.channelID);
                dynamic promo = db.QuerySingle("SELECT channelID, endTime FROM promo_asrun WHERE promoID=42", null, null);
                Assert.Equal(3, (int)promo.channelID);
                Assert.Equal(new DateTime(2026, 12, 13, 10, 1, 10), (DateTime)promo.endTime);
            }
        }

        [Fact]
        public void StaticScriptAndProjectFilesAreServed()
        {
            // The scripts folder is beside the entry assembly, and the test file is deleted in
            // finally so it does not stay there.
            var scripts = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "webplayer-scripts");
            Directory.CreateDirectory(scripts);
            File.WriteAllText(Path.Combine(scripts, "st-test.js"), "var ok;");
            try
            {
                var script = ServerFixture.Send(server.BaseUrl + "/webplayer-scripts/st-test.js");
                Assert.Equal("var ok;", Encoding.UTF8.GetString(script.Body));
                Assert.Equal(404, ServerFixture.Send(server.BaseUrl + "/webplayer-scripts/none.js").Status);
            }
            finally
            {
                File.Delete(Path.Combine(scripts, "st-test.js"));
            }

            Directory.CreateDirectory(Path.Combine(server.ProjectFolder, "Static"));
            File.WriteAllText(Path.Combine(server.ProjectFolder, "Static", "clip.mp4"), "video");
            Assert.Equal("video", server.Get("/projects/Static/clip.mp4"));
            Assert.Equal("video", server.Get("/project/Static/clip.mp4"));
            // A path with .. after /projects/ gets 404.
            Assert.Equal(404, ServerFixture.Send(server.BaseUrl + "/projects/../flow.txt").Status);
        }

        [Fact]
        public void DataServerIsValidatedByItsVersion()
        {
            var settings = server.Instance.Settings;
            Assert.Equal(DataServerValidation.Valid, server.Instance.ValidateDataServer(settings));
            // The stored version is lowered to get UnsupportedVersion and set back in finally,
            // because later tests share the database.
            server.Sql("UPDATE smc_versions SET version='8.9.0.0'");
            try
            {
                Assert.Equal(DataServerValidation.UnsupportedVersion, server.Instance.ValidateDataServer(settings));
            }
            finally
            {
                server.Sql("UPDATE smc_versions SET version='8.10.5.3'");
            }
            // These settings are only validated and never started, so port 1 does not matter; only
            // the Flow URL does.
            var noFlow = server.NewSettings(1);
            noFlow.FlowSettings.FlowUrl = null;
            Assert.Equal(DataServerValidation.Unreachable, server.Instance.ValidateDataServer(noFlow));
            var deadFlow = server.NewSettings(1);
            // A port just freed by FreePort, where nothing listens, is also Unreachable.
            deadFlow.FlowSettings.FlowUrl = $"http://127.0.0.1:{ServerFixture.FreePort()}/";
            Assert.Equal(DataServerValidation.Unreachable, server.Instance.ValidateDataServer(deadFlow));
        }
    }
}
