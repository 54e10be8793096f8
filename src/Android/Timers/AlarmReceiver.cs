/*
 * Broadcast receiver that runs when a timer's alarm fires. It builds a high-priority alarm
 * notification titled with the timer name, makes sure the notification channel exists on API 26
 * and later, posts the notification, and then deletes the finished timer. Tapping the notification
 * opens the main activity.
 */
using System;

using AndroidX.Core.App;

using Android.App;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Util;

using Paprika.Android.Utils;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Managers;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Android.Timers
{
 [BroadcastReceiver]
 public class AlarmReceiver : BroadcastReceiver
 {
   public static string CHANNEL_ID = "Paprika Timers";

   public override void OnReceive(Context context, Intent intent)
   {
    var name = intent.GetStringExtra("name");
    // A missing id reads as 0. The id also becomes the notification id, so two alarms for the same
    // timer replace each other.
    var id = intent.GetLongExtra("id", 0);

    var builder = new NotificationCompat.Builder(context, CHANNEL_ID);
    builder.SetContentTitle(name);
    builder.SetContentText(Localized.TimesUp);
    builder.SetSmallIcon(Resource.Drawable.ic_timers_bw);
    builder.SetPriority((int)NotificationPriority.High);
    builder.SetCategory("alarm");
    builder.SetVisibility((int)NotificationVisibility.Public);
    builder.SetAutoCancel(true);

    var alarmSound = RingtoneManager.GetDefaultUri(RingtoneType.Alarm);

    if (alarmSound != null)
    {
     builder.SetSound(alarmSound);
    }

    // From API 26 the sound and importance come from the channel rather than the builder, so the
    // channel carries the alarm sound too. Creating a channel that already exists does not change
    // its sound or importance.
    if ((int)Build.VERSION.SdkInt >= 26)
    {
     var notificationChannel = new NotificationChannel(CHANNEL_ID, Localized.Timers, NotificationImportance.High);

     if (alarmSound != null)
     {
      var audioAttributes = new AudioAttributes.Builder()
       .SetUsage(AudioUsageKind.Alarm)
       .SetContentType(AudioContentType.Sonification)
       .Build();

      notificationChannel.SetSound(alarmSound, audioAttributes);
     }

     var manager = context.GetSystemService(Context.NotificationService) as NotificationManager;
     manager.CreateNotificationChannel(notificationChannel);
    }

    var openAppIntent = new Intent(context, typeof(PaprikaActivity));
    var pending = PendingIntent.GetActivity(context, 0, openAppIntent, PendingIntentFlags.Immutable);
    builder.SetContentIntent(pending);

    var notification = builder.Build();
    // Insistent makes the sound repeat until the notification is cancelled or the shade is opened.
    notification.Flags |= NotificationFlags.Insistent;

    var notificationManagerCompat = NotificationManagerCompat.From(context);
    notificationManagerCompat.Notify((int)id, notification);

    var timer = Repository.Timers.FindById(id);

    if (timer != null)
    {
     TimersManager.Shared.DeleteTimer(timer);
    }
   }
  }
 }
