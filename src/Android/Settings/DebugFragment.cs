/*
 * Debug settings screen whose preferences each run one developer action: resetting the trial,
 * removing the purchase, forcing garbage collection, throwing an exception, or starting an HTTP
 * query on a background task. Preferences are read and written through a SettingsDataStore, and
 * handlers are attached by preference key after the XML is loaded.
 */
using Android.OS;
using AndroidX.Preference;
using Android.Views;
using Android.Widget;
using Paprika.Android.Billing;
using Paprika.Android.Extensions;
using Paprika.Android.Messages;
using Paprika.Shared.Utils;
using Java.Lang;
using System;
using System.Threading.Tasks;

namespace Paprika.Android.Settings
{
 public partial class DebugFragment : BaseSettingsFragment
 {
  public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
  {
   // Set before the XML is loaded so the loaded preferences pick up this store.
   PreferenceManager.PreferenceDataStore = new SettingsDataStore();

   SetPreferencesFromResource(Resource.Xml.DebugPreferences, rootKey);

   FindPreference("ResetTrial").PreferenceClick += ResetTrialClicked;
   FindPreference("RemovePurchase").PreferenceClick += RemovePurchaseClicked;
   FindPreference("RunGC").PreferenceClick += RunGcClicked;
   FindPreference("ThrowException").PreferenceClick += ThrowExceptionClicked;
   FindPreference("TestHTTPClientException").PreferenceClick += TestHttpClientClicked;
  }

  public override void OnViewCreated(View view, Bundle savedInstanceState)
  {
   base.OnViewCreated(view, savedInstanceState);

   // Uses the toolbar without a null check, so the debug layout must contain the toolbar the base
   // class looks up.
   toolbar.Title = "Debug";
   toolbar.SetNavigationIcon(Resource.Drawable.ic_back_arrow);
  }

  async void ResetTrialClicked(object sender, Preference.PreferenceClickEventArgs e)
  {
   try
   {
    // This is async void, so a failure cannot reach the caller; it is caught and logged here, and
    // the toast shows only on success.
    await PurchaseManager.Shared.ResetTrial();
    Toast.MakeText(Context, "Trial reset.", ToastLength.Short).Show();
   }
   catch (System.Exception ex)
   {
    Log.Error($"Could not reset trial. Error: {ex}");
   }
  }

  void RemovePurchaseClicked(object sender, Preference.PreferenceClickEventArgs e)
  {
   if (PurchaseManager.Shared.RemovePurchase())
   {
    Toast.MakeText(Context, "Purchase removed.", ToastLength.Short).Show();
   }
  }

  void RunGcClicked(object sender, Preference.PreferenceClickEventArgs e)
  {
   // Collects both the .NET heap and the Java heap, since the app holds objects in both runtimes.
   System.GC.Collect();
   JavaSystem.Gc();

   Toast.MakeText(Context, "Garbage collected.", ToastLength.Short).Show();
  }

  void ThrowExceptionClicked(object sender, Preference.PreferenceClickEventArgs e)
  {
   throw new System.Exception("Forcing an exception.");
  }

  void TestHttpClientClicked(object sender, Preference.PreferenceClickEventArgs e)
  {
   // The task started below is never awaited, so its exceptions surface through this event once
   // the task is finalized.
   TaskScheduler.UnobservedTaskException += (s, ev) =>
   {
    LastExceptionHandler(ev.Exception, "TaskScheduler.UnobservedTaskException");
   };

   Task.Run(() =>
   {
    return QueryHttp();
   });
  }

  public static void LastExceptionHandler(System.Exception e, string source)
  {
   Console.WriteLine("Uncatchable thread exception: "+e);
  }
 }
}
