/*
 * Extension method that writes a DateTime as literal braces around unpadded comma-separated year,
 * month, day, hour, minute and second.
 */
using System;

namespace Common.Tools
{
    public static class DateTimeTools
    {
        public static string ToArrayString(this DateTime dateTime)
        {
            return $"{{ {dateTime.Year},{dateTime.Month},{dateTime.Day},{dateTime.Hour},{dateTime.Minute},{dateTime.Second} }}";
        }
    }
}
