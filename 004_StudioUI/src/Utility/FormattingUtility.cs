using System;
using System.Globalization;

namespace Studio.UI.Utility
{
    public static class FormattingUtility
    {
        /// <summary>
        /// The date as "Dec 14, 2026".
        /// </summary>
        public static string FormatDate(DateTime date)
        {
            return date.ToString("MMM d, yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// How long ago the date was, in the largest whole unit: "3 days ago", "just now".
        /// </summary>
        public static string FormatDateAsTimeSince(DateTime date)
        {
            var span = DateTime.UtcNow - date.ToUniversalTime();
            if (span.TotalMinutes < 1)
            {
                return "just now";
            }

            (double value, string unit) = span.TotalDays >= 365 ? (span.TotalDays / 365, "year")
                : span.TotalDays >= 30 ? (span.TotalDays / 30, "month")
                : span.TotalDays >= 1 ? (span.TotalDays, "day")
                : span.TotalHours >= 1 ? (span.TotalHours, "hour")
                : (span.TotalMinutes, "minute");
            var count = (int)value;
            return $"{count} {unit}{(count == 1 ? "" : "s")} ago";
        }
    }
}
