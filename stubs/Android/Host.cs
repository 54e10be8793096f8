// Stand-in addition (no Mono.Android type): the phone's own part. It starts the app as Android does (the [Application]
// class, then the MainLauncher activity with a MAIN intent), hands later intents to the running activity, runs the main
// thread's queue and the alarms the clock has passed, and answers a pending pick. The start program (stubs/Device) and
// tests drive the app through it.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidX.Lifecycle;

namespace Android.App
{
	public static class Host
	{
		public static Application Application { get; private set; }
		// The activity on screen.
		public static Activity Activity { get; private set; }

		public static Activity Start(Assembly app)
		{
			var types = app.GetTypes();
			Application = (Application)Activator.CreateInstance(types.First(t => t.IsDefined(typeof(ApplicationAttribute))), IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
			Application.OnCreate();
			idleThreads = BusyThreads();
			Context.ActivityStarter = (context, intent) => Launch(intent.ComponentType, intent);
			var main = types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			return Launch(main, new Intent(Intent.ActionMain));
		}

		// The app's activity is singleTask: an intent for the running one arrives through OnNewIntent.
		static Activity Launch(Type type, Intent intent)
		{
			if (Activity?.GetType() == type && !Activity.IsFinishing)
			{
				Activity.PerformPause(); Activity.PerformNewIntent(intent); Activity.PerformResume();
				return Activity;
			}
			var a = Activity = (Activity)Activator.CreateInstance(type);
			a.Intent = intent;
			a.PerformCreate(null);
			a.PerformStart();
			ProcessLifecycleOwner.MoveToForeground();
			(a as AndroidX.Fragment.App.FragmentActivity)?.SupportFragmentManager.ExecutePendingTransactions();
			a.PerformResume();
			return a;
		}

		// The user leaves the app (or it finished): pause, stop (the app goes to the background), destroy.
		public static void Stop()
		{
			var a = Activity; if (a == null) return;
			a.PerformPause(); a.PerformStop(); ProcessLifecycleOwner.MoveToBackground(); a.PerformDestroy();
			Activity = null;
		}

		// Runs queued work and due alarms for at least `millis`, then until nothing new came for `quietMillis`
		// and no background task waits or runs (work they post when they finish), at most 20 s longer.
		public static void Run(int millis = 0, int quietMillis = 300)
		{
			var alarms = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
			var start = DateTime.UtcNow; var last = start;
			while (true)
			{
				if (Looper.MainLooper.RunUntilIdle() + alarms.FireDue(DateTimeOffset.Now) + ThreadPool.PendingWorkItemCount + Math.Max(0, BusyThreads() - idleThreads) > 0) last = DateTime.UtcNow;
				var now = DateTime.UtcNow;
				if ((now - start).TotalMilliseconds >= millis && ((now - last).TotalMilliseconds >= quietMillis || (now - start).TotalMilliseconds >= millis + 20000)) return;
				Thread.Sleep(10);
			}
		}

		// Thread pool threads at work; those busy when the app started (the caller's own among them) are not the app's.
		static int idleThreads;
		static int BusyThreads()
		{
			ThreadPool.GetMaxThreads(out var max, out _); ThreadPool.GetAvailableThreads(out var free, out _);
			return max - free;
		}

		// The user answers the pending request for a picture or file with `path` (null: cancels it). A camera request names
		// the file to write (MediaStore.ExtraOutput); a picker gets the file's uri back.
		public static void Pick(string path)
		{
			var a = Activity;
			var output = a.PendingRequest?.Extras.GetParcelable(Provider.MediaStore.ExtraOutput) as Net.Uri;
			if (path == null) a.DeliverResult(Result.Canceled, null);
			else if (output != null) { System.IO.File.Copy(path, ContentResolver.FilePath(output), true); a.DeliverResult(Result.Ok, null); }
			else a.DeliverResult(Result.Ok, new Intent().SetData(Net.Uri.FromFile(new Java.IO.File(System.IO.Path.GetFullPath(path)))));
		}

		// Back closes an open context menu.
		public static void CloseContextMenu() => Views.ContextMenuBuilder.Open = null;
	}
}
