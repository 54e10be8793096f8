/*
 * Asks the server to send a password-reset email for a typed address. The request is delegated to
 * a retained ResetPasswordTask child fragment, so it survives recreation of this fragment. The
 * task reports back through ResetPasswordComplete or ResetPasswordErrored. On success, a
 * confirmation alert is shown, and acknowledging it with the positive button pops this screen. A
 * progress dialog covers the request and is shown again after recreation while the task is
 * running.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;
using Paprika.Android.Dialogs;
using Paprika.Android.Extensions;
using Paprika.Shared.Utils;
using ProgressDialog = Android.App.ProgressDialog;

namespace Paprika.Android.Settings
{
	public class ResetPasswordFragment : BaseFragment, ResetPasswordTask.Callback, AlertFragment.Callback
	{
		private EditText EmailText;
		private Button ResetButton;

		private ResetPasswordTask Task;
		private ProgressDialog ProgressDialog;
		private static int CONFIRM_PASSWORD_RESET = 1;

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate (Resource.Layout.reset_password, container, false);
		}

		public override void OnViewCreated (View view, Bundle savedInstanceState)
		{
			base.OnViewCreated (view, savedInstanceState);

			EmailText = view.FindViewById<EditText> (Resource.Id.email_text);
			ResetButton = view.FindViewById<Button> (Resource.Id.reset_button);
			ResetButton.Click += ResetClicked;

			toolbar.SetTitle (Resource.String.reset_password);
			SetNavigationMode (NavigationMode.Back);

			// A retained task found under this tag means a request may still be in flight, so its
			// IsRunning flag decides whether the progress dialog is restored.
			Task = ChildFragmentManager.FindFragmentByTag ("task") as ResetPasswordTask;
			if (Task != null) {
				if (Task.IsRunning) {
					ShowProgressDialog ();
				}
			} else {
				Task = new ResetPasswordTask ();
				// Committed immediately so the task exists before the reset button can be pressed.
				ChildFragmentManager.BeginTransaction ().Add (Task, "task").CommitNow ();
			}
		}

		public override void OnDestroyView ()
		{
			base.OnDestroyView ();

			if (ProgressDialog != null) {
				ProgressDialog.Dismiss ();
				ProgressDialog = null;
			}
		}

		private void ResetClicked (object sender, EventArgs e)
		{
			// Trimmed and lowercased, so an entry of only spaces becomes empty and is rejected
			// below.
			var email = EmailText.Text.Trim ().ToLower ();

			if (email.Length == 0) {
				ShowAlert (Localized.Error, Localized.PleaseEnterAnEmail);
				return;
			}

			ShowProgressDialog ();
			Task.Perform (email);
		}

		public void ResetPasswordComplete ()
		{
			ProgressDialog?.Dismiss ();

			var alert = new AlertFragment (Localized.ConfirmationEmailSent, Localized.ResetPasswordInstructions, Localized.Close);
			// The request code lets AlertAcknowledged tell this alert apart from others.
			alert.SetTargetFragment (this, CONFIRM_PASSWORD_RESET);
			alert.Show (FragmentManager, "alert");
		}

		public void ResetPasswordErrored (Exception e)
		{
			ProgressDialog?.Dismiss ();
			ShowAlert (Localized.ErrorResettingPassword, e.Message);
		}

		public void AlertAcknowledged (int requestCode, DialogButtonType button)
		{
			if (requestCode == CONFIRM_PASSWORD_RESET && button == DialogButtonType.Positive) {
				// Only the positive button on the confirmation alert leaves the screen.
				FragmentManager.PopBackStack ();
			}
		}

		private void ShowProgressDialog ()
		{
			ProgressDialog = ProgressDialog.Show (this.Context, "", Localized.ResettingPassword);
		}
	}
}
