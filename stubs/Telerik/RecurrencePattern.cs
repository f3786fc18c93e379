// Stand-in for Telerik's ScheduleView recurrence classes, which are commercial and not served.
// It reads the RRULE line of a stored rule (FREQ, INTERVAL, COUNT, UNTIL, BYDAY) and expands it;
// other lines of the rule (DTSTART, DTEND, EXDATE) are left to the caller.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Telerik.Windows.Controls.ScheduleView
{
    public class RecurrencePattern
    {
        internal string Frequency { get; set; }
        internal int Interval { get; set; } = 1;
        internal int? Count { get; set; }
        internal DateTime? Until { get; set; }
        internal List<DayOfWeek> Days { get; } = new List<DayOfWeek>();

        /// <summary>
        /// The occurrences of a series starting at start that fall between from and to.
        /// </summary>
        public IEnumerable<DateTime> GetOccurrences(DateTime start, DateTime from, DateTime to)
        {
            var counted = 0;
            var weekStart = start.Date.AddDays(-(((int)start.DayOfWeek + 6) % 7));
            for (var period = 0; ; period++)
            {
                IEnumerable<DateTime> candidates;
                var step = period * Interval;
                // Any frequency other than WEEKLY, MONTHLY or YEARLY, HOURLY included, is expanded
                // here as daily. MONTHLY and YEARLY ignore BYDAY, which an iCalendar rule would
                // apply.
                switch (Frequency)
                {
                    case "WEEKLY" when Days.Count > 0:
                        var week = weekStart.AddDays(7 * step);
                        candidates = Days.Select(d => week.AddDays(((int)d + 6) % 7) + start.TimeOfDay).Where(c => c >= start).OrderBy(c => c);
                        break;
                    case "WEEKLY":
                        candidates = new[] { start.AddDays(7 * step) };
                        break;
                    case "MONTHLY":
                        candidates = new[] { start.AddMonths(step) };
                        break;
                    case "YEARLY":
                        candidates = new[] { start.AddYears(step) };
                        break;
                    default:
                        var day = start.AddDays(step);
                        candidates = Days.Count == 0 || Days.Contains(day.DayOfWeek) ? new[] { day } : new DateTime[0];
                        break;
                }
                foreach (var occurrence in candidates)
                {
                    if (occurrence > to || occurrence > Until || ++counted > Count)
                        yield break;
                    if (occurrence >= from)
                        yield return occurrence;
                }
            }
        }
    }
}

namespace Telerik.Windows.Controls.ScheduleView.ICalendar
{
    public static class RecurrencePatternHelper
    {
        private static readonly string[] DayNames = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };

        /// <summary>
        /// Reads the RRULE line ("RRULE:FREQ=WEEKLY;BYDAY=MO,WE;COUNT=4") of a rule; false when it has none.
        /// </summary>
        public static bool TryParseRecurrencePattern(string rule, out RecurrencePattern pattern)
        {
            pattern = null;
            var line = rule?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith("RRULE:", StringComparison.OrdinalIgnoreCase) || l.StartsWith("FREQ=", StringComparison.OrdinalIgnoreCase));
            if (line == null)
                return false;
            var result = new RecurrencePattern();
            foreach (var part in line.Substring(line.IndexOf("FREQ=", StringComparison.OrdinalIgnoreCase)).Split(';'))
            {
                var pair = part.Split('=');
                if (pair.Length != 2)
                    return false;
                var value = pair[1].Trim().ToUpperInvariant();
                switch (pair[0].Trim().ToUpperInvariant())
                {
                    case "FREQ":
                        result.Frequency = value;
                        break;
                    case "INTERVAL":
                        result.Interval = int.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "COUNT":
                        result.Count = int.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "UNTIL":
                        result.Until = DateTime.ParseExact(value, new[] { "yyyyMMdd'T'HHmmss'Z'", "yyyyMMdd'T'HHmmss", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                        break;
                    case "BYDAY":
                        // Only the last two letters of each BYDAY entry are read, so an ordinal
                        // such as "2MO" becomes every Monday, unlike the iCalendar rule it comes
                        // from.
                        result.Days.AddRange(value.Split(',').Select(d => (DayOfWeek)Array.IndexOf(DayNames, d.Substring(d.Length - 2))));
                        break;
                }
            }
            pattern = result;
            return result.Frequency != null && result.Interval > 0;
        }
    }
}
