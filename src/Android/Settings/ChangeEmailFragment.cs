/*
 * Lets the user change the sync account's email address by typing the new address twice plus the
 * current password. Validation happens here, and the network request runs in a retained, view-less
 * ChangeEmailTask child fragment so that it survives recreation of this fragment. The task reports
 * back through ChangeEmailComplete or ChangeEmailErrored. On success, sync state is updated and an
 * alert is shown. Acknowledging that alert pops this screen and notifies the target fragment. A
 * progress dialog covers the request and is shown again when a recreated view finds the task still
 * running.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;
using Paprika.Android.Dialogs;
using Paprika.Android.Extensions;
using Paprika.Shared.Network;
using Paprika.Shared.Utils;
using ProgressDialog = Android.App.ProgressDialog;

namespace Paprika.Android.Settings
{
	public class ChangeEmailFragment : BaseFragment, ChangeEmailTask.Callback, AlertFragment.Callback
	{
		private EditText EmailText;
		private EditText ConfirmEmailText;
		private EditText ConfirmPasswordText;
		private Button ChangeEmailButton;

		private ChangeEmailTask Task;
		private ProgressDialog ProgressDialog;
		/// <summary>
		/// Request code that ties the success alert to the check in AlertAcknowledged.
		/// </summary>
		private static int CONFIRM_CHANGE_EMAIL = 1;

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate (Resource.Layout.change_email, container, false);
		}

		public override void OnViewCreated (View view, Bundle savedInstanceState)
		{
			base.OnViewCreated (view, savedInstanceState);

			EmailText = view.FindViewById<EditText> (Resource.Id.email_text);
			ConfirmEmailText = view.FindViewById<EditText> (Resource.Id.confirm_email_text);
			ConfirmPasswordText = view.FindViewById<EditText> (Resource.Id.confirm_password_text);
			ChangeEmailButton = view.FindViewById<Button> (Resource.Id.change_email_button);
			ChangeEmailButton.Click += ChangeEmailClicked;

			toolbar.SetTitle (Resource.String.change_email);
			SetNavigationMode (NavigationMode.Back);

			// The task retains its instance, so after a configuration change the same task is
			// found under the "task" tag and its IsRunning state decides whether the progress
			// dialog comes back.
			Task = ChildFragmentManager.FindFragmentByTag ("task") as ChangeEmailTask;
			if (Task != null) {
				if (Task.IsRunning) {
					ShowProgressDialog ();
				}
			} else {
				Task = new ChangeEmailTask ();
				// CommitNow attaches the task synchronously, so it is in place before any click
				// can call Perform on it.
				ChildFragmentManager.BeginTransaction ().Add (Task, "task").CommitNow ();
			}
		}

		public override void OnDestroyView ()
		{
			base.OnDestroyView ();

			// The dialog belongs to the old view's window and is dropped here; OnViewCreated shows
			// a new one if the task is still running.
			if (ProgressDialog != null) {
				ProgressDialog.Dismiss ();
				ProgressDialog = null;
			}
		}

		private void ChangeEmailClicked (object sender, EventArgs e)
		{
			// The current address comes from stored settings, not from the form; only the password
			// is typed for confirmation.
			var email = Paprika.Shared.Utils.Settings.SyncEmail;
			var password = ConfirmPasswordText.Text;
			var newEmail = EmailText.Text.Trim ().ToLower ();
			var newConfirmEmail = ConfirmEmailText.Text.Trim ().ToLower ();

			if (newEmail.Length == 0) {
				ShowAlert (Localized.Error, Localized.PleaseEnterAnEmail);
				return;
			}

			if (newEmail != newConfirmEmail) {
				ShowAlert (Localized.Error, Localized.EmailsDoNotMatch);
				return;
			}

			ShowProgressDialog ();
			Task.Perform (email, newEmail, password);
		}

		/// <summary>
		/// Called by the task with the new address and either a password or a token, depending on
		/// the API version, which are passed on to the sync manager.
		/// </summary>
		public void ChangeEmailComplete (string email, string password, string token)
		{
			ProgressDialog?.Dismiss ();

			SyncManager.Shared.ChangeEmail (email, password, token);

			var alert = new AlertFragment (Localized.EmailChanged, Localized.ChangeEmailInstructions, Localized.Close);
			alert.SetTargetFragment (this, CONFIRM_CHANGE_EMAIL);
			alert.Show (FragmentManager, "alert");
		}

		public void ChangeEmailErrored (Exception e)
		{
			ProgressDialog?.Dismiss ();
			ShowAlert (Localized.Error, e.Message);
		}

		public void AlertAcknowledged (int requestCode, DialogButtonType button)
		{
			// Only the positive button on this success alert closes the screen and then tells the
			// target fragment, if it implements Callback, that the email changed.
			if (requestCode == CONFIRM_CHANGE_EMAIL && button == DialogButtonType.Positive) {
				FragmentManager.PopBackStack ();
				(TargetFragment as ChangeEmailFragment.Callback)?.EmailChanged ();
			}
		}

		private void ShowProgressDialog ()
		{
			ProgressDialog = ProgressDialog.Show (this.Context, "", Localized.ChangingEmail);
		}

		/// <summary>
		/// Implemented by whichever fragment sets itself as this fragment's target, so it can react
		/// once the user has confirmed the change.
		/// </summary>
		public interface Callback
		{
			void EmailChanged ();
		}
	}
}
