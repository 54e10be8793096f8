// Stand-in for Mono.Android's Android.Util: logcat goes to stderr.
using System;

namespace Android.Util
{
	public static class Log
	{
		/// <summary>
		/// Writes to standard error and always returns 0, unlike Android, which writes to logcat
		/// and returns the number of bytes written.
		/// </summary>
		static int Write(char level, string tag, string msg) { Console.Error.WriteLine($"{level}/{tag}: {msg}"); return 0; }
		public static int Debug(string tag, string msg) => Write('D', tag, msg);
		public static int Info(string tag, string msg) => Write('I', tag, msg);
		public static int Warn(string tag, string msg) => Write('W', tag, msg);
		public static int Error(string tag, string msg) => Write('E', tag, msg);
	}
	public interface IAttributeSet
	{
		string GetAttributeValue(string ns, string name);
	}
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = 1080;
		public int HeightPixels { get; set; } = 2340;
		public float Density { get; set; } = 2.75f;
		public float ScaledDensity { get; set; } = 2.75f;
		public int DensityDpi { get; set; } = 440;
		public void SetTo(DisplayMetrics o) { WidthPixels = o.WidthPixels; HeightPixels = o.HeightPixels; Density = o.Density; ScaledDensity = o.ScaledDensity; DensityDpi = o.DensityDpi; }
	}
	public class TypedValue : Java.Lang.Object
	{
		public int ResourceId { get; set; }
	}
}
