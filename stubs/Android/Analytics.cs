// Stand-in for the analytics and crash-report SDKs (Microsoft.AppCenter, Flurry): they only log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
	public static class AppCenter
	{
		public static void Start(string appSecret, params Type[] services) => Android.Util.Log.Info("AppCenter", "started: " + string.Join(", ", services.Select(s => s.Name)));
	}
}
// No type named Analytics here: the app's own Paprika.Shared.Utils.Analytics is also in scope where this namespace is used.
namespace Microsoft.AppCenter.Analytics { internal static class Services { } }
namespace Microsoft.AppCenter.Crashes
{
	public static class Crashes { }
}

namespace Flurry.Analytics
{
	public static class FlurryAgent
	{
		public static void Init(Android.Content.Context context, string apiKey) => Android.Util.Log.Info("Flurry", "init");
		public static void LogEvent(string eventName) => Android.Util.Log.Info("Flurry", eventName);
		public static void LogEvent(string eventName, IDictionary<string, string> parameters) =>
			Android.Util.Log.Info("Flurry", eventName + " " + string.Join(", ", parameters?.Select(kv => kv.Key + "=" + kv.Value) ?? Enumerable.Empty<string>()));
	}
}
