/*
 * This is the settings screen for a logged-in sync account. It shows the account email, the last
 * sync time, the status and the update mode, and it offers change email, log out, sync now, and a
 * bug report reached by tapping the status repeatedly. Preference values are read and written
 * through SettingsDataStore, which forwards to the shared Settings. Sync progress arrives through
 * Messenger as SyncStarted and SyncFinished messages. Confirmation dialogs report back through
 * AlertAcknowledged, keyed by the request codes below.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Preference;
using Paprika.Android.Base;
using Paprika.Android.Dialogs;
using Paprika.Android.Recipes;
using Paprika.Android.Utils;
using Paprika.Shared.Extensions;
using Paprika.Shared.Messages;
using Paprika.Shared.Network;
using Paprika.Shared.Utils;
using System;
using Exception = System.Exception;
using SystemInfo = Paprika.Shared.Utils.SystemInfo;
using Messenger = Paprika.Shared.Utils.Messenger;

namespace Paprika.Android.Settings
{
	using Settings = Paprika.Shared.Utils.Settings;

	public class ManageSyncFragment : BaseSettingsFragment, AlertFragment.Callback, ChangeEmailFragment.Callback
	{
		/// <summary>
		/// Each code is passed as the request code to SetTargetFragment for an alert.
		/// AlertAcknowledged matches it to tell the two confirmations apart.
		/// </summary>
		static int CONFIRM_LOGOUT = 1;
		static int CONFIRM_SEND_ERROR_REPORT = 2;

		#region Properties

		/// <summary>
		/// This counts taps on the status row while an error is stored. It goes back to zero when
		/// the report dialog opens.
		/// </summary>
		int ErrorCount;

		#endregion

		#region Lifecycle

		public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
		{
			// The data store is set before inflating, so the preferences load and save through
			// Settings.
			PreferenceManager.PreferenceDataStore = new SettingsDataStore();
			SetPreferencesFromResource(Resource.Xml.SettingsManageSync, rootKey);

			FindPreference("ChangeEmail").PreferenceClick += ChangeEmailClicked;
			FindPreference("Logout").PreferenceClick += LogoutClicked;
			FindPreference("SyncNow").PreferenceClick += SyncNowClicked;
			FindPreference("SyncStatus").PreferenceClick += SyncStatusClicked;

			FindPreference("SyncEmail").Summary = Settings.SyncEmail;
			FindPreference("LastSynced").Summary = FormatDate(Settings.LastSyncedDate);
			// A null SyncError means the last sync succeeded.
			FindPreference("SyncStatus").Summary = Settings.SyncError ?? Localized.Success;
			FindPreference("SyncUpdate").Summary = SyncUpdates.GetTitle(SyncUpdates.Parse(Settings.SyncUpdate));
			FindPreference("SyncUpdate").PreferenceChange += SyncUpdateChanged;

			// This covers a sync that was already running before the screen opened, since the
			// message for its start has passed.
			SetSyncing(SyncManager.Shared.IsSyncing);

			// Subscriptions are paired with the unsubscribes in OnDestroy, so the rows stay current
			// while a child screen covers this one.
			Messenger.Shared.Subscribe<SyncStarted>(SyncStarted);
			Messenger.Shared.Subscribe<SyncFinished>(SyncFinished);
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			Messenger.Shared.Unsubscribe<SyncStarted>(SyncStarted);
			Messenger.Shared.Unsubscribe<SyncFinished>(SyncFinished);
		}

		void SyncUpdateChanged(object sender, Preference.PreferenceChangeEventArgs e)
		{
			// The stored string is parsed to a SyncUpdate. The summary is updated, and then
			// SyncManager applies the new mode.
			SyncUpdate update = SyncUpdates.Parse(e.NewValue.ToString());
			e.Preference.Summary = SyncUpdates.GetTitle(update);
			SyncManager.Shared.ChangeSyncUpdate(update);
		}


		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

            toolbar.SetTitle(Resource.String.SettingsManageSync);
			toolbar.SetNavigationIcon(Resource.Drawable.ic_back_white);
		}

		#endregion

		#region Events

		void ChangeEmailClicked(object sender, Preference.PreferenceClickEventArgs e)
		{
			ChangeEmailFragment fragment = new ChangeEmailFragment();
			// ChangeEmailFragment uses this target to call EmailChanged back here.
			fragment.SetTargetFragment(this, 0);

            (ParentFragment as Navigator)?.ShowFragment(fragment);
        }

		void LogoutClicked(object sender, Preference.PreferenceClickEventArgs e)
		{
			// Confirm logout.
			AlertFragment alert = new AlertFragment(Localized.LogOut, Localized.ConfirmLogout, Localized.LogOut, Localized.Cancel);
			// The target is set with CONFIRM_LOGOUT, so the answer comes back to AlertAcknowledged
			// with that code.
			alert.SetTargetFragment(this, CONFIRM_LOGOUT);

            alert.Show(FragmentManager, "alert");
		}

		void SyncNowClicked(object sender, Preference.PreferenceClickEventArgs e)
		{
			SyncManager.Shared.RunSync(true, true);
		}

		void SyncStatusClicked(object sender, Preference.PreferenceClickEventArgs e)
		{
			// Taps do nothing unless both an error and a stack trace are stored.
			if (Settings.SyncError != null && Settings.SyncStackTrace != null)
			{
				// Smart ass mode.
				if (ErrorCount < 5)
				{
					ErrorCount++;
					return;
				}

				// Reset count.
				ErrorCount = 0;

				// Confirm send.
				AlertFragment alert = new AlertFragment(Localized.SendBugReport, Localized.SendBugReportInstructions, Localized.Send, Localized.Cancel);
				alert.SetTargetFragment(this, CONFIRM_SEND_ERROR_REPORT);

                alert.Show(FragmentManager, "alert");
			}
		}

		#endregion

		#region AlertFragment.Callback

		public void AlertAcknowledged(int requestCode, DialogButtonType button)
		{
			// Only the positive button acts; any other answer to either alert is ignored. On
			// logout the screen pops itself because it only applies to a logged-in account.
			if (requestCode == CONFIRM_LOGOUT && (button == DialogButtonType.Positive))
			{
				// Log out.
                SyncManager.Shared.Logout();

                // Close fragment.
                FragmentManager.PopBackStack();
			}
			else if (requestCode == CONFIRM_SEND_ERROR_REPORT && (button == DialogButtonType.Positive))
			{
				string appVersion = SystemInfo.GetAppVersion();
				string osVersion = SystemInfo.GetOSVersion();

				string subject = "Sync Error";
				// The body is the app version, the Android version, a blank line and then the
				// stored stack trace.
				string message = "Paprika Version: " + appVersion + "\n";
				message += "Android Version: " + osVersion + "\n\n";
				message += Settings.SyncStackTrace;

				Mail.Send(Context, subject, message, null, null, "contact@cookbook-app.example");
			}
		}

		#endregion

		#region ChangeEmailFragment.Callback

		public void EmailChanged()
		{
			// This is called by ChangeEmailFragment, so the row shows the email now held in
			// Settings.
			FindPreference("SyncEmail").Summary = Settings.SyncEmail;
		}

		#endregion

		#region Messenger

		/// <summary>
		/// This handler is subscribed in OnCreatePreferences and unsubscribed in OnDestroy.
		/// </summary>
		void SyncStarted(SyncStarted message)
		{
			SetSyncing(true);
		}

		/// <summary>
		/// Both rows are rebuilt from Settings exactly as in OnCreatePreferences.
		/// </summary>
		void SyncFinished(SyncFinished message)
		{
			// Update last synced and status.
			FindPreference("LastSynced").Summary = FormatDate(Settings.LastSyncedDate);
			FindPreference("SyncStatus").Summary = Settings.SyncError ?? Localized.Success;

			SetSyncing(false);
		}

		#endregion

		#region Helpers

		void SetSyncing(bool isSyncing)
		{
			var preference = FindPreference("SyncNow");

			if (isSyncing)
			{
				preference.SetTitle(Resource.String.GenericSyncing);
				// A loading widget is shown on the row while syncing. Setting the resource to 0
				// below removes it.
				preference.WidgetLayoutResource = Resource.Layout.view_loading;
                return;
			}

			preference.SetTitle(Resource.String.GenericSyncNow);
			preference.WidgetLayoutResource = 0;
        }

		/// <summary>
		/// A null string, or one that Date.FromPosix can't parse, shows as Never.
		/// </summary>
		string FormatDate(string datestring)
		{
			if (datestring != null)
			{
				DateTime? date = Date.FromPosix(datestring);
				if (date != null)
				{
					return date.Value.ToMediumDateAndTimeString();
				}
			}

			return Localized.Never;
		}

		#endregion
	}

	/// <summary>
	/// This adapts the preference screens to the shared Settings. Each typed get or put is
	/// forwarded by key, and the caller's default is passed through. SettingsFragment uses it too.
	/// </summary>
	class SettingsDataStore : PreferenceDataStore
	{
		public override bool GetBoolean(string key, bool defValue)
		{
			return Settings.Get(key, defValue);
		}

		public override float GetFloat(string key, float defValue)
		{
			return Settings.Get(key, defValue);
		}

		public override int GetInt(string key, int defValue)
		{
			return Settings.Get(key, defValue);
		}

		public override long GetLong(string key, long defValue)
		{
			return Settings.Get(key, defValue);
		}

		public override string GetString(string key, string defValue)
		{
			return Settings.Get(key, defValue);
		}

		public override System.Collections.Generic.ICollection<string> GetStringSet(string key, System.Collections.Generic.ICollection<string> defValues)
		{
			return Settings.Get(key, defValues);
		}

		public override void PutBoolean(string key, bool value)
		{
			Settings.Set(key, value);
		}

		public override void PutFloat(string key, float value)
		{
			Settings.Set(key, value);
		}

		public override void PutInt(string key, int value)
		{
			Settings.Set(key, value);
		}

		public override void PutLong(string key, long value)
		{
			Settings.Set(key, value);
		}

		public override void PutString(string key, string value)
		{
			Settings.Set(key, value);
		}

		public override void PutStringSet(string key, System.Collections.Generic.ICollection<string> values)
		{
			Settings.Set(key, values);
		}
	}
}
