/*
 * Converts dates to and from a fixed "yyyy-MM-dd HH:mm:ss" text form, and maps English weekday
 * names to DayOfWeek values and to names in the current culture. The week's start day comes from a
 * stored setting, falling back to the current culture's first day when that setting is not a
 * recognised English day name.
 */
using System;
using System.Globalization;


namespace Paprika.Shared.Utils
{
    class Date
    {
        /// <summary>
        /// Postgre8.3 yyyy-MM-dd HH:mm:ss | 2010-06-16 14:18:18
        /// </summary>
        public static string ToPosix (DateTime? date)
        {
            if (date == null)
                return null;
            // Both conversions use en-US so the text does not change with the device culture; a
            // null date gives null.
            CultureInfo provider = CultureInfo.CreateSpecificCulture ("en-US");
            return ((DateTime)date).ToString ("yyyy-MM-dd HH:mm:ss", provider);
        }


        /// <summary>
        /// Postgre8.3 yyyy-MM-dd HH:mm:ss | 2010-06-16 14:18:18
        /// </summary>
        public static DateTime? FromPosix (string date)
        {
            if (string.IsNullOrEmpty(date)) {
                return null;
            }
            CultureInfo provider = CultureInfo.CreateSpecificCulture ("en-US");
            // Parsing goes through Convert.ToDateTime with en-US rules; empty or null input gives
            // null instead of throwing.
            return Convert.ToDateTime (date, provider);
        }

        public static string DefaultWeekStartDay
        {
            // Returns the enum name, such as "Monday", which GetDayOfWeek can map back.
            get { return CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek.ToString(); }
        }

        public static DayOfWeek WeekStartDay
        {
            get {
                DayOfWeek? day = GetDayOfWeek(Settings.WeekStartDay);
                if (day == null)
                {
                    return CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                }
                // A null day has already returned above, so the default is never used here.
                return day ?? default;
            }
        }

        public static DayOfWeek? GetDayOfWeek(string day)
        {
            // Matching is exact and case-sensitive English; "monday", null or a localized name all
            // give null.
            return day switch
            {
                "Sunday" => DayOfWeek.Sunday,
                "Monday" => DayOfWeek.Monday,
                "Tuesday" => DayOfWeek.Tuesday,
                "Wednesday" => DayOfWeek.Wednesday,
                "Thursday" => DayOfWeek.Thursday,
                "Friday" => DayOfWeek.Friday,
                "Saturday" => DayOfWeek.Saturday,
                _ => null,
            };
        }

        public static string[] WeekdayNames
        {
            get {
                // Order is always Sunday to Saturday, whatever the culture's first day; only the
                // names are localized.
                return new string[] {
                    DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Sunday),
                    DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Monday),
                    DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Tuesday),
                    DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Wednesday),
                    DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Thursday),
                    DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Friday),
                    DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Saturday),
                };
            }
        }

        /// <summary>
        /// Turns a stored English day name into the current culture's name, for example "Monday"
        /// becomes "lundi" under a French culture; unknown names give null.
        /// </summary>
        public static string LocalizedDayName(string day)
        {
            DayOfWeek? dayOfWeek = GetDayOfWeek(day);
            if (dayOfWeek == null)
            {
                return null;
            }
            return DateTimeFormatInfo.CurrentInfo.GetDayName((DayOfWeek)dayOfWeek);
        }
    }
}
