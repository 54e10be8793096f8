/*
 * Calendar helpers for DateTime values, used for comparing days, weeks and months, stepping
 * between periods, building week and month ranges, and formatting. Week-based results depend on
 * Date.WeekStartDay, so IsSameWeek, LastDayOfWeek, GetDaysInWeek, FirstVisibleDayOfMonth and
 * ToWeekRangeString all move together if that value changes. Range starts are normalized to
 * midnight, and the new DateTime values built here carry no Kind.
 */
using System;
using System.Collections.Generic;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Extensions
{
    public static class DateTimeExtensions
    {
        // MARK: - True/False
        
        public static bool IsSameDay (this DateTime date, DateTime other)
        {
            // Compares only the calendar fields, so the time of day and Kind are ignored: 08:00
            // and 23:30 on the same date count as one day.
            return date.Year == other.Year &&
                date.Month == other.Month &&
                date.Day == other.Day;
        }

        public static bool IsSameWeek (this DateTime date, DateTime other)
        {
            // Two dates share a week when both fall back to the same week start, so the result
            // follows Date.WeekStartDay.
            return date.FirstDayOfWeek () == other.FirstDayOfWeek ();
        }
        
        public static bool IsSameMonth (this DateTime date, DateTime other)
        {
            return date.Year == other.Year &&
                date.Month == other.Month;
        }
        
        // MARK: - Adjust dates
        
        public static DateTime StartOfDay (this DateTime date)
        {
            // Building a new DateTime keeps the date and drops the time; the result has
            // DateTimeKind.Unspecified.
            return new DateTime (date.Year, date.Month, date.Day);
        }
        
        public static DateTime EndOfDay (this DateTime date)
        {
            // Milliseconds are zero, so a time later within the last second, such as 23:59:59.500,
            // compares greater than this value.
            return new DateTime (date.Year, date.Month, date.Day, 23, 59, 59);
        }

        public static DateTime PreviousDay (this DateTime date)
        {
            return date.AddDays (-1);
        }
        
        public static DateTime NextDay (this DateTime date)
        {
            return date.AddDays (1);
        }

        public static DateTime PreviousWeek (this DateTime date)
        {
            return date.AddDays (-7);
        }

        public static DateTime NextWeek (this DateTime date)
        {
            return date.AddDays (7);
        }
        
        public static DateTime PreviousMonth (this DateTime date)
        {
            // AddMonths clamps to the month's length, so March 31 steps back to February 28 or 29.
            return date.AddMonths (-1);
        }

        public static DateTime NextMonth (this DateTime date)
        {
            return date.AddMonths (1);
        }

        // MARK: - Day/Week/Month ranges

        public static DateTime FirstDayOfWeek (this DateTime date)
        {
            var day = date.StartOfDay ();
            // Adding 7 keeps the value non-negative before %, which in C# keeps the sign of the
            // left side. With Monday (1) as week start and a Sunday (0), offset is (0 - 1 + 7) % 7
            // = 6, so the date moves back six days to Monday.
            var offset = ((int)day.DayOfWeek - (int)Date.WeekStartDay + 7) % 7;
            return day.AddDays (-offset);
        }

        public static DateTime LastDayOfWeek (this DateTime date)
        {
            return date.FirstDayOfWeek ().AddDays (6);
        }
        
        public static List<DateTime> GetDaysInWeek (this DateTime date)
        {
            return date.FirstDayOfWeek ().ListOfDates (7);
        }
        
        public static List<DateTime> ListOfDates (this DateTime date, int days)
        {
            var dates = new List<DateTime> ();
            for (var i = 0; i < days; i++) {
                dates.Add (date.AddDays (i));
            }
            return dates;
        }
        
        public static DateTime FirstDayOfMonth (this DateTime date)
        {
            return new DateTime (date.Year, date.Month, 1);
        }
        
        public static DateTime LastDayOfMonth (this DateTime date)
        {
            var firstOfMonth = date.FirstDayOfMonth ();
            // Stepping to the next month's first day and back one day gives the last day at
            // midnight, e.g. Feb 1 + 1 month - 1 day = Feb 28 or 29.
            return firstOfMonth.AddMonths (1).AddDays (-1);
        }

        public static DateTime FirstVisibleDayOfMonth (this DateTime date)
        {
            var firstOfMonth = date.FirstDayOfMonth ();
            // Same offset rule as FirstDayOfWeek, applied to the 1st, so a month grid starts on
            // the week-start day on or before the 1st.
            var offset = ((int)firstOfMonth.DayOfWeek - (int)Date.WeekStartDay + 7) % 7;
            return firstOfMonth.AddDays (-offset);
        }

        // MARK: - String formats
        
        public static string ToWeekRangeString (this DateTime date)
        {
            var first = date.FirstDayOfWeek ().ToShortDateString ();
            var last = date.LastDayOfWeek ().ToShortDateString ();
            // Both ends use the current culture's short date pattern.
            return first + " - " + last;
        }

        public static string ToDayOfMonthString (this DateTime date)
        {
            // The % prefix makes "d" the day-of-month custom specifier; a bare "d" is the standard
            // short-date format.
            return date.ToString ("%d");
        }

        public static string ToMonthAndYearString (this DateTime date)
        {
            return date.ToString ("MMMM yyyy");
        }

        public static string ToFilenameString (this DateTime date)
        {
            // Dots separate the time parts in place of colons, which many file systems reject in
            // names.
            return date.ToString ("yyyy-MM-dd HH.mm.ss");
        }

        public static string ToMediumDateAndTimeString (this DateTime date)
        {
            return date.ToString ("G");
        }

        public static string ToShortDateAndTimeString (this DateTime date)
        {
            return date.ToString ("g");
        }

        public static string ToShortDayOfWeekString (this DateTime date)
        {
            return date.ToString ("ddd");
        }

        public static string ToWeekdayMonthAndDayString (this DateTime date)
        {
            return date.ToString ("ddd, MMM d");
        }
        
        public static DateTime WithoutMilliseconds (this DateTime date)
        {
            // Subtracting the remainder of whole seconds truncates and never rounds: 12:00:00.750
            // becomes 12:00:00, and the original Kind is kept.
            return new DateTime(date.Ticks - date.Ticks % TimeSpan.TicksPerSecond, date.Kind);
        }
    }
}
