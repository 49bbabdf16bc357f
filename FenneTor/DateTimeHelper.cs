/*
 * Formats dates as invariant-culture display strings, optionally shifting by a minute offset and
 * appending a zone label.
 */
using System;
using System.Globalization;

namespace FenneTor
{
    public static class DateTimeHelper
    {
        public static string GetDateTimeZoneFormat(DateTime d, string ZoneName = "", double zone = 0)
        {
            // zone is added as minutes, so 330 moves 10:00 to 15:30.
            d = d.AddMinutes(zone);
            string date = d.ToString("M/dd/yy", CultureInfo.InvariantCulture);
            string time = d.ToString("h:mmtt", CultureInfo.InvariantCulture);
            // The time is lowercased, so "3:30PM" becomes "3:30pm"; an empty ZoneName leaves a
            // trailing space.
            time = time.ToLower() + " " + ZoneName;
            return date + "\n" + time;
        }

        public static string DayFormat(string date)
        {
            return DateTime.Parse(date, CultureInfo.InvariantCulture)
                           .ToString("ddMMM", CultureInfo.InvariantCulture);
        }

        public static string DayFormat(DateTime date)
        {
            return date.ToString("ddMMM", CultureInfo.InvariantCulture);
        }

        public static string DayTimeFormat(DateTime date)
        {
            return date.ToString("ddMMM hh:mm tt", CultureInfo.InvariantCulture);
        }
    }
}
