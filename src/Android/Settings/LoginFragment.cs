/*
 * The login screen checks the email and password, then hands the request to LoginTask, a child
 * fragment with no view. LoginTask sets RetainInstance, so it is kept when the activity is
 * recreated and an unfinished login can still report back. The task reports through its
 * ParentFragment, cast to LoginTask.Callback. On success the screen logs SyncManager in and then
 * tells its TargetFragment through LoginFragment.Callback.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Java.Util;
using Paprika.Android.Base;
using Paprika.Android.Extensions;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;
using Paprika.Shared.Network;
using Paprika.Shared.Utils;
using System;
using Exception = System.Exception;

namespace Paprika.Android.Settings
{
	public class LoginFragment : BaseFragment, LoginTask.Callback
	{
		/// <summary>
		/// SetupSyncFragment implements this and registers itself with SetTargetFragment before it
		/// pushes this screen.
		/// </summary>
		public interface Callback
		{
			void LoginCompleted(LoginFragment sender);
		}

		#region Properties

		EditText EmailText;
		EditText PasswordText;
		Button LoginButton;
		Button ForgotPasswordButton;

		/// <summary>
		/// This is the retained child fragment. OnViewCreated finds it again, or creates it, under
		/// the tag "task".
		/// </summary>
		LoginTask Task;
		/// <summary>
		/// This holds the shown dialog, or null when none is shown. It is reset in OnDestroyView,
		/// so a recreated view starts without one.
		/// </summary>
		global::Android.App.ProgressDialog ProgressDialog;

		#endregion

		#region Lifecycle

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, global::Android.OS.Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_login, container, false);
		}

		public override void OnViewCreated(View view, global::Android.OS.Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
            
			// Get views.
			EmailText = view.FindViewById<EditText>(Resource.Id.EmailText);
			PasswordText = view.FindViewById<EditText>(Resource.Id.PasswordText);
			LoginButton = view.FindViewById<Button>(Resource.Id.LoginButton);
			ForgotPasswordButton = view.FindViewById<Button>(Resource.Id.ForgotPasswordButton);

			// Wire up events.
			LoginButton.Click += LoginClicked;
			ForgotPasswordButton.Click += ForgotPasswordClicked;

            // Toolbar.
            toolbar.SetTitle(Resource.String.SettingsManageSyncLogin);

            // Add back button to toolbar when not shown as a dialog.
            if (!IsDialog)
            {
                SetNavigationMode(NavigationMode.Back);
            }

            // Find task by finding an existing fragment with the supplied tag.
            Task = ChildFragmentManager.FindFragmentByTag("task") as LoginTask;
            // A retained task means the view is being recreated. A login may still be running, so
            // the dialog is shown again; the old one was dismissed in OnDestroyView.
            if (Task != null)
            {
                // Check if logging in.
                if (Task.IsLoggingIn)
                {
                    // Show dialog.
                    ShowProgressDialog();
                }
            }
            else
            {
                // Create and add the task fragment.
                Task = new LoginTask();
                // CommitNow attaches the task at once. Task is ready before LoginClicked can call
                // PerformLogin, and later FindFragmentByTag calls can find it.
                ChildFragmentManager.BeginTransaction().Add(Task, "task").CommitNow();
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // If the progress dialog is open, dismiss it.
            if (ProgressDialog != null)
            {
                // The dialog goes away with its view. If the login is still running, the next
                // OnViewCreated opens a new dialog.
                ProgressDialog.Dismiss();
                ProgressDialog = null;
            }
        }

        #endregion

        #region Events

        void ForgotPasswordClicked(object sender, EventArgs e)
		{
			ResetPasswordFragment fragment = new ResetPasswordFragment();

            // As a dialog, the reset screen opens as another dialog on the same FragmentManager.
            // Otherwise it is pushed through the parent Navigator, and nothing happens if the
            // parent isn't one.
            if (IsDialog)
            {
                fragment.Show(FragmentManager, "reset_password");
            }
            else
            {
                (ParentFragment as Navigator)?.ShowFragment(fragment);
            }
        }

		void LoginClicked(object sender, EventArgs e)
		{
			string email = EmailText.Text.Trim().ToLower();
			string password = PasswordText.Text;

			// The check runs after trimming, so an email made only of spaces is rejected.
			if (email.Length == 0)
			{
                this.ShowAlert(Localized.Error, Localized.PleaseEnterAnEmail);
				return;
			}

			if (password.Length == 0)
			{
                this.ShowAlert(Localized.Error, Localized.PleaseEnterAPassword);
				return;
			}

			// Hide the soft keyboard.
			this.HideSoftKeyboard();

			// Show dialog.
			ShowProgressDialog();

			// Perform login.
			Task.PerformLogin(email, password);
		}

		#endregion

		#region LoginTask.Callback

		/// <summary>
		/// LoginTask calls this on success. SyncManager is logged in before the target is told, so
		/// a screen opened by the target already sees the session.
		/// </summary>
		public void LoginComplete(string email, string token)
		{
			// Dismiss dialog.
			ProgressDialog?.Dismiss();

			// Login.
			SyncManager.Shared.Login(email, token);

			// Notify parent.
			(TargetFragment as Callback)?.LoginCompleted(this);
		}

		/// <summary>
		/// The alert shows the exception's message, such as the purchase-receipt message thrown by
		/// LoginTask.
		/// </summary>
		public void LoginErrored(Exception e)
		{
			// Dismiss dialog.
			ProgressDialog?.Dismiss();

			// Show error.
            this.ShowAlert(Localized.ErrorLoggingIn, e.Message);
		}

        #endregion

        #region Progress Dialog

        private void ShowProgressDialog()
		{
			// Show builds and displays the dialog in one call, with an empty title.
			ProgressDialog = global::Android.App.ProgressDialog.Show(Context, "", Localized.LoggingIn);
		}

		#endregion
	}

	/// <summary>
	/// This fragment has no view and exists only to carry one login across activity recreation.
	/// </summary>
	class LoginTask : Fragment
	{
		public interface Callback
		{
			void LoginComplete(string email, string token);
			void LoginErrored(Exception e);
		}

		#region Properties

		/// <summary>
		/// The flag is true while PerformLogin runs. LoginFragment.OnViewCreated reads it to decide
		/// whether to show the progress dialog again.
		/// </summary>
		public bool IsLoggingIn { get; set; }

		#endregion

		#region Initialization

		public LoginTask()
		{
			// https://developer.android.com/reference/androidx/fragment/app/Fragment#setRetainInstance(boolean)
			RetainInstance = true;
		}

		#endregion

		#region Perform Login

		/// <summary>
		/// A stored purchase is required, then ApiClient.LoginAsync is awaited and the "token"
		/// field is read from its JSON. The method is async void, so callers can't await it; every
		/// exception is caught inside and reported through LoginErrored.
		/// </summary>
		public async void PerformLogin(string email, string password)
		{
			IsLoggingIn = true;

            try
            {
                // Make sure we have at least one purchase available.
                Purchase purchase = Billing.PurchaseManager.Shared.FindExistingPurchaseInDatabase();
                // With no purchase, the exception goes to the catch below and reaches the screen
                // through LoginErrored.
                if (purchase == null)
                {
                    throw new Exception("A purchase receipt is required.");
                }

                // Perform login.
                var json = await ApiClient.Shared.LoginAsync(email, password, purchase);
                string token = (string)json["token"];

                // Notify the parent.
                (ParentFragment as Callback)?.LoginComplete(email, token);
			}
			catch (Exception e)
			{
                Log.Error("Login Failed", e);

				// Notify the parent.
				(ParentFragment as Callback)?.LoginErrored(e);
			}

			// The catch swallows every exception, so this reset runs after both success and
			// failure.
			IsLoggingIn = false;
		}

		#endregion
	}
}
