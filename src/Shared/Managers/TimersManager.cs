/*
 * Keeps the recipe timers in memory and drives them. It loads them once, after deleting expired
 * ones, and watches the collection for changes. Each lifecycle method updates the timer's fields,
 * saves it and broadcasts an EntityUpdated message. It then schedules or cancels an exact Android
 * alarm whose PendingIntent is keyed by timer Id. While any timer is running, a half-second
 * background timer raises TimerTick on the main thread.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.OS;
using Paprika.Android.Timers;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Managers;

class TimersManager
{
    /// <summary>
    /// ExecutionAndPublication makes sure only one instance is built, even when several threads
    /// access it first at the same time.
    /// </summary>
    static readonly Lazy<TimersManager> _Shared = new Lazy<TimersManager>(() => new TimersManager(), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
    public static TimersManager Shared => _Shared.Value;

    public FetchedCollection<RecipeTimer> Timers { get; private set; }
    public event EventHandler TimerTick;
    System.Threading.Timer SystemTimer;

    /// <summary>
    /// Timers must be loaded before UpdateSystemTimer runs, because that method reads the
    /// collection.
    /// </summary>
    TimersManager()
    {
        LoadTimers();
        UpdateSystemTimer();
    }

    void LoadTimers()
    {
        Repository.Timers.DeleteExpiredTimers();
        var query = new TimerQuery();
        var items = Repository.Timers.FetchTimers(query);
        Timers = new FetchedCollection<RecipeTimer>(query);
        Timers.ProcessResults(items);
        Timers.Subscribe();
        // Each change the collection reports re-checks whether the tick timer should be running.
        Timers.CollectionChanged += TimersCollectionChanged;
    }

    public RecipeTimer GetNextFinishingTimer()
    {
        // OrderBy ascending on TimeLeft returns the running timer closest to finishing.
        return Timers?.Cast<RecipeTimer>().Where(o => o.IsRunning).OrderBy(o => o.TimeLeft).FirstOrDefault();
    }

    void TimersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        UpdateSystemTimer();
    }

    void SystemTimerFired(object state)
    {
        // The System.Threading.Timer callback runs on a thread-pool thread, so the event is raised
        // through the main-thread dispatcher.
        Dispatcher.Main(() => TimerTick?.Invoke(this, new EventArgs()));
    }

    public RecipeTimer CreateTimer(string name, double time)
    {
        var timer = new RecipeTimer();
        timer.Name = name;
        timer.TotalTime = time;
        timer.CompletionDate = DateTime.Now.AddSeconds(timer.TimeLeft);

        Repository.Timers.Save(timer);
        Messenger.Shared.Send(new EntityUpdated(timer, ChangeType.Add), typeof(RecipeTimer));

        ScheduleTimer(timer);

        return timer;
    }

    /// <summary>
    /// Pausing stores the remaining seconds in CurrentTime and clears CompletionDate. ResumeTimer
    /// reverses this: it sets a new CompletionDate from TimeLeft, then clears CurrentTime.
    /// </summary>
    public void PauseTimer(RecipeTimer timer)
    {
        timer.CurrentTime = timer.TimeLeft;
        timer.CompletionDate = null;
        Repository.Timers.Save(timer);
        Messenger.Shared.Send(new EntityUpdated(timer, ChangeType.Update), typeof(RecipeTimer));

        UnscheduleTimer(timer);
    }

    public void ResumeTimer(RecipeTimer timer)
    {
        timer.CompletionDate = DateTime.Now.AddSeconds(timer.TimeLeft);
        timer.CurrentTime = null;
        Repository.Timers.Save(timer);
        Messenger.Shared.Send(new EntityUpdated(timer, ChangeType.Update), typeof(RecipeTimer));

        ScheduleTimer(timer);
    }

    public void ResetTimer(RecipeTimer timer)
    {
        timer.CurrentTime = timer.TotalTime;
        timer.CompletionDate = null;
        Repository.Timers.Save(timer);
        Messenger.Shared.Send(new EntityUpdated(timer, ChangeType.Update), typeof(RecipeTimer));

        UnscheduleTimer(timer);
    }
    public void UpdateTimer(RecipeTimer timer, string name, double time)
    {
        timer.Name = name;
        timer.TotalTime = time;
        timer.CurrentTime = null;
        timer.CompletionDate = null;
        Repository.Timers.Save(timer);
        Messenger.Shared.Send(new EntityUpdated(timer, ChangeType.Update), typeof(RecipeTimer));

        UnscheduleTimer(timer);
    }

    /// <summary>
    /// The alarm is cancelled only when unschedule is true; otherwise any pending alarm for this Id
    /// stays registered.
    /// </summary>
    public void DeleteTimer(RecipeTimer timer, bool unschedule = false)
    {
        Repository.Timers.Delete(timer);

        Messenger.Shared.Send(new EntityUpdated(timer, ChangeType.Remove), typeof(RecipeTimer));

        if (unschedule)
            UnscheduleTimer(timer);
    }

    /// <summary>
    /// CompletionDate must be set before this is called, since its Value is read. On Android 12 and
    /// later, if exact alarms are not permitted, the method returns without scheduling anything,
    /// although the caller has already saved the timer as running.
    /// </summary>
    public void ScheduleTimer(RecipeTimer timer)
    {
        var context = global::Android.App.Application.Context;
        var pendingIntent = GetPendingIntent(timer);
        // The local completion time is converted to Unix milliseconds, the wall-clock time that
        // RtcWakeup alarms expect.
        var triggerTime = new DateTimeOffset(timer.CompletionDate.Value).ToUnixTimeMilliseconds();
        var alarmManager = (context.GetSystemService(Context.AlarmService) as global::Android.App.AlarmManager);

        if ((int)Build.VERSION.SdkInt >= 31) // 31 is Android_12
        {
            var canSchedule = alarmManager.CanScheduleExactAlarms();
            if (!canSchedule)
                return;
        }

        alarmManager.SetExactAndAllowWhileIdle(global::Android.App.AlarmType.RtcWakeup, triggerTime, pendingIntent);
    }

    public void UnscheduleTimer(RecipeTimer timer)
    {
        var context = global::Android.App.Application.Context;
        var pendingIntent = GetPendingIntent(timer);
        var alarmManager = (context.GetSystemService(Context.AlarmService) as global::Android.App.AlarmManager);

        alarmManager.Cancel(pendingIntent);
    }

    /// <summary>
    /// Request code and target class are the same on every call for a given timer Id, so the intent
    /// built for cancelling matches the one used when scheduling. UpdateCurrent replaces the extras
    /// of an existing intent.
    /// </summary>
    public global::Android.App.PendingIntent GetPendingIntent(RecipeTimer timer)
    {
        var context = global::Android.App.Application.Context;
        var intent = new Intent(context, typeof(AlarmReceiver));
        intent.PutExtra("name", timer.DisplayName);
        intent.PutExtra("recipe_uid", timer.RecipeUid);
        intent.PutExtra("id", timer.Id); // Unique identifier for each timer
        return global::Android.App.PendingIntent.GetBroadcast(context, (int)timer.Id, intent,
            global::Android.App.PendingIntentFlags.UpdateCurrent | global::Android.App.PendingIntentFlags.Immutable);
    }

    void UpdateSystemTimer()
    {
        var hasRunningTimers = Timers.Any(o => ((RecipeTimer)o).IsRunning);

        if (hasRunningTimers && SystemTimer == null)
        {
            // Starts at once and fires every 500 ms. The null checks keep it from being created
            // twice, and it is disposed as soon as no timer is running.
            SystemTimer = new System.Threading.Timer(SystemTimerFired, null, 0, 500);
        }
        else if (!hasRunningTimers && SystemTimer != null)
        {
            SystemTimer.Dispose();
            SystemTimer = null;
        }
    }
}
