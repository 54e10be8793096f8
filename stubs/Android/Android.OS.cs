// Stand-in for Mono.Android's Android.OS: Bundle is a dictionary; the main looper is a queue the start program runs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	public interface IParcelable { }
	public interface IBinder { }
	public class Bundle : Java.Lang.Object, IParcelable
	{
		readonly Dictionary<string, object> map = new Dictionary<string, object>();
		public Bundle() { }
		public ICollection<string> KeySet() => map.Keys;
		public bool ContainsKey(string key) => map.ContainsKey(key);
		public void Remove(string key) => map.Remove(key);
		public object Get(string key) => map.TryGetValue(key, out var v) ? v : null;
		T Get<T>(string key, T def) => map.TryGetValue(key, out var v) && v is T t ? t : def;
		public void PutString(string key, string value) => map[key] = value;
		public void PutInt(string key, int value) => map[key] = value;
		public void PutLong(string key, long value) => map[key] = value;
		public void PutBoolean(string key, bool value) => map[key] = value;
		public void PutDouble(string key, double value) => map[key] = value;
		public void PutLongArray(string key, long[] value) => map[key] = value;
		public void PutBooleanArray(string key, bool[] value) => map[key] = value;
		public void PutStringArray(string key, string[] value) => map[key] = value;
		public void PutParcelable(string key, IParcelable value) => map[key] = value;
		public string GetString(string key) => Get<string>(key, null);
		public int GetInt(string key, int def = 0) => Get(key, def);
		public long GetLong(string key, long def = 0) => Get(key, def);
		public bool GetBoolean(string key, bool def = false) => Get(key, def);
		public double GetDouble(string key, double def = 0) => Get(key, def);
		public long[] GetLongArray(string key) => Get<long[]>(key, null);
		public bool[] GetBooleanArray(string key) => Get<bool[]>(key, null);
		public string[] GetStringArray(string key) => Get<string[]>(key, null);
		public Java.Lang.Object GetParcelable(string key) => Get<Java.Lang.Object>(key, null);
	}

	public enum BuildVersionCodes { M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33 }
	public static class Build
	{
		public static string Model => "Stand-in";
		public static string Manufacturer => "Stand-in";
		public static class VERSION
		{
			/// <summary>
			/// Fixed at API level 33 (release "13") in this stub, unlike Android, which reports the
			/// running device's own version.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
			public static string Release => "13";
		}
	}

	public static class Environment
	{
		public const string DirectoryDownloads = "Download";
		public const string DirectoryPictures = "Pictures";
		/// <summary>
		/// The folder lies under the data folder as External/&lt;type&gt; and is created at once in
		/// this stub, unlike Android, whose shared-storage directory may not exist yet.
		/// </summary>
		public static Java.IO.File GetExternalStoragePublicDirectory(string type) => Dir(System.IO.Path.Combine("External", type));
		// The app's data folder (the code's own choice, SpecialFolder.Personal), made when missing.
		internal static string DataFolder => System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal, System.Environment.SpecialFolderOption.Create);
		internal static Java.IO.File Dir(string sub)
		{
			var path = System.IO.Path.Combine(DataFolder, sub);
			System.IO.Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}
	}

	public class Message : Java.Lang.Object { }

	// The main thread's queue. Stand-in addition: RunUntilIdle() (the start program or a test runs queued work).
	public class Looper : Java.Lang.Object
	{
		public static Looper MainLooper { get; } = new Looper();
		internal Thread Thread;
		readonly object gate = new object();
		readonly List<(DateTime due, long seq, Action action)> queue = new List<(DateTime, long, Action)>();
		long seq;
		public static Looper MyLooper() => MainLooper.Thread == null || MainLooper.Thread == Thread.CurrentThread ? MainLooper : null;
		public void MarkMainThread() => Thread = Thread.CurrentThread;
		internal void Enqueue(Action action, long delayMillis)
		{
			lock (gate) queue.Add((DateTime.UtcNow.AddMilliseconds(delayMillis), seq++, action));
		}
		public bool HasDueWork { get { lock (gate) return queue.Exists(q => q.due <= DateTime.UtcNow); } }
		public int RunUntilIdle()
		{
			int count = 0;
			while (true)
			{
				Action next = null;
				lock (gate)
				{
					int best = -1;
					var now = DateTime.UtcNow;
					for (int i = 0; i < queue.Count; i++)
						if (queue[i].due <= now && (best < 0 || queue[i].seq < queue[best].seq)) best = i;
					if (best < 0) return count;
					next = queue[best].action;
					queue.RemoveAt(best);
				}
				next();
				count++;
			}
		}
	}

	public class Handler : Java.Lang.Object
	{
		public Handler() { }
		/// <summary>
		/// The looper argument is ignored, so every post goes to the main looper in this stub,
		/// unlike Android, which queues work on the looper given.
		/// </summary>
		public Handler(Looper looper) { }
		public bool Post(Action action) { Looper.MainLooper.Enqueue(action, 0); return true; }
		public bool PostDelayed(Action action, long delayMillis) { Looper.MainLooper.Enqueue(action, delayMillis); return true; }
	}
}
