/*
 * A view-less, retained fragment that sends the password-reset request. It sets IsRunning while
 * the request is pending and reports success or the caught exception to the parent fragment
 * through Callback.
 */
using System;
using Paprika.Shared.Network;
using Paprika.Shared.Utils;

using Fragment = AndroidX.Fragment.App.Fragment;

namespace Paprika.Android.Settings
{
	public class ResetPasswordTask : Fragment
	{
		public interface Callback
		{
			void ResetPasswordComplete ();
			void ResetPasswordErrored (Exception e);
		}

		public bool IsRunning { get; set; }
		
		public ResetPasswordTask () : base ()
		{
			RetainInstance = true;
		}

		public async void Perform (string email)
		{
			IsRunning = true;
			try {
				await ApiClient.Shared.ResetPasswordAsync (email);
				(ParentFragment as Callback)?.ResetPasswordComplete ();
			} catch (Exception e) {
				Log.Error ("Reset Password Failed", e);
				(ParentFragment as Callback)?.ResetPasswordErrored (e);
			}
			// Cleared after either outcome, since the catch handles every exception.
			IsRunning = false;
		}
	}
}
