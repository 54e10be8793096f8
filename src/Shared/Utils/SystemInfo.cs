using Android.App;
using Android.OS;

namespace Paprika.Shared.Utils
{
    public static class SystemInfo
    {
        public static string GetAppVersion()
        {
            var context = Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        public static string GetOSVersion()
        {
            return Build.VERSION.Release;
        }

        /// <summary>
        /// Names the app, its version and the device, e.g. "Paprika/3.0 (Android 13; Maker Model)".
        /// </summary>
        public static string GetUserAgent()
        {
            return $"Paprika/{GetAppVersion()} (Android {GetOSVersion()}; {Build.Manufacturer} {Build.Model})";
        }
    }
}
