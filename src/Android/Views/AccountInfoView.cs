/*
 * Drives an account panel that shows the sync account and the sync state, and offers buttons to
 * set up or start a sync. The constructor finds the child views and wires the two buttons. It also
 * subscribes five handlers to Messenger.Shared, and Destroy removes them again. The sync messages
 * update the panel through SetSyncing and SetLoggedIn, which toggle visibility and text from
 * SyncManager.Shared and the stored settings. Both buttons check PurchaseManager.Shared first and
 * show the purchase dialog when the app is not the full version.
 */
using System;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Paprika.Android.Billing;
using Paprika.Android.Extensions;
using Paprika.Android.Messages;
using Paprika.Android.Trial;
using Paprika.Android.Utils;
using Paprika.Shared.Extensions;
using Paprika.Shared.Messages;
using Paprika.Shared.Network;
using Paprika.Shared.Utils;

namespace Paprika.Android.Views
{
	public class AccountInfoView
	{
		ImageButton SyncButton;
		Button SetupSyncButton;
		ProgressBar ProgressBar;
		TextView EmailText;
		TextView StatusText;
		ViewGroup View;
		FragmentManager FragmentManager;

		/// <summary>
		/// Expects view to contain all five ids. Because it subscribes to the shared messenger,
		/// every instance needs a matching Destroy call.
		/// </summary>
		public AccountInfoView(ViewGroup view, FragmentManager fm) {
			View = view;
			FragmentManager = fm;

			SyncButton = View.FindViewById<ImageButton>(Resource.Id.SyncButton);
			SetupSyncButton = View.FindViewById<Button>(Resource.Id.SetupSyncButton);
			ProgressBar = View.FindViewById<ProgressBar>(Resource.Id.ProgressBar);
			EmailText = View.FindViewById<TextView>(Resource.Id.EmailText);
			StatusText = View.FindViewById<TextView>(Resource.Id.StatusText);

			SyncButton.Click += SyncClicked;
			SetupSyncButton.Click += SetupSyncClicked;

			Messenger.Shared.Subscribe<SyncStarted>(SyncStarted);
			Messenger.Shared.Subscribe<SyncFinished>(SyncFinished);
			Messenger.Shared.Subscribe<SyncLogin>(SyncLogin);
			Messenger.Shared.Subscribe<SyncLogout>(SyncLogout);
			Messenger.Shared.Subscribe<SyncEmailChanged>(SyncEmailChanged);

			// Initial state is read directly because messages sent before subscribing are not seen
			// here; read after subscribing, since a sync clears IsSyncing before it announces the finish.
			SetLoggedIn(SyncManager.Shared.IsLoggedIn);
			SetSyncing(SyncManager.Shared.IsSyncing);
		}

		/// <summary>
		/// Removes the same five handlers added in the constructor; otherwise they stay registered
		/// with Messenger.Shared and keep updating these views.
		/// </summary>
		public void Destroy() {
			Messenger.Shared.Unsubscribe<SyncStarted>(SyncStarted);
			Messenger.Shared.Unsubscribe<SyncFinished>(SyncFinished);
			Messenger.Shared.Unsubscribe<SyncLogin>(SyncLogin);
			Messenger.Shared.Unsubscribe<SyncLogout>(SyncLogout);
			Messenger.Shared.Unsubscribe<SyncEmailChanged>(SyncEmailChanged);
		}

		void SetupSyncClicked(object sender, EventArgs e) {
			if (PurchaseManager.Shared.IsFullVersion) {
				ShowSyncSettings();
			} else {
				new PurchaseFragment(true, false).Show(FragmentManager, "purchase");
				Messenger.Shared.Send(new HideNavigationDrawer());
			}
		}

		/// <summary>
		/// There are three outcomes: a logged-in full version runs a sync, a logged-out full
		/// version goes to settings, and anything else shows the purchase dialog.
		/// </summary>
		void SyncClicked(object sender, EventArgs e) {
			if (PurchaseManager.Shared.IsFullVersion) {
				if (SyncManager.Shared.IsLoggedIn) {
					SyncManager.Shared.RunSync(true, true);	
				} else {
					ShowSyncSettings();
				}
			} else {
				new PurchaseFragment(true, false).Show(FragmentManager, "purchase");
				Messenger.Shared.Send(new HideNavigationDrawer());
			}
		}

		void SyncStarted(SyncStarted message) {
			SetSyncing(true);
		}

		/// <summary>
		/// SetSyncing(false) leaves the "Syncing" status text in place, so SetLoggedIn is what
		/// replaces it with the error, the last-sync time or nothing.
		/// </summary>
		void SyncFinished(SyncFinished message) {
			SetSyncing(false);
			SetLoggedIn(SyncManager.Shared.IsLoggedIn);
		}

		void SyncLogin(SyncLogin message) {
			SetLoggedIn(true);
		}

		void SyncLogout(SyncLogout message) {
			SetLoggedIn(false);
		}

		void SyncEmailChanged(SyncEmailChanged message) {
			EmailText.Text = SyncManager.Shared.SyncEmail;
		}

		void ShowSyncSettings() {
			Messenger.Shared.Send(new Navigate(AppSection.Settings, null, true));
			Messenger.Shared.Send(new HideNavigationDrawer());
		}

		/// <summary>
		/// Swaps the progress bar and the sync button. Only the start of a sync writes StatusText;
		/// the finished state is left to SetLoggedIn.
		/// </summary>
		void SetSyncing(bool isSyncing) {
			ProgressBar.SetVisible(isSyncing);
			SyncButton.SetVisible(!isSyncing);
			if (isSyncing) {
				StatusText.Text = Localized.Syncing;
				StatusText.SetVisible(true);
			}
		}

		/// <summary>
		/// Status priority is a stored sync error first, then the last-synced date, then no status.
		/// For example, a recorded error shows the error text and alert icon even when a date
		/// exists.
		/// </summary>
		void SetLoggedIn(bool isLoggedIn) {
			if (isLoggedIn) {
				SetupSyncButton.SetVisible(false);
				EmailText.SetVisible(true);
				EmailText.Text = SyncManager.Shared.SyncEmail;

				var syncError = Shared.Utils.Settings.SyncError;
				var date = Shared.Utils.Date.FromPosix(Shared.Utils.Settings.LastSyncedDate);
				if (!String.IsNullOrEmpty(syncError)) {
					StatusText.Text = Localized.SyncError;
					StatusText.SetVisible(true);
					SyncButton.SetImageResource(Resource.Drawable.icon_alert);
				} else if (date.HasValue) {
					StatusText.Text = Localized.LastSynced + " " + date.Value.ToShortDateAndTimeString();
					StatusText.SetVisible(true);
					SyncButton.SetImageResource(Resource.Drawable.icon_cloud);
				} else {
					StatusText.SetVisible(false);
					SyncButton.SetImageResource(Resource.Drawable.icon_cloud);
				}
			} else {
				// The logged-out branch leaves the sync button icon unchanged.
				SetupSyncButton.SetVisible(true);
				EmailText.SetVisible(false);
				StatusText.SetVisible(false);
			}
		}
	}
}
