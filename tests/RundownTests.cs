/*
 * Tests of the server's /api/rundown endpoint, which returns a rundown set's content for a zone in
 * batches with a locator for the next batch. Rundown seeds a set with one zone "main", one scene
 * and one rundown holding a subtopic per given topic, in the order given. Batch, Items, Ids and
 * Next fetch a batch, pull out its item data and ids, and follow its next link. The theory checks
 * one item from each content table, and the facts cover zone listing, looping, query limits,
 * shuffle, per-topic maximums and skipping topics with nothing to run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SuperTicker.Tests
{
    [Collection("Server")]
    public class RundownTests
    {
        private readonly ServerFixture server;

        public RundownTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>A show's rundown set with one zone "main" and one entry per topic (item table, subtopic id).</summary>
        private long Rundown(params (string table, long subtopic)[] topics) => Rundown(false, null, topics);

        /// <summary>
        /// shuffle and maxItems go on every subtopic of the set. Each call makes its own project,
        /// set and show, and returns the set id.
        /// </summary>
        private long Rundown(bool shuffle, int? maxItems, params (string table, long subtopic)[] topics)
        {
            var project = server.Sql("INSERT INTO project (name, path) VALUES ('rundown', 'rundown.xpf')");
            var set = server.Sql("INSERT INTO rundown_set (name, projectID) VALUES ('set', @p0)", project);
            server.Sql("INSERT INTO `show` (name, rundown_setID, projectID) VALUES ('Rundown show', @p0, @p1)", set, project);
            var zone = server.Sql("INSERT INTO zone (name, projectID) VALUES ('main', @p0)", project);
            var type = server.Sql("INSERT INTO scene_type (name, `table`) VALUES ('crawl', 'crawl')");
            var scene = server.Sql("INSERT INTO scene (name, projectID, sceneTypeID, zoneID) VALUES ('Crawl', @p0, @p1, @p2)", project, type, zone);
            var rundown = server.Sql("INSERT INTO rundown (setID, zoneID, sceneTypeID, sceneID) VALUES (@p0, @p1, @p2, @p3)", set, zone, type, scene);
            // Priorities count down from the number of topics, so with three topics they are 3, 2
            // and 1 and the first one given plays first.
            var priority = topics.Length;
            foreach (var (table, subtopic) in topics)
            {
                // Each topic gets a new rundown_topic row whose name and itemTable are both the
                // table name.
                var topic = server.Sql("INSERT INTO rundown_topic (name, itemTable) VALUES (@p0, @p0)", table);
                server.Sql("INSERT INTO rundown_subtopic (rundownID, topicID, subtopicID, shuffle, maxItems, priority) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                    rundown, topic, subtopic, shuffle, maxItems, priority--);
            }
            return set;
        }

        /// <summary>
        /// more is appended to the query string as it stands, so it must begin with '&amp;'.
        /// </summary>
        private JObject Batch(long set, int count, string more = "") => JObject.Parse(server.Get($"/api/rundown?set={set}&zone=main&count={count}{more}"));

        /// <summary>
        /// Each batch entry holds its item under data; only those data objects are returned.
        /// </summary>
        private static List<JToken> Items(JObject batch) => batch["Data"]["content"].Select(c => c["data"]).ToList();

        /// <summary>
        /// {0} is filled with one id used for every row. A string built from it ends without a ';',
        /// so extra statements are joined with a leading ';'.
        /// </summary>
        private const string Election = "INSERT INTO elc_type (ID, name) VALUES ({0}, 'General');"
            + "INSERT INTO elc_event (ID, name, typeID) VALUES ({0}, 'Election', {0});"
            + "INSERT INTO elc_office (ID, name) VALUES ({0}, 'Mayor');"
            + "INSERT INTO elc_candidate (ID, firstName, lastName) VALUES ({0}, 'Ada', 'Byron');"
            + "INSERT INTO elc_contest (ID, eventID, officeID, pollsTotal, pollsReported) VALUES ({0}, {0}, {0}, 10, 5);"
            + "INSERT INTO elc_choice (ID, contestID, candidateID, votes) VALUES ({0}, {0}, {0}, 42)";

        /// <summary>
        /// "{0} + 1" is left for SQL to add up, so the home team gets the next id after the
        /// visiting team.
        /// </summary>
        private const string Scores = "INSERT INTO league (ID, name, code) VALUES ({0}, 'League', 'LG');"
            + "INSERT INTO team (ID, name, code) VALUES ({0}, 'Visitors', 'VIS'), ({0} + 1, 'Home', 'HOM');"
            + "INSERT INTO score (ID, leagueID, vteamID, hteamID, vscore, hscore, gameState, status) VALUES ({0}, {0}, {0}, {0} + 1, 2, 3, 'Final', '5:32 / 2nd')";

        /// <summary>Item table, subtopic id, the rows it needs, and a value its item must carry (path in the item, value).</summary>
        public static IEnumerable<object[]> ContentTypes() => new[]
        {
            new object[] { "story_topic", 101, "INSERT INTO story_topic (ID, broadcastName) VALUES (101, 'News');"
                + "INSERT INTO story (ID, topicID, storyText, header) VALUES (101, 101, 'Rain &amp; wind', 'Weather')", "story.content", "Rain & wind" },
            new object[] { "story_playlist", 102, "INSERT INTO story_playlist (ID, name) VALUES (102, 'Top');"
                + "INSERT INTO story (ID, header) VALUES (102, 'Listed');INSERT INTO story_playlist_item (playlistID, storyID) VALUES (102, 102)", "story.header", "Listed" },
            new object[] { "alert_topic", 103, "INSERT INTO story_topic (ID, broadcastName, isAlert) VALUES (103, 'Alerts', 1);"
                + "INSERT INTO story_alert_type (ID, broadcastName, code) VALUES (103, 'Storm', 'RED');"
                + "INSERT INTO story (ID, topicID, alertID, storyText, header) VALUES (103, 103, 103, 'Take cover', 'Warning')", "alert.code", "RED" },
            new object[] { "stock_topic", 104, "INSERT INTO stock_topic (ID, market) VALUES (104, 'TSX');"
                + "INSERT INTO stock (ID, topicID, name, volume, symbol, priceChange, price) VALUES (104, 104, 'Acme', 100, 'ACM', 1.5, 10)", "financial.symbol", "ACM" },
            new object[] { "stock_playlist", 105, "INSERT INTO stock_playlist (ID, name) VALUES (105, 'Picks');"
                + "INSERT INTO stock (ID, name, symbol, priceChange, price) VALUES (105, 'Bolt', 'BLT', -1, 5);INSERT INTO stock_playlist_item (playlistID, stockID) VALUES (105, 105)", "financial.symbol", "BLT" },
            new object[] { "weather_city", 106, "INSERT INTO weather_city (ID, cityName) VALUES (106, 'Ottawa');INSERT IGNORE INTO weather_detail_type (detailType, shortName) VALUES ('current', 'Now');"
                + "INSERT INTO weather_city_details (cityID, detailType, temp, temp2, shortText) VALUES (106, 'current', 5, 3, 'Cloudy')", "weather.temp", "5" },
            new object[] { "weather_playlist", 107, "INSERT INTO weather_playlist (ID, name) VALUES (107, 'Cities');INSERT INTO weather_city (ID, cityName) VALUES (107, 'Toronto');"
                + "INSERT IGNORE INTO weather_detail_type (detailType, shortName) VALUES ('current', 'Now');"
                + "INSERT INTO weather_city_details (cityID, detailType, temp, temp2) VALUES (107, 'current', 7, -999);INSERT INTO weather_playlist_item (playlistID, cityId) VALUES (107, 107)", "weather.temp", "7" },
            new object[] { "traffic_report", 108, "INSERT INTO traffic_report (ID, broadcastName) VALUES (108, 'Roads');INSERT INTO traffic (ID, reportID, roadName) VALUES (108, 108, '401')", "traffic.road", "401" },
            new object[] { "traffic_playlist", 109, "INSERT INTO traffic_playlist (ID, name) VALUES (109, 'Commute');"
                + "INSERT INTO traffic (ID, roadName) VALUES (109, '417');INSERT INTO traffic_playlist_item (playlistID, trafficID) VALUES (109, 109)", "traffic.road", "417" },
            new object[] { "closing_institution", 110, "INSERT INTO closing_institution (ID, name) VALUES (110, 'School A')", "closing.name", "School A" },
            new object[] { "closing_group", 111, "INSERT INTO closing_group (ID, broadcastName) VALUES (111, 'Schools');INSERT INTO closing_institution (ID, name, groupID) VALUES (111, 'School B', 111)", "topic[0]", "Schools" },
            new object[] { "closing_playlist", 112, "INSERT INTO closing_playlist (ID, name) VALUES (112, 'Closings');"
                + "INSERT INTO closing_institution (ID, name) VALUES (112, 'School C');INSERT INTO closing_playlist_item (playlistID, institutionID) VALUES (112, 112)", "topic[0]", "Closings" },
            new object[] { "elc_contest", 113, string.Format(Election, 113), "choice.votes", "42" },
            new object[] { "elc_event", 114, string.Format(Election, 114), "choice.votes", "42" },
            new object[] { "elc_playlist", 115, string.Format(Election, 115) + ";INSERT INTO elc_playlist (ID, name) VALUES (115, 'Races');"
                + "INSERT INTO elc_playlist_item (playlistId, contestID) VALUES (115, 115)", "choice.votes", "42" },
            new object[] { "event_calendar", 116, "INSERT INTO event_calendar (ID, broadcastName) VALUES (116, 'Community');"
                + "INSERT INTO event (ID, calendarID, name, venue) VALUES (116, 116, 'Fair', 'Park')", "event.name", "Fair" },
            new object[] { "event_playlist", 117, "INSERT INTO event_playlist (ID, name) VALUES (117, 'Weekend');INSERT INTO event_calendar (ID, broadcastName) VALUES (117, 'Arts');"
                + "INSERT INTO event (ID, calendarID, name) VALUES (117, 117, 'Show');INSERT INTO event_playlist_item (playlistID, eventID) VALUES (117, 117)", "event.name", "Show" },
            new object[] { "league", 118, string.Format(Scores, 118), "score.period", "2nd" },
            new object[] { "score_playlist", 120, string.Format(Scores, 120) + ";INSERT INTO score_playlist (ID, name) VALUES (120, 'Finals');"
                + "INSERT INTO score_playlist_item (playlistId, scoreID) VALUES (120, 120)", "score.guest.score", "2" },
            new object[] { "twitter_topic", 122, "INSERT INTO twitter_topic (ID, topic, broadcastCount) VALUES (122, 'tv', 5);"
                + "INSERT INTO tweet (ID, topicID, tweet, fromAccount, approved, created) VALUES (122, 122, 'hello', '@tv', 1, NOW())", "twitter.tweet", "hello" },
            new object[] { "tweet_playlist", 123, "INSERT INTO saved_tweet (ID, tweet, fromAccount, created) VALUES (123, 'kept', '@tv', NOW());"
                + "INSERT INTO tweet_playlist_item (playlistID, savedTweetID) VALUES (123, 123)", "twitter.tweet", "kept" },
            new object[] { "fb_topic", 124, "INSERT INTO fb_topic (ID, topic, broadcastCount) VALUES (124, 'page', 5);INSERT INTO fb_search_group (ID, topicID) VALUES (124, 124);"
                + "INSERT INTO fb_user (ID, name) VALUES (124, 'Page');INSERT INTO fb_post (ID, searchGroupID, userID, message, time, approved) VALUES (124, 124, 124, 'posted', NOW(), 1)", "facebook.post.message", "posted" },
            new object[] { "fb_post_playlist", 125, "INSERT INTO fb_user (ID, name) VALUES (125, 'Saver');"
                + "INSERT INTO fb_post_saved (ID, userID, message, created) VALUES (125, 125, 'saved', '2026-12-13 10:00:00');INSERT INTO fb_post_playlist_item (playlistID, savedPostID) VALUES (125, 125)", "facebook.post.time", "12/13/2026 10:00:00" },
            new object[] { "promo_topic", 126, "INSERT INTO player (player_name, channelID) VALUES ('Test Player', 9) ON DUPLICATE KEY UPDATE channelID=9;"
                + "INSERT INTO promo_topic (ID, NickName, SpotID) VALUES (126, 'Promos', 126);INSERT INTO promo (ID, spotID, artID, descriptor) VALUES (126, 126, 5, 'Tonight');"
                + "INSERT INTO promo_channel (promoID, channelID) VALUES (126, 9);INSERT INTO promo_caption (promoID, captionNumber, captionContent) VALUES (126, 1, 'At nine')", "promo.captions[0]", "At nine" },
            new object[] { "sponsor", 127, "INSERT INTO sponsor (ID, name) VALUES (127, 'Acme');INSERT INTO sponsor_tag (sponsorID, `key`, value, type) VALUES (127, 'line', 'Buy now', 'text')", "sponsor.line", "Buy now" },
            new object[] { "custom_topic", 128, "INSERT INTO custom_topic (ID, broadcastName) VALUES (128, 'Custom');INSERT INTO custom (ID, topicID) VALUES (128, 128);"
                + "INSERT INTO custom_tag (customID, `key`, value, type) VALUES (128, 'title', 'Hello', 'text')", "custom.title", "Hello" },
            new object[] { "query", 129, "INSERT INTO `query` (ID, name, `query`) VALUES (129, 'Q', 'SELECT 1 AS one, ''x'' AS two')", "query.two", "x" },
        };

        [Theory]
        [MemberData(nameof(ContentTypes))]
        public void EveryContentTypeComesBackAsItems(string table, long subtopic, string rows, string path, string expected)
        {
            // Splits only at a ';' followed by INSERT, so the ';' in the value 'Rain &amp; wind'
            // stays inside its statement. That value must come back as "Rain & wind".
            foreach (var row in System.Text.RegularExpressions.Regex.Split(rows, ";(?=INSERT)"))
                server.Sql(row);
            // A rundown of the one topic, fetched one item at a time, must give exactly one item
            // carrying the expected value at the given path.
            var items = Items(Batch(Rundown((table, subtopic)), 1));
            Assert.Equal(expected, (string)Assert.Single(items).SelectToken(path));
        }
        /// <summary>
        /// A story topic with the given ids, their priorities counting down so the stories play in
        /// the order listed.
        /// </summary>
        private void Stories(long topic, params long[] ids)
        {
            server.Sql("INSERT INTO story_topic (ID, broadcastName) VALUES (@p0, 'Paged')", topic);
            var priority = ids.Length;
            foreach (var id in ids)
                server.Sql("INSERT INTO story (ID, topicID, header, priority) VALUES (@p0, @p1, 'h', @p2)", id, topic, priority--);
        }

        private static long[] Ids(JObject batch) => Items(batch).Select(i => (long)i["id"]).ToArray();

        /// <summary>
        /// The next link is a full URL; the base URL is cut off because server.Get takes a path.
        /// </summary>
        private JObject Next(JObject batch) => JObject.Parse(server.Get(((string)batch["Data"]["locator"]["next"]).Substring(server.BaseUrl.Length)));

        [Fact]
        public void WithoutASetTheCurrentShowsZonesAreListed()
        {
            server.Sql("INSERT INTO story_topic (ID, broadcastName) VALUES (201, 'Listed')");
            var set = Rundown(("story_topic", 201));
            long show;
            using (var db = server.Db())
                show = Convert.ToInt64(db.QueryValue("SELECT ID FROM `show` WHERE rundown_setID=@set", "@set", set));
            // Makes this set's show the player's current show, which a request without a set falls
            // back to.
            server.Sql("INSERT INTO player (player_name, current_theme) VALUES (@p0, @p1) ON DUPLICATE KEY UPDATE current_theme=@p1", ServerFixture.PlayerName, show);
            // A rundown of the zone with no topics adds nothing to its count.
            server.Sql("INSERT INTO rundown (setID, zoneID, sceneTypeID, sceneID) SELECT setID, zoneID, sceneTypeID, sceneID FROM rundown WHERE setID=@p0", set);

            var rundown = JObject.Parse(server.Get("/api/rundown"));
            Assert.Equal(set, (long)rundown["id"]);
            var zone = Assert.Single(rundown["zones"]);
            // The zone counts one topic entry even though two rundown rows exist for it.
            Assert.Equal(1, (int)zone["count"]);
            // The zone's link asks for batches of 10 by default.
            Assert.Equal($"{server.BaseUrl}/api/rundown?set={set}&zone=main&count=10", (string)zone["link"]);
            // Asking by id for the same set gives identical JSON.
            Assert.Equal(rundown.ToString(), JObject.Parse(server.Get("/api/rundown?id=" + set)).ToString());
        }

        [Fact]
        public void NextLinksPageThroughTheRundownAndLoopRoundIt()
        {
            Stories(202, 2021, 2022, 2023);
            Stories(203, 2031);
            var set = Rundown(("story_topic", 202), ("story_topic", 203));
            // Four stories in batches of two: 2021 and 2022, then 2023 and 2031, and the third
            // batch loops back to the top.
            var batch = Batch(set, 2);
            Assert.Equal(new long[] { 2021, 2022 }, Ids(batch));
            batch = Next(batch);
            Assert.Equal(new long[] { 2023, 2031 }, Ids(batch));
            batch = Next(batch);
            Assert.Equal(new long[] { 2021, 2022 }, Ids(batch));
            // A position no longer in the rundown starts again from its top.
            Assert.Equal(new long[] { 2021, 2022 }, Ids(Batch(set, 2, "&topicId=99999&topicIndex=50")));
        }

        [Fact]
        public void PagingPastAQuerysOwnLimitStartsItAgainAndAFailingQueryIsReported()
        {
            // One query limits with a row count and the other with an offset and count; both
            // return at most two rows.
            server.Sql("INSERT INTO `query` (ID, name, `query`) VALUES (208, 'Count', 'SELECT 1 AS n UNION SELECT 2 LIMIT 2'), (209, 'Window', 'SELECT 1 AS n UNION SELECT 2 LIMIT 0, 2')");
            foreach (var query in new[] { 208, 209 })
            {
                var set = Rundown(("query", query));
                long topic;
                using (var db = server.Db())
                    topic = Convert.ToInt64(db.QueryValue("SELECT MAX(ID) FROM rundown_subtopic"));
                // A start index of 5 lies past the query's two rows, so paging starts again at the
                // first row, where n is 1.
                Assert.Equal(1, (int)Assert.Single(Items(Batch(set, 1, $"&topicStartIndex{topic}=5"))).SelectToken("query.n"));
            }

            server.Sql("INSERT INTO `query` (ID, name, `query`) VALUES (210, 'Broken', 'SELECT n FROM no_such_table')");
            // A query that fails comes back with an error in the batch data instead of failing the
            // request.
            Assert.NotNull(Batch(Rundown(("query", 210)), 1)["Data"]["error"]);
        }

        [Fact]
        public void ShuffledTopicsLeaveOutWhatWasShown()
        {
            Stories(204, 2041, 2042, 2043);
            // A shuffled topic of three stories, read one item at a time.
            var batch = Batch(Rundown(true, null, ("story_topic", 204)), 1);
            var seen = Ids(batch).ToList();
            for (int i = 0; i < 2; i++)
            {
                batch = Next(batch);
                seen.AddRange(Ids(batch));
            }
            // Three batches give each story exactly once, because items already shown are left out
            // until all have run.
            Assert.Equal(new long[] { 2041, 2042, 2043 }, seen.OrderBy(x => x));
        }

        [Fact]
        public void MaximumsCapEachTopicsItems()
        {
            Stories(205, 2051, 2052, 2053);
            Stories(206, 2061, 2062);
            var set = Rundown(("story_topic", 205), ("story_topic", 206));
            // maxstory=1 allows one story per topic, so the three items are 2051, 2061 and 2051
            // again after the loop.
            Assert.Equal(new long[] { 2051, 2061, 2051 }, Ids(Batch(set, 3, "&maxstory=1")));

            // maxItems of 2 on each subtopic gives two stories from the first topic and then the
            // second topic's first.
            var capped = Batch(Rundown(false, 2, ("story_topic", 205), ("story_topic", 206)), 3);
            Assert.Equal(new long[] { 2051, 2052, 2061 }, Ids(capped));
        }

        [Fact]
        public void TopicsWithNothingToRunAreSkipped()
        {
            Stories(207, 2071);
            server.Sql("INSERT INTO elc_playlist (ID, name) VALUES (207, 'Empty')");
            server.Sql("INSERT INTO `query` (ID, name) VALUES (207, 'No SQL')");
            // An empty playlist, a query with no SQL and a table with no matching rows all sit
            // around the one story topic.
            var set = Rundown(("elc_playlist", 207), ("query", 207), ("story_topic", 207), ("league_playlist", 207));
            // Only the story is returned, twice over the loop, showing the other three topics are
            // skipped.
            Assert.Equal(new long[] { 2071, 2071 }, Ids(Batch(set, 2)));
        }
    }
}
