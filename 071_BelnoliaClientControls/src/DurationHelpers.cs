using System;
using System.Globalization;

namespace Belnolia.Client.Controls
{
    /// <summary>
    /// Durations in seconds shown as [-]h:mm:ss, with milliseconds (.fff) when asked.
    /// </summary>
    public static class DurationHelpers
    {
        public static string GetDefaultDurationString(decimal seconds, bool showMilliseconds)
        {
            string sign = seconds < 0 ? "-" : "";
            TimeSpan span = TimeSpan.FromMilliseconds((double)Math.Round(Math.Abs(seconds) * 1000));
            string text = string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2:00}:{3:00}", sign, (int)span.TotalHours, span.Minutes, span.Seconds);
            return showMilliseconds ? text + "." + span.Milliseconds.ToString("000", CultureInfo.InvariantCulture) : text;
        }
    }
}
