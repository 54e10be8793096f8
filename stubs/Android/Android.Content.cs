// Stand-in for Mono.Android's Android.Content: one process, services are plain objects, broadcasts are delivered in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.OS;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string AlarmService = "alarm", ClipboardService = "clipboard", NotificationService = "notification", PrintService = "print",
			InputMethodService = "input_method", ConnectivityService = "connectivity", WindowService = "window";
		static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();
		static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();
		// Stand-in addition: the start program takes intents that start one of the app's own activities.
		public static Action<Context, Intent> ActivityStarter;

		public virtual string PackageName => Res.Resources.PackageName;
		public virtual Res.Resources Resources => Res.Resources.Shared;
		public virtual Res.Resources.Theme Theme => Res.Resources.Theme.Default;
		public ContentResolver ContentResolver { get; } = new ContentResolver();
		public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
		public string GetString(int resId) => Resources.GetString(resId);
		/// <summary>
		/// Only the resource id is kept and no image is loaded, unlike Android, which inflates the
		/// drawable resource and throws Resources.NotFoundException for an unknown id.
		/// </summary>
		public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.Drawable(id);
		public Java.IO.File ExternalCacheDir => Android.OS.Environment.Dir("ExternalCache");

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			lock (services)
			{
				if (!services.TryGetValue(name, out var s))
					services[name] = s = name switch
					{
						AlarmService => new Android.App.AlarmManager(),
						NotificationService => new Android.App.NotificationManager(),
						ClipboardService => new ClipboardManager(),
						PrintService => new Android.Print.PrintManager(),
						InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
						ConnectivityService => new Android.Net.ConnectivityManager(),
						WindowService => new Android.Views.WindowManager(),
						_ => null
					};
				return s;
			}
		}

		/// <summary>
		/// This always returns null, unlike Android, which returns the current sticky broadcast
		/// that matches the filter, if there is one.
		/// </summary>
		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { lock (receivers) receivers.Add((receiver, filter)); return null; }
		public void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (receivers) if (receivers.RemoveAll(r => r.receiver == receiver) == 0) throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
		}
		/// <summary>
		/// Registered receivers are matched on the action alone, while Android's IntentFilter also
		/// checks categories, data and type.
		/// </summary>
		public void SendBroadcast(Intent intent)
		{
			var context = this;
			List<BroadcastReceiver> targets;
			if (intent.ComponentType != null) targets = new List<BroadcastReceiver> { (BroadcastReceiver)Activator.CreateInstance(intent.ComponentType) };
			else lock (receivers) targets = receivers.Where(r => r.filter.Actions.Contains(intent.Action)).Select(r => r.receiver).ToList();
			if (targets.Count == 0) Android.Util.Log.Debug("Broadcast", $"{intent} (no receiver)");
			foreach (var r in targets) new Handler().Post(() => r.OnReceive(context, intent));
		}
		/// <summary>
		/// Intents for the app's own activities go to ActivityStarter, and any other intent with an
		/// action is only written to the console, unlike Android, which launches a matching
		/// activity or throws ActivityNotFoundException when none exists.
		/// </summary>
		public virtual void StartActivity(Intent intent)
		{
			if (intent.ComponentType != null && ActivityStarter != null) { ActivityStarter(this, intent); return; }
			if (intent.ComponentType == null && intent.Action == null) throw new ActivityNotFoundException("No Activity found to handle " + intent);
			Console.WriteLine("[outside activity] " + intent);
		}
	}
	public class ContextWrapper : Context { }

	public class ActivityNotFoundException : Exception { public ActivityNotFoundException(string message) : base(message) { } }

	public class Intent : Java.Lang.Object, IParcelable
	{
		public const string ActionView = "android.intent.action.VIEW", ActionSend = "android.intent.action.SEND", ActionMain = "android.intent.action.MAIN",
			ActionGetContent = "android.intent.action.GET_CONTENT", ActionChooser = "android.intent.action.CHOOSER",
			ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE",
			CategoryDefault = "android.intent.category.DEFAULT", CategoryBrowsable = "android.intent.category.BROWSABLE", CategoryLauncher = "android.intent.category.LAUNCHER",
			ExtraText = "android.intent.extra.TEXT", ExtraSubject = "android.intent.extra.SUBJECT", ExtraEmail = "android.intent.extra.EMAIL",
			ExtraStream = "android.intent.extra.STREAM", ExtraTitle = "android.intent.extra.TITLE", ExtraIntent = "android.intent.extra.INTENT";
		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context context, Type type) { ComponentType = type; }
		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; set; }
		public Type ComponentType { get; }
		public ICollection<string> Categories { get; } = new List<string>();
		public Bundle Extras { get; } = new Bundle();
		public Intent SetData(Android.Net.Uri uri) { Data = uri; return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent AddCategory(string category) { Categories.Add(category); return this; }
		public Intent PutExtra(string name, string value) { Extras.PutString(name, value); return this; }
		public Intent PutExtra(string name, string[] value) { Extras.PutStringArray(name, value); return this; }
		public Intent PutExtra(string name, long value) { Extras.PutLong(name, value); return this; }
		public Intent PutExtra(string name, IParcelable value) { Extras.PutParcelable(name, value); return this; }
		public string GetStringExtra(string name) => Extras.Get(name) as string;
		public Java.Lang.Object GetParcelableExtra(string name) => Extras.GetParcelable(name);
		public long GetLongExtra(string name, long def) => Extras.GetLong(name, def);
		public static Intent CreateChooser(Intent target, string title) { var i = new Intent(ActionChooser); i.PutExtra(ExtraIntent, target); i.PutExtra(ExtraTitle, title); return i; }
		public override string ToString()
		{
			if (Action == ActionChooser && Extras.Get(ExtraIntent) is Intent inner) return $"chooser \"{GetStringExtra(ExtraTitle)}\": {inner}";
			var parts = new List<string> { Action ?? ComponentType?.FullName };
			if (Data != null) parts.Add("data=" + Data);
			if (Type != null) parts.Add("type=" + Type);
			foreach (var k in Extras.KeySet()) { var v = Extras.Get(k); parts.Add($"{k}={(v is string[] a ? string.Join(",", a) : v)}"); }
			return string.Join(" ", parts);
		}
	}

	public class IntentFilter : Java.Lang.Object
	{
		public IntentFilter(string action) { Actions.Add(action); }
		internal List<string> Actions { get; } = new List<string>();
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	[AttributeUsage(AttributeTargets.Class)] public sealed class BroadcastReceiverAttribute : Attribute { public bool Enabled { get; set; } public bool Exported { get; set; } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public string DataHost { get; set; }
		public string DataMimeType { get; set; }
		public string DataPathPattern { get; set; }
		public string DataScheme { get; set; }
		public string[] DataSchemes { get; set; }
	}
}

namespace Java.Lang
{
	public class IllegalArgumentException : Exception { public IllegalArgumentException(string message) : base(message) { } }
}

namespace Android.Content
{
	public class ClipData : Java.Lang.Object
	{
		readonly System.Collections.Generic.List<Item> items = new System.Collections.Generic.List<Item>();
		public ClipData(ClipDescription description, Item item) { Description = description; items.Add(item); }
		public ClipDescription Description { get; }
		public int ItemCount => items.Count;
		public Item GetItemAt(int index) => items[index];
		public static ClipData NewPlainText(string label, string text) => new ClipData(new ClipDescription(label, ClipDescription.MimetypeTextPlain), new Item(text));
		public static ClipData NewUri(ContentResolver resolver, string label, Android.Net.Uri uri) => new ClipData(new ClipDescription(label, resolver.GetType(uri) ?? "text/uri-list"), new Item(uri));
		public class Item : Java.Lang.Object
		{
			public Item(string text) { Text = text; }
			public Item(Android.Net.Uri uri) { Uri = uri; }
			public string Text { get; }
			public Android.Net.Uri Uri { get; }
		}
	}
	public class ClipDescription : Java.Lang.Object
	{
		public const string MimetypeTextPlain = "text/plain";
		readonly string mimeType;
		public ClipDescription(string label, string mimeType) { Label = label; this.mimeType = mimeType; }
		public string Label { get; }
		public bool HasMimeType(string mimeType) => mimeType == this.mimeType || mimeType.EndsWith("/*") && this.mimeType.StartsWith(mimeType.TrimEnd('*'));
	}
	public class ClipboardManager : Java.Lang.Object
	{
		public ClipData PrimaryClip { get; set; }
		public bool HasPrimaryClip => PrimaryClip != null;
		public ClipDescription PrimaryClipDescription => PrimaryClip?.Description;
		public string Text
		{
			get => PrimaryClip != null && PrimaryClip.ItemCount > 0 ? PrimaryClip.GetItemAt(0).Text ?? PrimaryClip.GetItemAt(0).Uri?.ToString() : null;
			set => PrimaryClip = ClipData.NewPlainText("text", value);
		}
	}
	// file: and content: uris of this app's own files (FileProvider) are both files in the data folder.
	public class ContentResolver : Java.Lang.Object
	{
		public const string SchemeFile = "file", SchemeContent = "content";
		internal static string FilePath(Android.Net.Uri uri)
		{
			if (uri.Scheme == SchemeFile) return uri.Path;
			if (uri.Scheme == SchemeContent && AndroidX.Core.Content.FileProvider.PathOf(uri) is string p) return p;
			throw new System.IO.FileNotFoundException("No content provider: " + uri);
		}
		public System.IO.Stream OpenInputStream(Android.Net.Uri uri) => System.IO.File.OpenRead(FilePath(uri));
		// The openable columns (name, size) of a file uri.
		public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			var file = new System.IO.FileInfo(FilePath(uri));
			if (!file.Exists) return null;
			var row = new System.Collections.Generic.Dictionary<string, object> { [Android.Provider.OpenableColumns.DisplayName] = file.Name, [Android.Provider.OpenableColumns.Size] = file.Length };
			return new Android.Database.MatrixCursor((projection ?? row.Keys.ToArray()).ToArray(), new[] { row });
		}
		/// <summary>
		/// The type comes from the file extension alone and only these few extensions are known,
		/// unlike Android, which asks the uri's content provider.
		/// </summary>
		public string GetType(Android.Net.Uri uri) => System.IO.Path.GetExtension(uri.Path ?? "").ToLowerInvariant() switch
		{
			".jpg" or ".jpeg" => "image/jpeg", ".png" => "image/png", ".txt" => "text/plain", ".html" => "text/html", _ => null
		};
	}
}

namespace Android.Content.PM
{
	public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
	public enum Permission { Granted = 0, Denied = -1 }
	public class PackageInfo : Java.Lang.Object { public string VersionName { get; set; } }
	public class PackageManager : Java.Lang.Object
	{
		public const string FeatureCamera = "android.hardware.camera";
		/// <summary>
		/// This always gives false, unlike Android, which reports the device's actual features.
		/// </summary>
		public bool HasSystemFeature(string name) => false;
		/// <summary>
		/// The package name and flags are ignored and the versionName of the local manifest is
		/// read, unlike Android, which throws NameNotFoundException for a package that is not
		/// installed.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, int flags) =>
			new PackageInfo { VersionName = (string)System.Xml.Linq.XDocument.Load(Path.Combine(Path.GetDirectoryName(Res.Resources.Folder), "AndroidManifest.xml")).Root
				.Attribute(System.Xml.Linq.XName.Get("versionName", "http://schemas.android.com/apk/res/android")) };
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Android.Graphics.Drawables.Drawable GetDrawable(Android.Content.Context context, int id) => context.GetDrawable(id);
		public static int GetColor(Android.Content.Context context, int id) => context.Resources.GetColor(id);
		// Stand-in addition: the runtime permissions the user allowed (for this run of the app).
		public static readonly HashSet<string> Granted = new HashSet<string>();
		public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission) =>
			Granted.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
	}
	// content://AUTHORITY/files/<path below the data folder>
	public static class FileProvider
	{
		static string Root => System.IO.Path.GetFullPath(Android.OS.Environment.DataFolder);
		public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
		{
			var path = file.AbsolutePath;
			if (!path.StartsWith(Root)) throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + path);
			return Android.Net.Uri.Parse($"content://{authority}/files/" + string.Join("/", path.Substring(Root.Length).TrimStart('/').Split('/').Select(System.Uri.EscapeDataString)));
		}
		internal static string PathOf(Android.Net.Uri uri)
		{
			var p = uri.Path ?? "";
			return p.StartsWith("/files/") ? System.IO.Path.Combine(Root, p.Substring(7)) : null;
		}
	}
}
