using System;

namespace Paprika.Shared.Utils
{
    public static class Time
    {
        /// <summary>
        /// Countdown text: 3725 seconds gives "1:02:05", 65 gives "1:05".
        /// </summary>
        public static string TimeLeftString(this double seconds)
        {
            var time = TimeSpan.FromSeconds(Math.Ceiling(Math.Max(seconds, 0)));
            return time.TotalHours >= 1
                ? $"{(int)time.TotalHours}:{time.Minutes:00}:{time.Seconds:00}"
                : $"{time.Minutes}:{time.Seconds:00}";
        }

        /// <summary>
        /// Duration text leaving out zero parts: 90 gives "1 hr 30 min", 45 gives "45 min".
        /// </summary>
        public static string Format(int minutes)
        {
            var hour = minutes >= 60 ? string.Format("{0} {1}", minutes / 60, Localized.hr) : "";
            var min = minutes % 60 > 0 ? string.Format("{0} {1}", minutes % 60, Localized.min) : "";
            return string.Format("{0} {1}", hour, min).Trim();
        }
    }
}
