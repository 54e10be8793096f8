using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Paprika.Android;
using Paprika.Android.Timers;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;
using Xunit;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace App.Tests
{
	// Cooking timers: TimerFragment (opened as a recipe's timer link opens it), EditTimerFragment, the drawer's countdown
	// and the alarm that TimersManager schedules.
	public class TimerScreenTests : IDisposable
	{
		readonly FragmentActivity activity;
		readonly string name = "Eggs " + Guid.NewGuid().ToString("N");

		public TimerScreenTests()
		{
			activity = (FragmentActivity)Host.Start(typeof(Resource).Assembly);
			Host.Run();
		}

		public void Dispose() => Host.Stop();

		RecipeTimer Stored => Repository.Timers.FetchTimers(new TimerQuery()).FirstOrDefault(t => t.Name == name);

		View Open(double seconds)
		{
			new TimerFragment(name, seconds).Show(activity.SupportFragmentManager, "timer");
			Host.Run();
			return ((AlertDialog)Dialog.Open.Last()).View;
		}

		static string Press(View timer, int id)
		{
			timer.FindViewById<Button>(id).PerformClick();
			Host.Run();
			return timer.FindViewById<Button>(Resource.Id.startResumeButton).Text;
		}

		// The first Start asks for the notification permission (once per run of the app); Start after Allow starts.
		static void Start(View timer)
		{
			Press(timer, Resource.Id.startResumeButton);
			if (Dialog.Open.LastOrDefault() is AlertDialog ask && ask.Title.Contains(Android.Manifest.Permission.PostNotifications))
			{
				ask.GetButton(-1).PerformClick();
				Host.Run();
				Press(timer, Resource.Id.startResumeButton);
			}
		}

		// Start, pause and resume; the running timer counts down in the drawer, then its alarm posts the
		// notification and deletes the timer, which closes its screen.
		[Fact]
		public void TimerRunsPausesResumesAndRingsWhenDue()
		{
			var timer = Open(3);
			Start(timer);
			Assert.True(Stored.IsRunning);
			var drawer = activity.FindViewById<Google.Android.Material.Navigation.NavigationView>(Resource.Id.NavigationView);
			activity.FindViewById<AndroidX.DrawerLayout.Widget.DrawerLayout>(Resource.Id.DrawerLayout).OpenDrawer((int)GravityFlags.Left);
			Host.Run(600);
			var row = drawer.Menu.FindItem(Resource.Id.timers_menu).SubMenu.FindItem((int)Stored.Id);
			Assert.Equal(name, row.TitleFormatted);
			Assert.Matches(@"^0:0[123]$", ((TextView)row.ActionView).Text);

			Assert.Equal("Resume", Press(timer, Resource.Id.startResumeButton));
			Assert.False(Stored.IsRunning);
			Assert.Equal("Pause", Press(timer, Resource.Id.startResumeButton));
			Assert.True(Stored.IsRunning);

			Host.Run(3500);
			var notifications = (NotificationManager)activity.GetSystemService(Context.NotificationService);
			Assert.Contains(notifications.Active.Values, n => n.Title == name);
			Assert.Null(Stored);
			Assert.DoesNotContain(Dialog.Open, d => d.IsShowing && d.Window.DecorView.FindViewById<TextView>(Resource.Id.nameText)?.Text == name);
		}

		// The edit dialog's Save makes the timer (running, with the picked length); Reset stops it at its full length;
		// Delete in the dialog removes it and closes the timer's screen.
		[Fact]
		public void EditCreatesResetsAndDeletesTheTimer()
		{
			var timer = Open(90);
			var screen = (TimerFragment)activity.SupportFragmentManager.FindFragmentByTag("timer");
			Toolbar bar = timer.FindViewById<Toolbar>(Resource.Id.toolbar);
			bar.PerformMenuItemClick(bar.Menu.FindItem(Resource.Id.editMenuItem));
			Host.Run();
			var edit = (AlertDialog)Dialog.Open.Last();
			Assert.Equal("1 min", edit.View.FindViewById<NumberPicker>(Resource.Id.minutesPicker).DisplayedValue);
			edit.View.FindViewById<NumberPicker>(Resource.Id.secondsPicker).PickValue(5);
			edit.GetButton(-1).PerformClick();
			Host.Run();
			Assert.Equal(65, Stored.TotalTime);
			Assert.True(Stored.IsRunning);

			Assert.Equal("Resume", Press(timer, Resource.Id.resetButton));
			Assert.Equal("1:05", timer.FindViewById<TextView>(Resource.Id.timeText).Text);
			Assert.False(Stored.IsRunning);

			bar.PerformMenuItemClick(bar.Menu.FindItem(Resource.Id.editMenuItem));
			Host.Run();
			((AlertDialog)Dialog.Open.Last()).GetButton(-3).PerformClick();
			Host.Run();
			Assert.Null(Stored);
			Assert.False(screen.IsAdded);

			// A timer of a day and more keeps its whole hours in the picker.
			bar = Open(30 * 3600).FindViewById<Toolbar>(Resource.Id.toolbar);
			bar.PerformMenuItemClick(bar.Menu.FindItem(Resource.Id.editMenuItem));
			Host.Run();
			((AlertDialog)Dialog.Open.Last()).GetButton(-1).PerformClick();
			Host.Run();
			Assert.Equal(30 * 3600, Stored.TotalTime);
			bar.PerformMenuItemClick(bar.Menu.FindItem(Resource.Id.editMenuItem));
			Host.Run();
			((AlertDialog)Dialog.Open.Last()).GetButton(-3).PerformClick();
			Host.Run();
		}

		// A timer of zero length is due at once: starting it rings and deletes it.
		[Fact]
		public void ZeroLengthTimerRingsAtOnce()
		{
			Start(Open(0));
			Host.Run(100);
			var notifications = (NotificationManager)activity.GetSystemService(Context.NotificationService);
			Assert.Contains(notifications.Active.Values, n => n.Title == name);
			Assert.Null(Stored);
		}

		// Without the notification permission nothing starts and the refusal is explained.
		[Fact]
		public void RefusedNotificationsKeepTheTimerFromStarting()
		{
			AndroidX.Core.Content.ContextCompat.Granted.Clear();
			var timer = Open(30);
			Press(timer, Resource.Id.startResumeButton);
			((AlertDialog)Dialog.Open.Last()).GetButton(-2).PerformClick();
			Host.Run();
			Assert.Null(Stored);
			Assert.Equal("Start", timer.FindViewById<Button>(Resource.Id.startResumeButton).Text);
			Assert.Equal(activity.GetString(Resource.String.TimerNotificationsDenied), Toast.Last.Text);
		}
	}
}
