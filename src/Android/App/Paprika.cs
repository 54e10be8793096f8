/*
 * Boots the Android app: when the process starts, it constructs the shared managers, loads
 * ingredient data on a background task, loads settings, starts sync, connects purchases and starts
 * analytics. It also registers itself as a process-wide lifecycle observer, so sync stops when the
 * app goes to the background and resumes when it returns.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using AndroidX.Lifecycle;
using Flurry.Analytics;
using Java.Interop;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Paprika.Android.Billing;
using Paprika.Shared.Database;
using Paprika.Shared.Groceries;
using Paprika.Shared.Ingredients;
using Paprika.Shared.Managers;
using Paprika.Shared.Meals;
using Paprika.Shared.Network;
using Paprika.Shared.Utils;
using System.Threading.Tasks;
using System.Timers;

namespace Paprika.Android.App
{
	using Settings = global::Paprika.Shared.Utils.Settings;
	[Application]
	public class Paprika : global::Android.App.Application, ILifecycleObserver
	{
		/// <summary>
		/// Xamarin.Android needs this constructor to wrap an existing Java object from its JNI
		/// handle.
		/// </summary>
		public Paprika(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership) { }

		public override void OnCreate()
		{
			base.OnCreate();

			AppCenter.Start("YOUR_APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));
			// ProcessLifecycleOwner reports start and stop for the process as a whole, not for
			// each activity.
			ProcessLifecycleOwner.Get().Lifecycle.AddObserver(this);

			// Force all shared items to instantiate
			var db = DatabaseManager.Shared;
			var grocery = GroceryManager.Shared;
			var meal = MealManager.Shared;
			var timers = TimersManager.Shared;

			// Lazy init, may be slow due to IO operations.
			var init = Task.Run(() =>
			{
				var corpus = IngredientCorpus.Shared;
				var tagger = IngredientTagger.Shared;
			});

			// Load settings
			Settings.Initialize();

			// This could take a while.
			SyncManager.Shared.Activate(true);

			// Start listening for purchases.
			PurchaseManager.Shared.Connect(global::Android.App.Application.Context);

			// Flurry analytics.
			FlurryAgent.Init(this, "YOUR_FLURRY_API_KEY");
		}

		/// <summary>
		/// Export makes the method visible to Java so the lifecycle library can call it.
		/// </summary>
		[Export]
		[Lifecycle.Event.OnStop]
		public void OnEnterBackground()
		{
			Log.Debug("Entering background...");
			SyncManager.Shared.Stop();
		}

		[Export]
		[Lifecycle.Event.OnStart]
		public void OnEnterForeground()
		{
			Log.Debug("Entering foreground...");
			// Passes false, while startup passes true.
			SyncManager.Shared.Activate(false);
		}

		public override void OnTrimMemory(TrimMemory level)
		{
			base.OnTrimMemory(level);

			Log.Debug($"Paprika.OnTrimMemory called. Level {level}");


			// try not to do this.
			System.GC.Collect();
		}
	}
}
