/*
 * Runs a signup form: typed input is checked locally, then sent through a child CreateAccountTask
 * fragment that is kept under the tag "task". A progress dialog stays up while the task runs. On
 * success, the user is logged in through SyncManager and shown a confirmation alert. Acknowledging
 * that alert notifies this fragment's own target through Callback.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using Paprika.Android.Base;
using Paprika.Android.Dialogs;
using Paprika.Android.Extensions;
using Paprika.Shared.Network;
using Paprika.Shared.Utils;

namespace Paprika.Android.Settings
{
	public class CreateAccountFragment 
		: BaseFragment, CreateAccountTask.Callback, AlertFragment.Callback
	{
		#region Constants

		/// <summary>
		/// Request code given to the confirmation alert, so that AlertAcknowledged can tell its
		/// result apart from any other alert's.
		/// </summary>
		private static int CONFIRM_ACCOUNT_CREATED = 1;

		#endregion



		#region Interfaces

		/// <summary>
		/// Implemented by the fragment set as this fragment's target, and called only after the
		/// user confirms the account-created alert.
		/// </summary>
		public interface Callback
		{
			void AccountCreated(CreateAccountFragment sender);
		}

		#endregion



		#region Private Members

		private EditText emailText;
		private EditText confirmEmailText;
		private EditText passwordText;
		private EditText confirmPasswordText;
		private Button signupButton;
		private CreateAccountTask task;
		/// <summary>
		/// Set by ShowProgressDialog and dismissed on success, on error or when the view is
		/// destroyed.
		/// </summary>
		private ProgressDialog progressDialog;

		#endregion



		#region BaseFragment

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate (Resource.Layout.fragment_createaccount, container, false);
		}

		public override void OnViewCreated (View view, Bundle savedInstanceState)
		{
			base.OnViewCreated (view, savedInstanceState);

			this.emailText = view.FindViewById<EditText> (Resource.Id.emailText);
			this.confirmEmailText = view.FindViewById<EditText> (Resource.Id.confirmEmailText);
			this.passwordText = view.FindViewById<EditText> (Resource.Id.passwordText);
			this.confirmPasswordText = view.FindViewById<EditText> (Resource.Id.confirmPasswordText);
			this.signupButton = view.FindViewById<Button> (Resource.Id.signupButton);
			this.signupButton.Click += this.SignupClicked;

			this.toolbar.SetTitle (Resource.String.CreatingAnAccount);

			if (!this.IsDialog)
				this.SetNavigationMode (NavigationMode.Back);

			// Recover reference to task if we are trying to create an account
			this.task = (this.ChildFragmentManager.FindFragmentByTag ("task")) as CreateAccountTask;
			if (this.task != null) {
				if (this.task.IsCreatingAccount) {
					this.ShowProgressDialog ();
				}
			} else {
				this.task = new CreateAccountTask ();
				this.ChildFragmentManager.BeginTransaction ()
					.Add (this.task, "task")
					.CommitNow ();
			}
		}

		public override void OnDestroyView ()
		{
			base.OnDestroyView ();

			// Clearing the field keeps a destroyed view's dialog from being reused; a recreated
			// view shows a new one if the task is still running.
			if (this.progressDialog != null) {
				this.progressDialog.Dismiss ();
				this.progressDialog = null;
			}
		}

		#endregion



		#region Private Methods

		private void SignupClicked (object sender, EventArgs e)
		{
			string email = this.emailText.Text.Trim ().ToLower ();
			string confirmEmail = this.confirmEmailText.Text.Trim ().ToLower ();
			string password = this.passwordText.Text;
			string confirmPassword = this.confirmPasswordText.Text;

			if (email.Length == 0) {
				this.ShowAlert (Localized.Error, 
				                Localized.PleaseEnterAnEmail);
				return;
			}
			if (password.Length == 0) {
				this.ShowAlert (Localized.Error, 
				                Localized.PleaseEnterAPassword);
				return;
			}
			if (password.Length < 6) {
				this.ShowAlert (Localized.Error, 
				                Localized.PasswordTooShort);
				return;
			}
			if (email != confirmEmail) {
				this.ShowAlert (Localized.Error, 
				                Localized.EmailsDoNotMatch);
				return;
			}


			if (password != confirmPassword) {
				this.ShowAlert (Localized.Error, 
				                Localized.PasswordsDoNotMatch);
			} else {
				this.HideSoftKeyboard ();
				this.ShowProgressDialog ();
				this.task.PerformCreateAccount (email, password);
			}
		}

		/// <summary>
		/// The alert targets this fragment with CONFIRM_ACCOUNT_CREATED, so the outer Callback
		/// fires only later, from AlertAcknowledged.
		/// </summary>
		public void CreateAccountComplete (string email, string token)
		{
			if (this.progressDialog != null)
				this.progressDialog.Dismiss ();

			SyncManager.Shared.Login (email, token);

			// Notify the user that their account has been created
			var fragment = new AlertFragment (Localized.ThankYou,
			                                  Localized.YourAccountHasBeenCreated, 
			                                  Localized.Close,
			                                  null,
			                                  null);
			fragment.SetTargetFragment (this, CONFIRM_ACCOUNT_CREATED);
			fragment.Show (this.FragmentManager, "alert");
		}

		public void CreateAccountErrored (Exception e)
		{
			if (this.progressDialog != null)
				this.progressDialog.Dismiss ();

			// The exception's message is shown to the user as it is.
			this.ShowAlert (Localized.ErrorCreatingAccount,
			                e.Message);
		}

		#endregion



		#region AlertFragment.Callback

		public void AlertAcknowledged (int requestCode, DialogButtonType button)
		{
			if (requestCode == CONFIRM_ACCOUNT_CREATED) {
				// Only the positive button forwards. If the target is not a Callback, nothing is
				// notified.
				if (button == DialogButtonType.Positive) {
					var target = this.TargetFragment as CreateAccountFragment.Callback;
					if (target != null) 
						target.AccountCreated (this);
				}
			}
		}

		#endregion



		#region Privates

		private void ShowProgressDialog ()
		{
			// The title is empty, and the dialog is kept in the field so the other methods can
			// dismiss it.
			this.progressDialog = ProgressDialog.Show (this.Context,
			                                           "",
			                                           Localized.CreatingAccount);
		}

		#endregion
	}
}
