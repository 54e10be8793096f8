// Stand-in for Mono.Android's Android.App (application, alarms, notifications): plain in-process behaviour.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
	public class Application : ContextWrapper
	{
		static Context context;
		// The running application; a plain default context when no application object was made (tests).
		public static Context Context { get { lock (typeof(Application)) return context ??= new ContextWrapper(); } }
		// Made on the main thread, as on the phone: that thread runs the main looper's queue.
		public Application() { lock (typeof(Application)) context = this; Android.OS.Looper.MainLooper.MarkMainThread(); }
		public Application(IntPtr javaReference, JniHandleOwnership transfer) : this() { }
		public virtual void OnCreate() { }
		public virtual void OnTrimMemory(TrimMemory level) { }
	}
	[AttributeUsage(AttributeTargets.Class)] public sealed class ApplicationAttribute : Attribute { }

	public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }
	[Flags] public enum PendingIntentFlags { UpdateCurrent = 0x8000000, CancelCurrent = 0x10000000, Immutable = 0x4000000, OneShot = 0x40000000 }

	public class PendingIntent : Java.Lang.Object
	{
		readonly Context context; readonly bool activity; readonly int requestCode;
		public Intent Intent { get; }
		PendingIntent(Context context, bool activity, int requestCode, Intent intent) { this.context = context; this.activity = activity; this.requestCode = requestCode; Intent = intent; }
		/// <summary>
		/// The flags are ignored, and each call makes a new object. On Android, UpdateCurrent and
		/// CancelCurrent decide how an existing matching pending intent is reused or replaced, and
		/// Immutable fixes its intent.
		/// </summary>
		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, false, requestCode, intent);
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, true, requestCode, intent);
		public void Send() { if (activity) context.StartActivity(Intent); else context.SendBroadcast(Intent); }
		// Two pending intents are the same when kind, request code and the intent's action, data and target agree.
		public override bool Equals(object o) => o is PendingIntent p && p.activity == activity && p.requestCode == requestCode
			&& p.Intent.Action == Intent.Action && Equals(p.Intent.Data, Intent.Data) && p.Intent.ComponentType == Intent.ComponentType;
		public override int GetHashCode() => HashCode.Combine(activity, requestCode, Intent.Action, Intent.ComponentType);
	}

	public class AlarmManager : Java.Lang.Object
	{
		readonly List<(long at, PendingIntent operation)> alarms = new List<(long, PendingIntent)>();
		/// <summary>
		/// Always true here. On Android 12 and later this depends on whether the app has been
		/// granted exact-alarm permission.
		/// </summary>
		public bool CanScheduleExactAlarms() => true;
		/// <summary>
		/// The alarm type is ignored, and FireDue compares triggerAtMillis with wall-clock Unix
		/// milliseconds. On Android the ElapsedRealtime types count from boot instead.
		/// </summary>
		public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation)
		{
			lock (alarms) { alarms.RemoveAll(a => a.operation.Equals(operation)); alarms.Add((triggerAtMillis, operation)); }
		}
		public void Cancel(PendingIntent operation) { lock (alarms) alarms.RemoveAll(a => a.operation.Equals(operation)); }
		// Stand-in addition: firing the alarms the clock has passed (the start program's clock).
		public int FireDue(DateTimeOffset now)
		{
			List<PendingIntent> due;
			lock (alarms)
			{
				due = alarms.Where(a => a.at <= now.ToUnixTimeMilliseconds()).OrderBy(a => a.at).Select(a => a.operation).ToList();
				alarms.RemoveAll(a => due.Contains(a.operation));
			}
			due.ForEach(p => p.Send());
			return due.Count;
		}
	}

	public enum NotificationImportance { Default = 3, High = 4 }
	public enum NotificationPriority { Default = 0, High = 1 }
	public enum NotificationVisibility { Private = 0, Public = 1 }
	[Flags] public enum NotificationFlags { Insistent = 4, AutoCancel = 16 }
	public class Notification : Java.Lang.Object
	{
		public NotificationFlags Flags { get; set; }
		public string ChannelId { get; set; }
		public string Title { get; set; }
		public string Text { get; set; }
		public PendingIntent ContentIntent { get; set; }
	}
	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
		public Android.Net.Uri Sound { get; private set; }
		public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) => Sound = sound;
	}
	public class NotificationManager : Java.Lang.Object
	{
		public Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();
		public Dictionary<int, Notification> Active { get; } = new Dictionary<int, Notification>();
		public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;
		public void Notify(int id, Notification notification)
		{
			Active[id] = notification;
			Console.WriteLine($"[notification {id}] {notification.Title}: {notification.Text}");
		}
	}
}

namespace Android.Content
{
	public enum TrimMemory { RunningModerate = 5, RunningLow = 10, RunningCritical = 15, UiHidden = 20, Background = 40, Complete = 80 }
}

namespace Android.Media
{
	public class AudioAttributes : Java.Lang.Object
	{
		public AudioUsageKind Usage { get; private set; }
		public AudioContentType ContentType { get; private set; }
		public class Builder : Java.Lang.Object
		{
			readonly AudioAttributes a = new AudioAttributes();
			public Builder SetUsage(AudioUsageKind usage) { a.Usage = usage; return this; }
			public Builder SetContentType(AudioContentType type) { a.ContentType = type; return this; }
			public AudioAttributes Build() => a;
		}
	}
	public enum AudioUsageKind { Alarm = 4 }
	public enum AudioContentType { Sonification = 4 }
	public enum RingtoneType { Alarm = 4 }
	public static class RingtoneManager { public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/alarm_alert"); }
}

namespace AndroidX.Core.App
{
	public class NotificationCompat : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			readonly Android.App.Notification n = new Android.App.Notification();
			public Builder(Context context, string channelId) { n.ChannelId = channelId; }
			public Builder SetContentTitle(string title) { n.Title = title; return this; }
			public Builder SetContentText(string text) { n.Text = text; return this; }
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetPriority(int priority) => this;
			public Builder SetCategory(string category) => this;
			public Builder SetVisibility(int visibility) => this;
			public Builder SetAutoCancel(bool autoCancel) { if (autoCancel) n.Flags |= Android.App.NotificationFlags.AutoCancel; return this; }
			public Builder SetSound(Android.Net.Uri sound) => this;
			public Builder SetContentIntent(Android.App.PendingIntent intent) { n.ContentIntent = intent; return this; }
			public Android.App.Notification Build() => n;
		}
	}
	public class NotificationManagerCompat : Java.Lang.Object
	{
		readonly Android.App.NotificationManager manager;
		NotificationManagerCompat(Context context) { manager = (Android.App.NotificationManager)context.GetSystemService(Context.NotificationService); }
		public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat(context);
		public void Notify(int id, Android.App.Notification notification) => manager.Notify(id, notification);
	}
}
