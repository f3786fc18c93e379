/*
 * Tests of the player client's GraphicEngine against the fixture server, and shared helpers that
 * the other test classes also use. LogMark, Log and WaitForLog read the shared error log from a
 * byte offset and poll it for renderer lines. PlayedShow seeds the database rows and project file
 * for a show and makes it the player's current show. Settings, Client and Stop build, start and
 * shut down a client. Further tests cover promo and sponsor as-run rows, project file lookup and
 * how the data provider pages through content.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BLSoft;
using SuperTicker.ClientAPI;
using SuperTicker.PlayerClient;
using Xunit;

namespace SuperTicker.Tests
{
    [Collection("Server")]
    public class ClientTests
    {
        private readonly ServerFixture server;

        public ClientTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>The renderer stand-in's log lines written since the mark.</summary>
        internal static string WaitForLog(long mark, string text, int seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                // Renderer lines carry the "XPression: " prefix. The newest match is returned, so
                // when the same event repeats, the latest one is checked.
                var lines = Log(mark).Where(l => l.Contains("XPression: " + text)).ToList();
                if (lines.Any())
                    return lines.Last();
                // Fails after the timeout, and the message lists every renderer line since the
                // mark to help find the cause.
                Assert.True(watch.Elapsed.TotalSeconds < seconds, $"no log line 'XPression: {text}' in: {string.Join("\n", Log(mark).Where(l => l.Contains("XPression")))}");
                Thread.Sleep(100);
            }
        }

        internal static IEnumerable<string> Log(long mark)
        {
            var file = Path.Combine(ErrorLog.LogFolder, ErrorLog.CurrentLogFileName);
            // ReadWrite sharing lets the file be opened while the logger still has it open for
            // writing.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // If the file is shorter than the mark, reading starts at its end, which gives a
                // single empty line.
                stream.Position = Math.Min(mark, stream.Length);
                return new StreamReader(stream).ReadToEnd().Split('\n');
            }
        }

        internal static long LogMark()
        {
            ErrorLog.Log(ErrorLogType.Info, "mark");
            // The mark is the file length after the "mark" line, so reads from it begin with the
            // lines logged afterwards.
            return new FileInfo(Path.Combine(ErrorLog.LogFolder, ErrorLog.CurrentLogFileName)).Length;
        }

        /// <summary>
        /// A show whose project has the scene "Crawl" in zone "main" (a project file for the
        /// renderer stand-in in the project folder), with stories and a promo in its rundown; made
        /// the test player's current show.
        /// </summary>
        internal static long PlayedShow(ServerFixture server, string name, params string[] headers)
        {
            // INSERT IGNORE keeps the fixed topic row 900 to one copy however many shows are
            // seeded.
            server.Sql("INSERT IGNORE INTO rundown_topic (ID, name, itemTable) VALUES (900, 'stories', 'story_topic')");
            var project = server.Sql("INSERT INTO project (name, path) VALUES (@p0, @p1)", name, $"D:\\Projects\\{name}.xpf");
            // The project file uses the _st3 name form and declares scene Crawl with the two
            // objects the tests read; ProjectFilesArePreferred... shows that this form is chosen
            // over the plain name.
            File.WriteAllText(Path.Combine(server.ProjectFolder, name + "_st3.xpf"), "scene Crawl\n  object ^story.header\n  object ^promo.caption\n");
            var set = server.Sql("INSERT INTO rundown_set (name, projectID) VALUES (@p0, @p1)", name, project);
            var show = server.Sql("INSERT INTO `show` (name, rundown_setID, projectID) VALUES (@p0, @p1, @p2)", name, set, project);
            var zone = server.Sql("INSERT INTO zone (name, projectID) VALUES ('main', @p0)", project);
            var type = server.Sql("INSERT INTO scene_type (name, sceneClass, `table`) VALUES ('crawl', 'topic', 'crawl')");
            var scene = server.Sql("INSERT INTO scene (name, projectID, sceneTypeID, zoneID) VALUES ('Crawl', @p0, @p1, @p2)", project, type, zone);
            var rundown = server.Sql("INSERT INTO rundown (setID, zoneID, sceneTypeID, sceneID) VALUES (@p0, @p1, @p2, @p3)", set, zone, type, scene);
            var topic = server.Sql("INSERT INTO story_topic (broadcastName) VALUES (@p0)", name);
            // Priorities count down, so the first header ranks highest; for two headers they are 2
            // and 1.
            var priority = headers.Length;
            foreach (var header in headers)
                server.Sql("INSERT INTO story (topicID, header, priority) VALUES (@p0, @p1, @p2)", topic, header, priority--);
            // Links the show's rundown through topic 900 to the story topic holding the headers.
            server.Sql("INSERT INTO rundown_subtopic (rundownID, topicID, subtopicID, priority) VALUES (@p0, 900, @p1, 1)", rundown, topic);
            // Adds or updates the fixture player so the new show is its current show on channel 4.
            server.Sql("INSERT INTO player (player_name, current_theme, channelID) VALUES (@p0, @p1, 4) ON DUPLICATE KEY UPDATE current_theme=@p1, channelID=4", ServerFixture.PlayerName, show);
            return show;
        }

        /// <summary>The player client's settings for the fixture's server.</summary>
        internal static GraphicSettings Settings(ServerFixture server, bool alwaysOnline) => new GraphicSettings
        {
            CustomDataHost = "localhost",
            CustomDataPort = server.Instance.Settings.ServerSettings.Port,
            CustomDataEndpoint = "Ticker",
            DefaultProjectFolder = server.ProjectFolder,
            AlwaysOnline = alwaysOnline,
        };

        internal static GraphicEngine Client(ServerFixture server, bool alwaysOnline)
        {
            var settings = Settings(server, alwaysOnline);
            // The settings are built once and the same object is returned on every call of the
            // lambda.
            var client = new GraphicEngine(() => settings, 1);
            client.Start();
            return client;
        }

        internal static void Stop(ServerFixture server, GraphicEngine client)
        {
            server.Instance.SignalShowChange();
            client.Dispose();
        }

        [Fact]
        public void TheCurrentShowIsLoadedAndPlayed()
        {
            PlayedShow(server, "Played", "First story", "Second story");
            // Overwrites the seeded project file with a different scene line.
            File.WriteAllText(Path.Combine(server.ProjectFolder, "Played_st3.xpf"), "scene Crawl 1\n  object ^story.header\n");
            var mark = LogMark();
            var client = Client(server, true);
            try
            {
                // The first story is played first and the second follows, matching the priorities
                // PlayedShow gave them.
                Assert.Contains("Crawl: ^story.header=First story", WaitForLog(mark, "online on 0/0"));
                Assert.Contains(Log(mark), l => l.Contains("XPression: loaded project " + Path.Combine(server.ProjectFolder, "Played_st3.xpf")));
                WaitForLog(mark, "online on 0/0 Crawl: ^story.header=Second story");
            }
            finally
            {
                Stop(server, client);
            }
        }

        /// <summary>
        /// A group plays a race's results page by page in one run; the next race starts it again.
        /// </summary>
        [Fact]
        public void ScrollGroupsPlayTheirContentPageByPage()
        {
            // Seeded with no stories, because its single subtopic is repointed to a race event
            // below.
            var show = PlayedShow(server, "Scrolled");
            server.Sql("INSERT IGNORE INTO rundown_topic (ID, name, itemTable) VALUES (903, 'races', 'elc_event');"
                + "INSERT INTO elc_type (ID, name) VALUES (140, 'General');INSERT INTO elc_event (ID, name, typeID) VALUES (140, 'Vote', 140);"
                + "INSERT INTO elc_office (ID, name) VALUES (140, 'Mayor'), (141, 'Reeve');INSERT INTO elc_candidate (ID, lastName) VALUES (140, 'A'), (141, 'B'), (142, 'C');"
                + "INSERT INTO elc_contest (ID, eventID, officeID) VALUES (140, 140, 140), (141, 140, 141);"
                + "INSERT INTO elc_choice (contestID, candidateID, votes) VALUES (140, 140, 42), (140, 141, 7), (141, 142, 5)");
            // Repoints the show's subtopic to the races topic 903 and event 140, so the crawl
            // plays the event's two contests.
            server.Sql("UPDATE rundown_subtopic S, rundown R, `show` W SET S.topicID=903, S.subtopicID=140 WHERE W.ID=@p0 AND R.setID=W.rundown_setID AND S.rundownID=R.ID", show);
            // A group Crawl holding scene Item; each page of a contest's choices plays as one Item
            // inside one run of the group.
            File.WriteAllText(Path.Combine(server.ProjectFolder, "Scrolled_st3.xpf"), "group Crawl\n  scene Item 1\n    object ^choice.votes\n");
            var mark = LogMark();
            var client = Client(server, true);
            try
            {
                // Waits for the second contest's run, then, from a fresh mark, for the first
                // contest's run again, so the log holds a full cycle through both races.
                WaitForLog(mark, "started Crawl [Item: ^choice.votes=5]");
                WaitForLog(LogMark(), "started Crawl [Item: ^choice.votes=42]");
                var played = Log(mark).Where(l => l.Contains("XPression: started") || l.Contains("XPression: playing") || l.Contains("XPression: ended"))
                    .Select(l => l.Substring(l.IndexOf("XPression: ") + 11).TrimEnd()).Take(7);
                // The first contest plays 42 then 7 before its run ends, and the second contest
                // then starts its own run with 5.
                Assert.Equal(new[] { "started Crawl [Item: ^choice.votes=42]", "playing Crawl Item: ^choice.votes=42", "playing Crawl Item: ^choice.votes=7", "ended Crawl",
                    "started Crawl [Item: ^choice.votes=5]", "playing Crawl Item: ^choice.votes=5", "ended Crawl" }, played);
            }
            finally
            {
                Stop(server, client);
            }
        }

        [Fact]
        public void OnlineOfflineClearAndResetReachTheRenderer()
        {
            PlayedShow(server, "Driven", "Story one", "Story two");
            var mark = LogMark();
            // Not always online, so each change below happens only when the test calls it.
            var client = Client(server, false);
            try
            {
                WaitForLog(mark, "loaded project");
                Thread.Sleep(500);
                client.SetOnline(false);
                Assert.Contains("^story.header=Story one", WaitForLog(mark, "online on 0/0"));
                client.SetOffline(false);
                WaitForLog(mark, "offline Crawl");

                mark = LogMark();
                client.SetOnline(false);
                WaitForLog(mark, "online on 0/0");
                client.Clear(false);
                WaitForLog(mark, "cleared frame buffer 0 layer 0");

                // Reset starts the zone's content from the top of the rundown again (once the
                // content read ahead in the background has come in).
                Thread.Sleep(1000);
                mark = LogMark();
                client.ResetRundown();
                // Checked right after the call with no wait, so the content request must already
                // be in the log when ResetRundown returns.
                Assert.Contains(Log(mark), l => l.EndsWith("zone=main&count=2"));
            }
            finally
            {
                Stop(server, client);
            }
        }

        [Fact]
        public void PromoAndSponsorAsRunReachTheDatabase()
        {
            // Adds the promo and sponsor topic rows once, whichever test runs first.
            server.Sql("INSERT IGNORE INTO rundown_topic (ID, name, itemTable) VALUES (901, 'promos', 'promo_topic'), (902, 'sponsors', 'sponsor')");
            var show = PlayedShow(server, "AsRun");
            var spot = server.Sql("INSERT INTO promo_topic (NickName, SpotID) VALUES ('Spots', 77)");
            var promo = server.Sql("INSERT INTO promo (spotID, artID, descriptor) VALUES (77, 1, 'Spot')");
            server.Sql("INSERT INTO promo_channel (promoID, channelID) VALUES (@p0, 4)", promo);
            var sponsor = server.Sql("INSERT INTO sponsor (name, campaignId) VALUES ('Backer', 'BACK-1')");
            // Points the show's subtopic at the promo topic, whose spot id 77 matches the promo;
            // the promo runs on channel 4, the player's channel.
            server.Sql("UPDATE rundown_subtopic S, rundown R, `show` W SET S.topicID=901, S.subtopicID=@p1 WHERE W.ID=@p0 AND R.setID=W.rundown_setID AND S.rundownID=R.ID", show, spot);

            var mark = LogMark();
            var client = Client(server, false);
            try
            {
                WaitForLog(mark, "loaded project");
                AirUntil(client, $"SELECT COUNT(*) FROM promo_asrun WHERE promoID={promo} AND channelID=4");
                // Switches the same subtopic to the sponsor, whose as-run rows carry its campaign
                // id.
                server.Sql("UPDATE rundown_subtopic S, rundown R, `show` W SET S.topicID=902, S.subtopicID=@p1 WHERE W.ID=@p0 AND R.setID=W.rundown_setID AND S.rundownID=R.ID", show, sponsor);
                AirUntil(client, "SELECT COUNT(*) FROM asrun WHERE campaignID='BACK-1' AND channelID=4");
            }
            finally
            {
                Stop(server, client);
            }
        }

        /// <summary>Puts the show on air and takes it off until the query counts a row.</summary>
        private void AirUntil(GraphicEngine client, string count)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                client.SetOnline(false);
                Thread.Sleep(100);
                client.SetOffline(false);
                Thread.Sleep(200);
                using (var db = server.Db())
                    if (Convert.ToInt64(db.QueryValue(count)) > 0)
                        return;
                Assert.True(watch.Elapsed.TotalSeconds < 20, "no row for " + count);
            }
        }

        /// <summary>
        /// Data access built on fresh settings that are not always online.
        /// </summary>
        private DataAccess Access() => new DataAccess(() => Settings(server, false));

        [Fact]
        public void ProjectFilesArePreferredInTheirPlayerFormAndFoundBelowTheFolder()
        {
            var engine = new SuperTicker.RossClient.Engine();
            var access = Access();
            // The engine must be initialized with the data access before projects can be looked up
            // through it.
            Assert.True(engine.Initialize(access));
            var folder = Directory.CreateDirectory(Path.Combine(server.ProjectFolder, "lookup", "deep")).FullName;
            File.WriteAllText(Path.Combine(folder, "Found.xpf"), "scene Crawl\n");
            File.WriteAllText(Path.Combine(folder, "Both.xpf"), "scene Crawl\n");
            File.WriteAllText(Path.Combine(folder, "Both_st3.xpf"), "scene Crawl\n");
            // Only the project row for "Found" is added; the other lookups rely on the files
            // alone.
            var id = server.Sql("INSERT INTO project (name, path) VALUES ('Found', 'Found.xpf')");

            // Project data as the client receives it: a stored path and an href holding the
            // project id.
            dynamic Data(string path)
            {
                dynamic data = new System.Dynamic.ExpandoObject();
                data.path = path;
                data.href = "api/project?id=" + id;
                return data;
            }

            var projects = new List<Project>();
            // The stored absolute path lies outside the project folder, so the file is found by
            // its name somewhere below the folder.
            var found = Project.FindOrCreateProject(engine, access, projects, Data(@"C:\Shows\Found.xpf"), server.ProjectFolder);
            Assert.Equal(Path.Combine(folder, "Found.xpf"), found.ProjectPath);
            // When both Both.xpf and Both_st3.xpf exist, the _st3 form is returned.
            Assert.Equal(Path.Combine(folder, "Both_st3.xpf"), Project.FindOrCreateProject(engine, access, projects, Data("Both.xpf"), server.ProjectFolder).ProjectPath);
            // A second lookup of the same file returns the instance already in the projects list.
            Assert.Same(found, Project.FindOrCreateProject(engine, access, projects, Data("Found.xpf"), server.ProjectFolder));
            // A file that exists nowhere below the folder gives null.
            Assert.Null(Project.FindOrCreateProject(engine, access, projects, Data("Missing.xpf"), server.ProjectFolder));
        }

        [Fact]
        public void TheDataProviderPagesThroughTheZonesContent()
        {
            var show = PlayedShow(server, "Paged", "One", "Two", "Three", "Four", "Five");
            long set;
            using (var db = server.Db())
                set = Convert.ToInt64(db.QueryValue("SELECT rundown_setID FROM `show` WHERE ID=@s", "@s", show));
            var provider = new DataProvider("main", Access());
            // Loads the set's rundown for zone main; the second argument is null here.
            provider.SetRundown(set, null);
            var headers = new List<string>();
            // Each round refreshes, reads the first content item and pops it. Six rounds over five
            // stories show the provider wrapping back to the first story.
            for (int i = 0; i < 6; i++)
            {
                provider.Refresh(false);
                headers.Add((string)provider.Content[0].data.story.header);
                provider.Pop();
            }
            Assert.Equal(new[] { "One", "Two", "Three", "Four", "Five", "One" }, headers);
        }
    }
}
