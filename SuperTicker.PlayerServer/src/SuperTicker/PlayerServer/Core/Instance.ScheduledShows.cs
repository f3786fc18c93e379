/*
 * Finds the next shows due on a player's channel by merging one-off schedule entries with expanded
 * occurrences of recurring ones. One-off rows come straight from a query. Recurring rows have
 * their rule parsed and expanded over a window around the query time, and ended or excluded
 * occurrences are dropped. Both lists are then sorted by start and trimmed, with one data instance
 * serving both queries before it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using BLSoft;
using NormeVex;
using NormeVex.SqlDataTools;
namespace SuperTicker.PlayerServer.Core
{
    public partial class Instance : IDisposable
    {
        /// <summary>
        /// Returns at most two shows whose end lies after queryTime, earliest start first; the list
        /// is empty when nothing qualifies.
        /// </summary>
        private List<ScheduledShow> GetNextScheduledShows(DateTime queryTime, string playerName)
        {
            // The one-off query also hard-codes LIMIT 2, so raising this alone still caps one-off
            // shows at two.
            const int MAX_SHOWS_TO_RETURN = 2;

            var result = new List<ScheduledShow>();

            using (var dataInstance = GetDataInstance()) {
                // Get non-recurring, upcoming (not currently displayed) shows
                var nonrecurringShowResult = dataInstance.QuerySet("SELECT S.showID, SH.name, S.layoutID, S.scheduleStart, S.scheduleEnd, S.recurrenceRule\r\n                                                        FROM channel_schedule S\r\n                                                        INNER JOIN player P ON S.channelID=P.channelID AND P.player_name=@playerName\r\n                                                        INNER JOIN `show` SH ON SH.ID = S.showID\r\n                                                        WHERE (S.recurrenceRule IS NULL OR LENGTH(S.recurrenceRule)=0)\r\n                                                        AND S.scheduleEnd > @queryTime\r\n                                                        ORDER BY S.scheduleStart\r\n                                                        LIMIT 2",
                    new Tuple<string, object>("@playerName", playerName),
                    new Tuple<string, object>("@queryTime", queryTime));
                if (nonrecurringShowResult.Count > 0) {
                    result.AddRange(nonrecurringShowResult.Select(x => new ScheduledShow {
                        Name = x.name,
                        ShowId = x.showID,
                        LayoutId = (long?) x.layoutID,
                        Start = x.scheduleStart,
                        End = x.scheduleEnd
                    }));
                }

                // Get all recurring shows and examine their recurrence rules.
                var timeSpanMax = TimeSpan.FromDays(1);

                // The window runs from 24 hours before queryTime to 24 hours after. The early
                // bound keeps a show already running: at 10:00 a daily 08:00–12:00 occurrence
                // starts before queryTime but ends at 12:00, so it is kept.
                var maxTime = queryTime.Add(timeSpanMax);
                var baseMinTime = queryTime.Subtract(TimeSpan.FromHours(24));
                // Recurring rows have no time filter in SQL; their occurrences are computed below
                // instead. A weekly show whose next occurrence is more than a day away is not
                // returned.
                var recurringShowResult = dataInstance.QuerySet("SELECT S.showID, SH.name, S.layoutID, S.scheduleStart, S.scheduleEnd, S.recurrenceRule\r\n                                                FROM channel_schedule S\r\n                                                INNER JOIN player P ON S.channelID=P.channelID AND P.player_name=@playerName\r\n                                                INNER JOIN `show` SH ON SH.ID = S.showID\r\n                                                WHERE S.channelID=P.channelID\r\n                                                AND P.player_name=@playerName\r\n                                                AND recurrenceRule IS NOT NULL AND LENGTH(recurrenceRule) > 0\r\n                                                ORDER BY S.scheduleStart",
                    "@playerName", playerName);
                var recurringResult = new List<ScheduledShow>();
                foreach (var scheduledShowInfo in recurringShowResult) {
                    // A failing row is logged and skipped so the other rules are still processed;
                    // a rule that does not parse is skipped without logging.
                    try {
                        if (Telerik.Windows.Controls.ScheduleView.ICalendar.RecurrencePatternHelper.TryParseRecurrencePattern(scheduledShowInfo.recurrenceRule, out Telerik.Windows.Controls.ScheduleView.RecurrencePattern recurrencePattern)) {
                            // Building from ticks alone gives a DateTime with Unspecified kind.
                            var scheduleStart = new DateTime(scheduledShowInfo.scheduleStart.Ticks);
                            var occurrences = recurrencePattern.GetOccurrences(scheduleStart, baseMinTime, maxTime).ToList();

                            // Each occurrence reuses the base entry's duration, so a 2-hour base
                            // slot yields 2-hour occurrences.
                            TimeSpan scheduleDiff = scheduledShowInfo.scheduleEnd.Subtract(scheduledShowInfo.scheduleStart);
                            foreach (var occurrence in occurrences) {
                                var endOccurrence = occurrence.Add(scheduleDiff);
                                // An occurrence ending exactly at queryTime counts as finished and
                                // is dropped.
                                if (endOccurrence <= queryTime) {
                                    continue;
                                }
                                // The exclusion check is made against the raw rule text for each
                                // occurrence start.
                                if (IsExcludedRecurrence(scheduledShowInfo.recurrenceRule, occurrence)) {
                                    continue;
                                }

                                recurringResult.Add(new ScheduledShow {
                                    Name = scheduledShowInfo.name,
                                    ShowId = scheduledShowInfo.showID,
                                    LayoutId = (long?) scheduledShowInfo.layoutID,
                                    Start = occurrence,
                                    End = endOccurrence
                                });
                            }
                        }
                    } catch (Exception e) {
                        ErrorLog.Log("GetNextScheduledShows", e);
                    }
                }
                result.AddRange(recurringResult);
            }

            // Sorting is needed because recurring occurrences can fall before or between the
            // one-off shows.
            result.Sort((a, b) => a.Start.CompareTo(b.Start));
            result = result.Take(MAX_SHOWS_TO_RETURN).ToList();

            return result;
        }

    }
}
