using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;

namespace Paprika.Android.Timers
{
 /// <summary>
 /// Checks what a timer's alarm needs before it is scheduled: posting notifications (asked at run
 /// time from API 33) and exact alarms (allowed in the system settings from API 31).
 /// </summary>
 public static class TimerPermissions
 {
  const int REQUEST_NOTIFICATIONS = 1;

  public static bool Verify(Fragment fragment)
  {
   if ((int)Build.VERSION.SdkInt >= 33 && ContextCompat.CheckSelfPermission(fragment.Context, Manifest.Permission.PostNotifications) != Permission.Granted)
   {
    fragment.RequestPermissions(new[] { Manifest.Permission.PostNotifications }, REQUEST_NOTIFICATIONS);
    return false;
   }

   return VerifyExactAlarms(fragment.Context);
  }

  /// <summary>
  /// Once notifications are allowed the exact-alarm check follows; a refusal is explained.
  /// </summary>
  public static void OnRequestPermissionsResult(Context context, int requestCode, string[] permissions, Permission[] grantResults)
  {
   if (requestCode != REQUEST_NOTIFICATIONS || grantResults.Length == 0)
   {
    return;
   }

   if (grantResults[0] == Permission.Granted)
   {
    VerifyExactAlarms(context);
   }
   else
   {
    Toast.MakeText(context, Resource.String.TimerNotificationsDenied, ToastLength.Long).Show();
   }
  }

  static bool VerifyExactAlarms(Context context)
  {
   var alarmManager = context.GetSystemService(Context.AlarmService) as AlarmManager;

   if ((int)Build.VERSION.SdkInt >= 31 && !alarmManager.CanScheduleExactAlarms())
   {
    context.StartActivity(new Intent(global::Android.Provider.Settings.ActionRequestScheduleExactAlarm, global::Android.Net.Uri.Parse("package:" + context.PackageName)));
    return false;
   }

   return true;
  }
 }
}
