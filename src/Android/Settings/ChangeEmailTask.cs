/*
 * A view-less fragment that runs the change-email API call. RetainInstance keeps it alive across
 * parent recreation, and IsRunning tells a recreated parent that a request is in flight. Results
 * go to the parent fragment through Callback and are dropped when the parent does not implement
 * it.
 */
using System;
using Newtonsoft.Json.Linq;
using Paprika.Shared.Network;
using Paprika.Shared.Utils;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace Paprika.Android.Settings
{
	public class ChangeEmailTask : Fragment
	{
		public interface Callback
		{
			void ChangeEmailComplete (string email, string password, string token);
			void ChangeEmailErrored (Exception e);
		}

		public bool IsRunning { get; set; }
		
		public ChangeEmailTask () : base ()
		{
			RetainInstance = true;
		}

		public async void Perform (string email, string newEmail, string password)
		{
			IsRunning = true;
			try {
				var json = await ApiClient.Shared.ChangeEmailAsync (email, newEmail, password);
				
				// v2 responses carry a token, which is passed on with a null password; other
				// versions pass the password and a null token.
				if (ApiClient.Shared.Version == ApiVersion.v2) {
					var token = (string) json ["token"];
					(ParentFragment as Callback)?.ChangeEmailComplete (newEmail, null, token);
				}
				else {
					(ParentFragment as Callback)?.ChangeEmailComplete (newEmail, password, null);
				}

			} catch (Exception e) {
				Log.Error ("Change Email Failed", e);
				(ParentFragment as Callback)?.ChangeEmailErrored (e);
			}
			// Reached after success or a caught failure alike.
			IsRunning = false;
		}
	}
}
