/*
 * Keeps a short in-memory queue of commands that players fetch by long polling, holds SQL
 * templates that list the topics of a rundown set for one zone, and starts and stops the Nancy
 * self-host and the separate API service. AddCommand appends under a write lock and raises the
 * "manual" event, and GetCommands reads under a read lock, waiting on that event when nothing
 * newer than the caller's since value is queued. The SQL text is built from static format strings
 * filled with rows from two lookup tables, one for single topics and one for playlists. Start and
 * Stop share serverLock, and Start always calls Stop first so an earlier host and API service are
 * released before new ones are made.
 */
using System;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using BLSoft;
using Nancy;
using Nancy.Hosting.Self;
using Newtonsoft.Json.Linq;
using NormeVex;

namespace SuperTicker.PlayerServer.Core
{
    public partial class Instance : IDisposable
    {
        public static Version RequiredDataVersion = new Version(8, 10, 5, 3);

        /// <summary>
        /// Each entry gets the next commandId, so ids in the queue rise in the order commands were
        /// added, and a reader only has to remember the highest id it has seen.
        /// </summary>
        public void AddCommand(string type, dynamic context = null)
        {
            try
            {
                queueLock.EnterWriteLock();
                CommandQueue.Add(new { commandId = commandId++, command = type, commandTime = DateTime.Now, context = context });
                // The queue is trimmed in bulk rather than one entry at a time: when the 21st
                // entry arrives, RemoveRange(0, 11) drops the oldest eleven and leaves the ten
                // newest, so the list grows back to 20 before the next trim.
                if (CommandQueue.Count > 20)
                {
                    CommandQueue.RemoveRange(0, CommandQueue.Count - 10);
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and swallowed, so the caller never sees it and the "manual"
                // signal below is still raised.
                ErrorLog.Log("Instance.AddCommand", ex);
            }
            finally
            {
                queueLock.ExitWriteLock();
            }
            // The signal is raised only after the write lock is released, so a poller it wakes can
            // take the read lock at once and already finds the new entry.
            EventManager.SignalEvent("manual");
        }

        /// <summary>
        /// Returns every queued command with an id greater than since, in queue order; a since at
        /// or above the newest id gives an empty array.
        /// </summary>
        private dynamic[] ReadCommands(long since)
        {
            try
            {
                queueLock.EnterReadLock();
                // ToArray runs inside the try, so the filter is evaluated while the read lock is
                // held; returning the lazy query would enumerate the list after the lock is gone,
                // while AddCommand may be changing it.
                return CommandQueue
                    .Where(x => x.commandId > since)
                    .ToArray();
            }
            finally
            {
                queueLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Runs the blocking long poll on a thread-pool thread and passes its result to
        /// ReturnObjectAsJson to build the response.
        /// </summary>
        public async Task<Response> GetCommandsAsync(Request request, long since, int timeout)
        {
            return await Task.Run(() => ReturnObjectAsJson(GetCommands(request, since, timeout)));
        }

        /// <summary>
        /// Answers at once when commands newer than since are queued, otherwise waits up to timeout
        /// milliseconds for the "manual" signal and reads again. The caller sends the returned
        /// since on its next request; for example, with since 5 and queued ids 3 to 12 the reply
        /// holds ids 6 to 12 and since 12.
        /// </summary>
        public dynamic GetCommands(Request request, long since, int timeout)
        {
            try
            {
                dynamic returnMessage = new CustomDynamic();

                // The newest id is taken before each read, so a command added after the read has a
                // higher id and is not skipped by the since returned below.
                long newest = Interlocked.Read(ref commandId) - 1;
                dynamic[] commands = ReadCommands(since);

                if (commands.Length > 0)
                {
                    returnMessage.commands = commands.ToArray();
                    // Max of the returned ids is the next starting point, so none of these
                    // commands is returned again to a caller that passes it back.
                    returnMessage.since = commands.Max(x => x.commandId);
                    return returnMessage;
                }

                // The finally below unregisters the event before the using block disposes it, so
                // no signal can reach a disposed handle through EventManager.
                using (AutoResetEvent resetEvent = new AutoResetEvent(false))
                {
                    // The event is registered only after the first read. A command added between
                    // that read and this registration raises no signal for this wait, so it is
                    // picked up on the next poll once the wait times out.
                    EventManager.RegisterEvent("manual", resetEvent);
                    try
                    {
                        // WaitOne returns true as soon as any AddCommand signals "manual" and
                        // false once timeout milliseconds pass with no signal.
                        if (resetEvent.WaitOne(timeout))
                        {
                            // get commands
                            newest = Interlocked.Read(ref commandId) - 1;
                            commands = ReadCommands(since);
                            // If the signal arrived but nothing newer is queued, since jumps to
                            // the newest id issued before the read so the player does not ask
                            // again from the same point.
                            returnMessage.since = commands.Length > 0 ? commands.Max(x => x.commandId) : newest;
                            returnMessage.commands = commands.ToArray();
                        }
                        else
                        {   // return empty collection
                            returnMessage.commands = new dynamic[0];
                            // On timeout, since is also moved to the newest id issued before the
                            // first read. Commands that were trimmed from the queue before this
                            // player saw them are skipped from then on.
                            returnMessage.since = newest;
                        }
                    }
                    finally
                    {
                        EventManager.UnregisterEvent("manual", resetEvent);
                    }
                }

                return returnMessage;
            }
            catch (Exception)
            {
                // Any exception ends the poll with an empty object that has neither commands nor
                // since, so the caller keeps its old since value.
                return new { };
            }
        }

        /// <summary>
        /// The Validate strings are SQL fragments placed into the format strings below. The JOIN
        /// fragments keep a topic only when it has at least one matching data row that passes their
        /// output, approval or on-air checks, and that decides the row count the query reports.
        /// </summary>
        public static string ValidateFacebook = "INNER JOIN fb_search_group dataTable ON RST.subtopicID = dataTable.topicID JOIN fb_post p ON dataTable.`ID` = p.searchGroupID AND p.approved=1";
        public static string ValidateLeague = "INNER JOIN `score` dataTable ON RST.subtopicID=dataTable.leagueID AND dataTable.`output`=1 AND (dataTable.`onairstart` IS NULL OR dataTable.`onairstart` <= NOW()) AND (dataTable.`expires` > NOW() OR dataTable.`expires` IS NULL)";
        public static string ValidateClosing = "INNER JOIN `closing_institution` dataTable on RST.subtopicID=dataTable.groupID AND dataTable.output=1";
        /// <summary>
        /// Unlike the JOIN fragments, this is a complete SELECT that yields stCount, name and
        /// bCount columns.
        /// </summary>
        public static string ValidateClosingGroup = "SELECT COUNT(cg.ID) AS stCount, cg.`name`, NULL AS bCount  FROM `closing_group` cg JOIN `closing_institution` ci ON cg.`ID` = ci.groupID AND ci.`output` = 1";

        /// <summary>
        /// Also a complete SELECT; the LEFT OUTER JOIN keeps cities without detail rows, so bCount
        /// can be zero while stCount still counts such a city.
        /// </summary>
        public static string ValidateWeather = "SELECT COUNT(distinct wc.ID) AS stCount, wc.`cityName` AS `name`, COUNT(wd.`ID`) AS bCount FROM `weather_city` wc LEFT OUTER JOIN `weather_city_details` wd ON wc.`ID` = wd.`cityId`";
        public static string ValidateStock = "INNER JOIN `stock` dataTable ON RST.subtopicID=dataTable.topicID AND dataTable.`output`=1";
        public static string ValidateTraffic = "INNER JOIN `traffic` dataTable ON RST.subtopicID = dataTable.reportID AND dataTable.`output`=1";
        public static string ValidatePromo = "INNER JOIN `promo` dataTable ON RST.subtopicID=dataTable.spotTopicID AND dataTable.`output`=1 AND dataTable.`deleted`=0 AND (dataTable.`startDate` IS NULL OR dataTable.`startDate` <= CURDATE()) AND (dataTable.`endDate` IS NULL OR dataTable.`endDate` >= CURDATE()) AND (dataTable.`startTime` IS NULL OR dataTable.`startTime` <= CURTIME()) AND (dataTable.`endTime` IS NULL OR dataTable.`endTime` >= CURTIME()) JOIN promo_channel pc ON pc.channelID=@channelId AND pc.promoID=dataTable.ID";
        /// <summary>
        /// Refers to topicTable and to the aliases elc_event and ea, which the elc_contest row's
        /// name expression in SingleHeaderLookupTable reads.
        /// </summary>
        public static string ValidateElection = "INNER JOIN `elc_event` ON `elc_event`.ID=topicTable.eventID INNER JOIN `elc_choice` ch ON RST.subtopicID = ch.`contestID` LEFT OUTER JOIN elc_area ea ON topicTable.`areaID` = ea.`ID` LEFT OUTER JOIN elc_office eo ON topicTable.`officeID` = eo.`ID`";
        public static string ValidateEventCalendar = "INNER JOIN `event` dataTable ON RST.subtopicID = dataTable.calendarID AND dataTable.`output` = 1 AND (dataTable.`onairstart` IS NULL OR dataTable.`onAirStart` <= NOW()) AND (dataTable.`expires` > NOW() OR dataTable.`expires` IS NULL)";
        public static string ValidateStory = "INNER JOIN story dataTable ON RST.subtopicID = dataTable.topicID AND dataTable.`output`=1 AND (dataTable.`onairstart` IS NULL OR dataTable.`onairstart` <= NOW()) AND (dataTable.`expires` > NOW() OR dataTable.`expires` IS NULL)";
        public static string ValidateTwitter = "INNER JOIN `tweet` dataTable ON RST.subtopicID = dataTable.topicID AND approved=1";
        /// <summary>
        /// The playlist fragments begin with AND because PlaylistFormat puts them at the end of the
        /// topicTable join's ON condition instead of adding a separate join.
        /// </summary>
        public static string ValidateStoryPlaylist = "AND topicTable.`output`=1 AND (topicTable.`onairstart` IS NULL OR topicTable.`onairstart` <= NOW()) AND (topicTable.`expires` > NOW() OR topicTable.`expires` IS NULL)";
        public static string ValidateClosingPlaylist = "AND topicTable.output=1";

        /// <summary>
        /// One row per single-topic kind. The first value is compared with rundown_topic.itemTable
        /// and the second is the table joined as topicTable, so alert_topic rows are read from
        /// story_topic. Null arguments fall back to the defaults in SingleParameters, and
        /// weather_city has no validation join, so each city counts as one row.
        /// </summary>
        static readonly SingleParameters[] SingleHeaderLookupTable = new SingleParameters[]
        {
            new SingleParameters("alert_topic",           "story_topic",         null, null, ValidateStory          , null),
            new SingleParameters("closing_group",         "closing_group",       null, null, ValidateClosing        , null),
            new SingleParameters("elc_contest",           "elc_contest",         "CONCAT(elc_event.name, ' ', IFNULL(ea.nameShort, ea.name))", "COUNT(ch.ID)", ValidateElection, null),
            new SingleParameters("event_calendar",        "event_calendar",      null, null, ValidateEventCalendar  , null),
            new SingleParameters("fb_topic",              "fb_topic",            "topic", null, ValidateFacebook    , null),
            new SingleParameters("league",                "league",              null, null, ValidateLeague         , null),
            new SingleParameters("promo_topic",           "promo_topic",         "topicTable.`SpotName`", null, ValidatePromo, null),
            new SingleParameters("stock_topic",           "stock_topic",         "topicTable.`market`", null, ValidateStock, null),
            new SingleParameters("story_topic",           "story_topic",         null, null, ValidateStory          , null),
            new SingleParameters("traffic_report",        "traffic_report",      "topicTable.broadcastName", null, ValidateTraffic, null),
            new SingleParameters("twitter_topic",         "twitter_topic",       "topicTable.topic", null, ValidateTwitter, null),
            new SingleParameters("weather_city",          "weather_city",        "topicTable.cityName", "COUNT(topicTable.ID)", null, null)
        };

        /// <summary>
        /// One row per playlist kind, giving the playlist table, its item table, the data table and
        /// the item column that points at a data row; only closing_playlist and story_playlist
        /// filter the data rows further.
        /// </summary>
        static readonly PlaylistParameters[] PlaylistHeaderLookupTable = new PlaylistParameters[]
        {
            new PlaylistParameters("closing_playlist",    "closing_playlist",    "closing_playlist_item",    "closing_institution", "institutionID",    null, null, ValidateClosingPlaylist, null),
            new PlaylistParameters("elc_playlist",        "elc_playlist",        "elc_playlist_item",        "elc_contest",         "contestID",        null, null, null,                    null),
            new PlaylistParameters("event_playlist",      "event_playlist",      "event_playlist_item",      "event",               "eventID",          null, null, null,                    null),
            new PlaylistParameters("fb_post_playlist",    "fb_post_playlist",    "fb_post_playlist_item",    "fb_post_saved",       "savedPostID",      null, null, null,                    null),
            new PlaylistParameters("score_playlist",      "score_playlist",      "score_playlist_item",      "score",               "scoreID",          null, null, null,                    null),
            new PlaylistParameters("stock_playlist",      "stock_playlist",      "stock_playlist_item",      "stock",               "stockID",          null, null, null,                    null),
            new PlaylistParameters("story_playlist",      "story_playlist",      "story_playlist_item",      "story",               "storyID",          null, null, ValidateStoryPlaylist,   null),
            new PlaylistParameters("traffic_playlist",    "traffic_playlist",    "traffic_playlist_item",    "traffic",             "trafficID",        null, null, null,                    null),
            new PlaylistParameters("tweet_playlist",      "tweet_playlist",      "tweet_playlist_item",      "saved_tweet",         "savedTweetID",     null, null, null,                    null),
            new PlaylistParameters("weather_playlist",    "weather_playlist",    "weather_playlist_item",    "weather_city",        "cityID",           null, null, null,                    null),
        };

        /// <summary>
        /// The placeholders are: {0} matched against RT.itemTable, {1} the table aliased
        /// topicTable, {2} the name expression, {3} the count expression, {4} joins placed before
        /// WHERE, {5} the GROUP BY list. Grouping by topicTable.ID makes count the number of joined
        /// data rows per topic; a story topic with three live stories reports 3, and one with none
        /// is dropped by the INNER JOIN.
        /// </summary>
        public static string SingleFormat = @"(SELECT RT.name as topic, Z.name as zoneName, R.priority as priority1, RST.priority as priority2, RT.itemTable as topicLookup, RST.subtopicID as itemId, {2} as name, {3} as count
                                                    FROM rundown_set RS
                                                    INNER JOIN rundown R ON R.setID=RS.ID
                                                    INNER JOIN zone Z ON Z.ID= R.zoneID AND Z.name= @zoneName
                                                    INNER JOIN rundown_subtopic RST ON RST.rundownID= R.ID
                                                    INNER JOIN rundown_topic RT ON RT.ID= RST.topicID AND RT.itemTable= '{0}'
                                                    INNER JOIN `{1}` topicTable ON RT.itemTable='{0}' and topicTable.ID=RST.subtopicID
                                                    {4}
                                                    WHERE RS.ID=@setId
                                                    GROUP BY {5})";
        /// <summary>
        /// The placeholders are: {0} the itemTable value, {1} the playlist table, {2} its item
        /// table joined on playlistID, {3} the data table reached through the item column {4}, {5}
        /// the name, {6} the count, {7} extra ON conditions, {8} GROUP BY. With the default
        /// grouping, a story playlist of four items, one of them expired, reports count 3.
        /// </summary>
        public static string PlaylistFormat = @"(SELECT RT.name as topic, Z.name as zoneName, R.priority as priority1, RST.priority as priority2, RT.itemTable as topicLookup, RST.subtopicID as itemId, {5} as name, {6} as count
                                                    FROM rundown_set RS
                                                    INNER JOIN rundown R ON R.setID=RS.ID
                                                    INNER JOIN zone Z ON Z.ID=R.zoneID AND Z.name=@zoneName
                                                    INNER JOIN rundown_subtopic RST ON RST.rundownID=R.ID
                                                    INNER JOIN rundown_topic RT ON RT.ID=RST.topicID AND RT.itemTable='{0}'
                                                    INNER JOIN `{1}` playlist ON RT.itemTable='{0}' AND playlist.ID=RST.subtopicID
                                                    INNER JOIN `{2}` playlistItem ON playlistItem.playlistID=playlist.ID
                                                    INNER JOIN `{3}` topicTable ON playlistItem.`{4}`=topicTable.ID {7}
                                                    WHERE RS.ID=@setId
                                                    GROUP BY {8})";

        /// <summary>
        /// Holds the values for one SingleFormat row; the defaults are written against the
        /// topicTable alias used in that template.
        /// </summary>
        class SingleParameters
        {
            public SingleParameters(string lookupText, string topicTable, string nameSource, string countSource, string validationText, string groupBy)
            {
                LookupText = lookupText;
                TopicTable = topicTable;
                // A null name, count, validation or grouping value falls back to topicTable.name,
                // COUNT(topicTable.ID), no extra join and topicTable.ID respectively.
                NameSource = nameSource ?? "topicTable.name";
                CountSource = countSource ?? "COUNT(topicTable.ID)";
                ValidationText = validationText ?? string.Empty;
                GroupBy = groupBy ?? "topicTable.ID";
            }
            public string LookupText { get; }
            public string TopicTable { get; }
            public string NameSource { get; }
            public string CountSource { get; }
            public string ValidationText { get; }
            public string GroupBy { get; }
        }

        /// <summary>
        /// Holds the values for one PlaylistFormat row; the defaults use the playlist and
        /// topicTable aliases of that template.
        /// </summary>
        class PlaylistParameters
        {
            public PlaylistParameters(string lookupText, string playlistTable, string itemTable, string topicTable, string idField, string nameSource, string countSource, string validationText, string groupBy)
            {
                LookupText = lookupText;
                PlaylistTable = playlistTable;
                ItemTable = itemTable;
                TopicTable = topicTable;
                IdField = idField;
                // Defaults group by and name after the playlist itself, so count is the number of
                // its items whose data row passes the join.
                NameSource = nameSource ?? "playlist.name";
                CountSource = countSource ?? "COUNT(topicTable.ID)";
                ValidationText = validationText ?? "";
                GroupBy = groupBy ?? "playlist.ID";
            }
            public string LookupText { get; }
            public string PlaylistTable { get; }
            public string ItemTable { get; }
            public string TopicTable { get; }
            public string IdField { get; }
            public string NameSource { get; }
            public string CountSource { get; }
            public string ValidationText { get; }
            public string GroupBy { get; }
        }

        /// <summary>
        /// Returns true only when the Nancy host started; the API service is started when
        /// ApiEnabled is set, whether or not the host started.
        /// </summary>
        public bool Start()
        {
            lock (serverLock)
            {
                // The C# lock is reentrant, so Stop takes serverLock again on the same thread
                // without blocking, and it releases any earlier host, token and API service.
                Stop();
                this.cancelToken = new CancellationTokenSource();
                Uri httpUrl = new Uri($"http://localhost:{(this.Settings.ServerSettings.Port > 0 ? this.Settings.ServerSettings.Port : 80)}/{(string.IsNullOrEmpty(this.Settings.ServerSettings.Endpoint) ? "" : this.Settings.ServerSettings.Endpoint + "/")}");
                Uri httpsUrl = new Uri($"https://localhost:{(this.Settings.ServerSettings.SecurePort > 0 ? this.Settings.ServerSettings.SecurePort : 443)}/{(string.IsNullOrEmpty(this.Settings.ServerSettings.Endpoint) ? "" : this.Settings.ServerSettings.Endpoint + "/")}");

                HostConfiguration hostConfigs = new HostConfiguration()
                {
                    UrlReservations = new UrlReservations() { CreateAutomatically = true }
                };

                // A positive SecurePort makes the host listen on both the https and http
                // addresses; otherwise only http is used.
                this.host = this.Settings.ServerSettings.SecurePort > 0 ?
                    new NancyHost(new NancyBootstrapper(this), hostConfigs, httpsUrl, httpUrl) :
                    new NancyHost(new NancyBootstrapper(this), hostConfigs, httpUrl);

                try
                {
                    ErrorLog.Log(ErrorLogType.Warning, "Starting server.");
                    this.host.Start();
                }
                catch (Exception e)
                {
                    ErrorLog.Log("Start Server", e);
                    // The host that failed to start is disposed and cleared, so Start returns
                    // false and a later Stop has no host to stop.
                    this.host.Dispose();
                    this.host = null;
                }

                if (this.Settings.ServerSettings.ApiEnabled)
                {
                    StartApiService();
                }
                ErrorLog.Log(ErrorLogType.Debug, "Server started successfully.");
                return this.host != null;
            }
        }

        /// <summary>
        /// A constructor failure is logged and leaves service null, so StopApiService later does
        /// nothing.
        /// </summary>
        public void StartApiService()
        {
            try
            {
                service = new ChameleonService(this, this.Settings.ServerSettings.ApiEndpoint, this.Settings.ServerSettings.ApiPort);
            }
            catch (Exception e)
            {
                ErrorLog.Log("Start API Service Error", e);
                service = null;
            }
        }

        /// <summary>
        /// Returns early when no service exists, so it can be called any number of times.
        /// </summary>
        public void StopApiService()
        {
            if (service == null)
            {
                return;
            }

            service.Dispose();
            service = null;
        }

        public Action<string, dynamic> ProcessClientFeedback { get; set; }

        /// <summary>
        /// Every step checks for null and clears its field afterwards, so calling Stop again, or
        /// before Start, does nothing.
        /// </summary>
        public void Stop()
        {
            lock (serverLock)
            {
                if (this.cancelToken != null)
                {
                    // Cancels before disposing, so work holding this token sees the cancellation.
                    this.cancelToken.Cancel();
                    this.cancelToken.Dispose();
                    this.cancelToken = null;
                }

                StopApiService();

                if (this.host != null)
                {
                    host.Stop();
                    host.Dispose();
                    ErrorLog.Log(ErrorLogType.Debug, "Server stopped.");
                    this.host = null;
                }
            }
        }
    }
}
