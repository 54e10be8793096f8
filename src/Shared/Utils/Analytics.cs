/*
 * Sends named custom events, with optional string properties, to the Flurry analytics agent, and
 * declares a static statistics-submission hook alongside.
 */
using Android.App;
using Android.Content;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Flurry.Analytics;
using System.Collections.Generic;
using Android.Runtime;
using AndroidX.Core.Content;

namespace Paprika.Shared.Utils
{
    class Analytics {

        /// <summary>
        /// Log a custom event.
        /// </summary>
        /// <param name="eventName"></param>
        public static void Log (string eventName, IDictionary<string, string> properties = null)
        {
            // A non-null dictionary takes the Flurry overload that carries properties; an empty
            // dictionary still goes this way.
            if (properties != null) {
                FlurryAgent.LogEvent (eventName, properties);
                return;
            }
            // With no properties, only the event name is recorded.
            FlurryAgent.LogEvent (eventName);
        }
    
    

        /// <summary>
        /// Handle statistics-setting.
        /// </summary>
        /// <param name="isActivatingNow"></param>
        public static async void SubmitStatisticsAsync (bool isActivatingNow)
        {
        }
    }
}
