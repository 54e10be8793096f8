/*
 * A message that names an app section to go to, with an optional URL and a flag for showing sync
 * settings. The URL defaults to null and the flag to false.
 */
using Paprika.Android.Utils;

namespace Paprika.Android.Messages
{
    public class Navigate
    {
        public AppSection Section { get; set; }
        public string Url { get; set; }
        public bool ShowSyncSettings { get; set; }

        public Navigate(AppSection section, string url = null, bool showSyncSettings = false)
        {
            Section = section;
            Url = url;
            ShowSyncSettings = showSyncSettings;
        }
    }
}
