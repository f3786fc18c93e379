/*
 * Serves show, rundown and project lookups from the database for incoming requests, keeps the
 * current and next show details with change notifications, and provides a long poll for show
 * changes. SignalShowChange sets a shared wait handle. GetShowChange blocks on that handle until
 * it is set or a computed timeout passes, then returns the current show, and it raises
 * ShowChangeChecked afterwards in every case. IsExcludedRecurrence checks whether a start day
 * appears in a recurrence rule's exclusion list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using NormeVex.SqlDataTools;
using Nancy;
using Newtonsoft.Json;

namespace SuperTicker.PlayerServer.Core
{
    public partial class Instance : IDisposable
    {
        #region Operational Methods
        /// <summary>
        /// Ignores the request and always looks up the configured player's name, following
        /// player.current_theme to its show and then to that show's project.
        /// </summary>
        public dynamic GetCurrentProject(Request request)
        {
            using (var db = GetDataInstance())
            {
                return db.QuerySingle<dynamic>(
                    @"SELECT PR.ID, PR.name, PR.path, PR.details
                                                    FROM player P, `show` S, project PR
                                                    WHERE P.player_name=@playerName
                                                    AND S.ID=P.current_theme
                                                    AND PR.ID=S.projectID",
                    "@playerName", Settings.PlayerSettings.Name);
            };
        }

        /// <summary>
        /// Resolves the named player's current show to its rundown set, and passes each row through
        /// WrapRundown with the request supplied as extra data.
        /// </summary>
        public dynamic GetCurrentRundown(Request request, string playerName)
        {
            using (var db = GetDataInstance())
            {
                return db.QuerySingle(
                    @"SELECT S.name as name, R.ID as setId, R.name as rundown, R.projectID as projectId FROM `show` S, rundown_set R, player PL WHERE PL.player_name=@playerName AND S.ID=PL.current_theme AND R.ID=S.rundown_setID",
                    "@playerName", playerName, postProcessStep: WrapRundown, extraParam: new { request });
            };
        }

        public dynamic GetRundown(Request request, long? id)
        {
            using (var db = GetDataInstance())
            {
                // A null id is sent as 0, so the query looks up set ID 0 rather than failing.
                return db.QuerySingle(
                    @"SELECT S.name as name, R.ID as setId, R.name as rundown, R.projectID as projectId 
                                            FROM `show` S, rundown_set R 
                                            WHERE R.ID=@setId AND S.rundown_setID=R.ID", 
                                            "@setId", id ?? 0, postProcessStep: WrapRundown, extraParam: new { request });
            };
        }

        public dynamic GetAllShows(Request request)
        {
            using (var db = GetDataInstance())
            {
                // The LEFT JOINs keep shows that have no rundown set or project, and those columns
                // come back null. Each row is shaped by WrapShow.
                IList<dynamic> list = db.QuerySet(@"SELECT S.ID as showId, S.name as showName,
                                                R.ID as setId, R.name as rundownName,
                                                P.ID as projectId, P.name as projectName, P.path as projectPath, P.details as projectDetails
                                                FROM `show` S
                                                LEFT JOIN rundown_set R ON R.ID=S.rundown_setID
                                                LEFT JOIN project P ON P.ID=S.projectID
                                                ORDER BY showName",
                    postProcessStep: WrapShow,
                    extraParam: new { request });
                return list;
            };
        }

        #endregion Operational Methods

        public string CurrentShowName
        {
            get => _currentShowName;
            set
            {
                // The setter notifies on every assignment, even when the value is unchanged; the
                // other show properties below do the same.
                _currentShowName = value;
                NotifyPropertyChanged(nameof(CurrentShowName));
            }
        }

        public DateTime? CurrentShowStartTime
        {
            get => _currentShowStartTime;
            set
            {
                _currentShowStartTime = value;
                NotifyPropertyChanged(nameof(CurrentShowStartTime));
            }
        }

        public DateTime? CurrentShowEndTime
        {
            get => _currentShowEndTime;
            set
            {
                _currentShowEndTime = value;
                NotifyPropertyChanged(nameof(CurrentShowEndTime));
            }
        }

        public string NextShowName
        {
            get => _nextShowName;
            set
            {
                _nextShowName = value;
                NotifyPropertyChanged(nameof(NextShowName));
            }
        }

        public DateTime? NextShowStartTime
        {
            get => _nextShowStartTime;
            set
            {
                _nextShowStartTime = value;
                NotifyPropertyChanged(nameof(NextShowStartTime));
            }
        }

        /// <summary>
        /// To be called after time is reached for the next show
        /// </summary>
        public EventHandler ShowChangeChecked { get; set; }

        /// <summary>
        /// Signal that a show change has occured
        /// </summary>
        public void SignalShowChange()
        {
            _signalShowChange.Set();
        }

        public async Task<Response> GetShowChangeAsync(Request request, string playerName)
        {
            // Runs the blocking wait on a thread-pool thread so the long poll does not hold the
            // calling thread.
            var response = await Task.Run(() =>
             {
                 var showChange = GetShowChange(request, playerName);
                 return ReturnObjectAsJson(showChange);
             });
            return response;
        }

        public dynamic GetShowChange(Request request, string playerName)
        {
            try
            {
                // The default wait is 5 seconds. When the scheduler is enabled, its Interval is
                // read as seconds and converted to milliseconds.
                long timeout = 5000;
                if (Settings.SchedulerSettings.Enabled)
                {
                    timeout = Settings.SchedulerSettings.Interval * 1000;
                }
                // A next show that has not started yet can shorten the wait. For example, with a
                // 30000 ms interval and the next show 12.5 s away, the timeout becomes 12500 ms. A
                // start time already in the past leaves the timeout unchanged.
                if (NextShowStartTime != null)
                {
                    // Take the smaller of the two intervals
                    var diff = NextShowStartTime.Value.Subtract(DateTime.Now);
                    if (diff.TotalMilliseconds >= 0)
                    {
                        timeout = Math.Min(timeout, (long)diff.TotalMilliseconds);
                    }
                }
                // The result of WaitOne is ignored, so a signal and a timeout both lead to the
                // same current-show lookup.
                _signalShowChange.WaitOne((int)timeout);
                return GetCurrentShow(request, playerName);
            }
            finally
            {
                // Runs in finally, so listeners are notified even when the lookup throws.
                ShowChangeChecked?.Invoke(this, EventArgs.Empty);
            }
        }

        #region Scheduler

        /// <summary>
        /// Basic Recurrence RRULE fortmat:
        /// FREQ=DAILY;INTERVAL=2;UNTIL=20201210T235959Z * start - UNTIL
        /// iCal Recurrance rules:
        /// https://www.ietf.org/rfc/rfc2445.txt
        /// </summary>
        private static bool IsExcludedRecurrence(string recurrenceRule, DateTime start)
        {
            var isExcluded = false;
            // The rule is split into lines, and only a fourth line, when present, is read as the
            // exclusion list.
            var ruleLines = recurrenceRule.Split('\n');
            if (ruleLines.Length > 3)
            {
                var exclusionLine = ruleLines[3].Trim();
                if (!string.IsNullOrWhiteSpace(exclusionLine))
                {
                    // Everything after the first colon is treated as a comma-separated date list.
                    // If the line has no colon, IndexOf returns -1 and the whole line is used.
                    var index = exclusionLine.IndexOf(':');
                    var list = exclusionLine.Substring(index + 1).Split(',');

                    var usCulture = new CultureInfo("en-US");
                    foreach (var dateVal in list)
                    {
                        try
                        {
                            // Entries must match the compact UTC form exactly. An entry that does
                            // not parse is skipped without logging, and only thrown exceptions
                            // reach the catch below.
                            if(DateTime.TryParseExact(dateVal, "yyyyMMddTHHmmssZ", usCulture, DateTimeStyles.AdjustToUniversal, out var date))
                            {
                                // Only calendar days are compared, because start.Date is checked
                                // against the day of the UTC-adjusted exclusion, so the time of
                                // day never matters.
                                if (start.Date != date.Date)
                                {
                                    continue;
                                }
                                BLSoft.ErrorLog.Log($@"Excluding calendar date: {date.Date.ToShortDateString()}");
                                isExcluded = true;
                                // The first matching day is logged and ends the search, so
                                // duplicate entries are not examined.
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            BLSoft.ErrorLog.Log("Parse Exclusions", ex);
                        }
                    }
                }
            }
            // Returns false for an empty or short rule and whenever no listed day matches.
            return isExcluded;
        }

        #endregion
    }
}
