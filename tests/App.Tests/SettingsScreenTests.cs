using System;
using System.Linq;
using Android.App;
using Android.BillingClient.Api;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Preference;
using Google.Android.Material.Navigation;
using Paprika.Android;
using Paprika.Android.Base;
using Paprika.Android.Billing;
using Paprika.Android.Settings;
using Paprika.Android.Trial;
using Paprika.Shared.Network;
using Paprika.Shared.Utils;
using Xunit;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace App.Tests
{
	// The Settings section and its cloud sync screens, driven as the user does, against the sync server stand-in.
	public class SettingsScreenTests : IClassFixture<SyncServerFixture>, IDisposable
	{
		const string Password = "pepper and salt";
		readonly FragmentActivity activity;
		readonly string oldUpdate = Settings.SyncUpdate, email = Guid.NewGuid().ToString("N") + "@example.com";

		public SettingsScreenTests(SyncServerFixture server)
		{
			// Syncing other accounts would remove the run's synced rows: each test is a device of its own.
			SyncTests.UseDevice(SyncTests.NewFolder(), server.Url);
			activity = (FragmentActivity)Host.Start(typeof(Resource).Assembly);
			// Syncs run only when a test asks.
			SyncManager.Shared.ChangeSyncUpdate(SyncUpdate.Manual);
			Host.Run();
			Drawer.PerformItemSelected(Drawer.Menu.FindItem(Resource.Id.navigation_settings));
			Host.Run();
		}

		public void Dispose()
		{
			if (SyncManager.Shared.IsLoggedIn)
				SyncManager.Shared.Logout();
			Host.Stop();
			SyncTests.UseDevice(TestSetup.Home, null);
			PurchaseManager.Shared.ResetTrial().Wait();
			SyncManager.Shared.ChangeSyncUpdate(SyncUpdates.Parse(oldUpdate));
		}

		NavigationView Drawer => activity.FindViewById<NavigationView>(Resource.Id.NavigationView);

		Fragment Screen => ((Navigator)activity.SupportFragmentManager.FindFragmentByTag("Settings")).ChildFragment;

		void Tap(string key) { ((PreferenceFragmentCompat)Screen).FindPreference(key).PerformClick(); Host.Run(); }

		void Type(int id, string text) => Screen.View.FindViewById<EditText>(id).Text = text;

		void Click(int id, Fragment screen = null) { (screen ?? Screen).View.FindViewById(id).PerformClick(); Host.Run(); }

		// Work that waits for the server ends in an alert (or a new screen); the alert's title tells which.
		static AlertDialog Alert(Func<bool> done = null)
		{
			for (var i = 0; i < 100 && !(done?.Invoke() ?? Dialog.Open.OfType<AlertDialog>().Any(d => d.Title != null && d.IsShowing)); i++)
				Host.Run(100);
			return Dialog.Open.OfType<AlertDialog>().LastOrDefault(d => d.Title != null && d.IsShowing);
		}

		static void Press(AlertDialog alert) { alert.GetButton(-1).PerformClick(); Host.Run(); }

		// The test's own purchase: the store owns it, and the app stores it when it checks (as on resume).
		static void Buy()
		{
			BillingClient.RecordPurchase(new Purchase("{\"orderId\": \"GPA.2\", \"productId\": \"full_version\", \"purchaseState\": 0, \"purchaseToken\": \"" + Guid.NewGuid() + "\"}", "signature"));
			PurchaseManager.Shared.CheckForPurchases();
		}

		void LogIn(string email, string password)
		{
			Type(Resource.Id.EmailText, email);
			Type(Resource.Id.PasswordText, password);
			Click(Resource.Id.LoginButton);
		}

		void AccountAndLogIn()
		{
			Buy();
			ApiClient.Shared.CreateAccountAsync(email, Password, PurchaseManager.Shared.FindExistingPurchaseInDatabase()).Wait();
			Tap("CloudSync");
			Click(Resource.Id.LoginButton);
			LogIn(email, Password);
			Alert(() => Screen is ManageSyncFragment);
			Assert.IsType<ManageSyncFragment>(Screen);
		}

		// In the trial, Cloud sync opens the purchase screen; the store sells nothing, and a purchase the store holds
		// (recorded by the test) is restored there, after which Cloud sync opens the sync setup.
		[Fact]
		public void TrialCloudSyncOpensThePurchaseScreenAndRestoreUnlocksIt()
		{
			Tap("CloudSync");
			var purchase = (PurchaseFragment)Screen.FragmentManager.FindFragmentByTag("purchase");
			Assert.Equal(Localized.PaprikaCloudSyncUnavailable, purchase.View.FindViewById<TextView>(Resource.Id.message_text).Text);
			Click(Resource.Id.purchase_button, purchase);
			Press(Alert());
			Assert.False(PurchaseManager.Shared.IsFullVersion);

			Click(Resource.Id.restore_button, purchase);
			Assert.Equal(Localized.UnableToFindExistingPurchase, Alert().Message);
			Press(Alert());
			BillingClient.RecordPurchase(new Purchase("{\"productId\": \"full_version\", \"purchaseState\": 0, \"purchaseToken\": \"" + Guid.NewGuid() + "\"}", "signature"));
			Click(Resource.Id.restore_button, purchase);
			Assert.Null(Screen.FragmentManager.FindFragmentByTag("purchase"));
			Assert.True(PurchaseManager.Shared.IsFullVersion);
			Tap("CloudSync");
			Assert.IsType<SetupSyncFragment>(Screen);
		}

		// The drawer header's Set Up Sync opens the sync setup in Settings (full version).
		[Fact]
		public void DrawerSetUpSyncOpensTheSyncSetup()
		{
			Buy();
			Drawer.PerformItemSelected(Drawer.Menu.FindItem(Resource.Id.navigation_recipes));
			Host.Run();
			Drawer.GetHeaderView(0).FindViewById(Resource.Id.SetupSyncButton).PerformClick();
			Host.Run();
			Assert.IsType<SetupSyncFragment>(Screen);
		}

		// Sign up: the account is made on the server, the app is logged in and shows the sync account screen.
		[Fact]
		public void CreateAccountLogsInAndShowsTheAccount()
		{
			Buy();
			Tap("CloudSync");
			Click(Resource.Id.SignupButton);
			Type(Resource.Id.emailText, email);
			Type(Resource.Id.confirmEmailText, email);
			Type(Resource.Id.passwordText, Password);
			Type(Resource.Id.confirmPasswordText, Password);
			Click(Resource.Id.signupButton);
			var alert = Alert();
			Assert.Equal(Localized.ThankYou, alert.Title);
			Press(alert);

			Assert.True(SyncManager.Shared.IsLoggedIn);
			Assert.Equal(email, ((PreferenceFragmentCompat)Screen).FindPreference("SyncEmail").Summary);
		}

		// Log in, then sync now: the status and the last sync time are shown.
		[Fact]
		public void LoginAndSyncNowShowTheStatus()
		{
			AccountAndLogIn();
			Assert.Equal(email, Drawer.GetHeaderView(0).FindViewById<TextView>(Resource.Id.EmailText).Text);
			Tap("SyncNow");
			Alert(() => !SyncManager.Shared.IsSyncing);
			Host.Run();
			var screen = (PreferenceFragmentCompat)Screen;
			Assert.Equal(Localized.Success, screen.FindPreference("SyncStatus").Summary);
			Assert.NotEqual(Localized.Never, screen.FindPreference("LastSynced").Summary);
			Assert.StartsWith(Localized.LastSynced, Drawer.GetHeaderView(0).FindViewById<TextView>(Resource.Id.StatusText).Text);
		}

		// Change email: the server moves the account, and the account screen shows the new email.
		[Fact]
		public void ChangeEmailShowsTheNewEmail()
		{
			AccountAndLogIn();
			var manage = Screen;
			Tap("ChangeEmail");
			var newEmail = "new-" + email;
			Type(Resource.Id.email_text, newEmail);
			Type(Resource.Id.confirm_email_text, newEmail);
			Type(Resource.Id.confirm_password_text, Password);
			Click(Resource.Id.change_email_button);
			Press(Alert());
			Assert.Same(manage, Screen);
			Assert.Equal(newEmail, ((PreferenceFragmentCompat)Screen).FindPreference("SyncEmail").Summary);
			Assert.Equal(newEmail, Settings.SyncEmail);

			// Back on the account screen, a sync still updates it.
			Tap("SyncNow");
			Alert(() => !SyncManager.Shared.IsSyncing);
			Host.Run();
			Assert.NotEqual(Localized.Never, ((PreferenceFragmentCompat)Screen).FindPreference("LastSynced").Summary);
		}

		// Log out asks first, then leaves the account screen.
		[Fact]
		public void LogoutAfterConfirmation()
		{
			AccountAndLogIn();
			Tap("Logout");
			Press(Alert());
			Assert.False(SyncManager.Shared.IsLoggedIn);
			Assert.IsType<SettingsFragment>(Screen);
		}

		// Forgot password: the server sends the reset mail for the account, and the reset screen closes.
		[Fact]
		public void ResetPasswordSendsTheMail()
		{
			Buy();
			ApiClient.Shared.CreateAccountAsync(email, Password, PurchaseManager.Shared.FindExistingPurchaseInDatabase()).Wait();
			Tap("CloudSync");
			Click(Resource.Id.LoginButton);
			Click(Resource.Id.ForgotPasswordButton);
			Type(Resource.Id.email_text, email);
			Click(Resource.Id.reset_button);
			var alert = Alert();
			Assert.Equal(Localized.ConfirmationEmailSent, alert.Title);
			Press(alert);
			Assert.IsType<LoginFragment>(Screen);
		}

		// A login with an empty email or a wrong password shows the app's error and stays logged out.
		[Fact]
		public void LoginErrorsAreShown()
		{
			Buy();
			Tap("CloudSync");
			Click(Resource.Id.LoginButton);
			LogIn(" ", Password);
			Assert.Equal(Localized.PleaseEnterAnEmail, Alert().Message);
			Press(Alert());

			LogIn(email, "wrong");
			var alert = Alert();
			Assert.Equal(Localized.ErrorLoggingIn, alert.Title);
			Assert.False(SyncManager.Shared.IsLoggedIn);
			Assert.IsType<LoginFragment>(Screen);
		}
	}
}
