// Stand-in for Mono.Android's Android.Net: Uri keeps its string; the network is always the machine's own.
using System;

namespace Android.Net
{
	public class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		readonly string text;
		Uri(string text) { this.text = text; }
		public static Uri Parse(string uriString) => uriString == null ? null : new Uri(uriString);
		public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
		System.Uri Parsed => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? u : null;
		public string Scheme => System.Text.RegularExpressions.Regex.Match(text, "^([a-zA-Z][a-zA-Z0-9+.-]*):") is { Success: true } m ? m.Groups[1].Value : null;
		public string Path => Parsed != null ? System.Uri.UnescapeDataString(Parsed.AbsolutePath) : text;
		public string LastPathSegment { get { var p = Path?.TrimEnd('/'); return string.IsNullOrEmpty(p) ? null : p.Substring(p.LastIndexOf('/') + 1); } }
		public override string ToString() => text;
		public override bool Equals(object o) => o is Uri u && u.text == text;
		public override int GetHashCode() => text.GetHashCode();
	}

	public class NetworkInfo : Java.Lang.Object
	{
		/// <summary>
		/// Always reports a connected Wi-Fi network in this stub, unlike Android, where NetworkInfo
		/// reflects the device's actual connection.
		/// </summary>
		public bool IsConnected => true;
		public ConnectivityType Type => ConnectivityType.Wifi;
	}
	public enum ConnectivityType { Mobile = 0, Wifi = 1 }
	public class ConnectivityManager : Java.Lang.Object
	{
		public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";
		public NetworkInfo ActiveNetworkInfo { get; } = new NetworkInfo();
	}
}
