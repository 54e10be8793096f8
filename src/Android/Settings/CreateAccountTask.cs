using System;
using Paprika.Shared.Models;
using Paprika.Shared.Network;
using Paprika.Shared.Utils;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace Paprika.Android.Settings
{
	/// <summary>
	/// Headless fragment kept across recreation, like LoginTask: the account is created with the
	/// stored purchase and the result goes to whichever parent is attached when it finishes.
	/// </summary>
	public class CreateAccountTask : Fragment
	{
		public interface Callback
		{
			void CreateAccountComplete (string email, string token);
			void CreateAccountErrored (Exception e);
		}

		public bool IsCreatingAccount { get; set; }

		public CreateAccountTask () : base ()
		{
			RetainInstance = true;
		}

		public async void PerformCreateAccount (string email, string password)
		{
			IsCreatingAccount = true;
			try {
				Purchase purchase = Billing.PurchaseManager.Shared.FindExistingPurchaseInDatabase ();
				if (purchase == null) {
					throw new Exception ("A purchase receipt is required.");
				}

				var json = await ApiClient.Shared.CreateAccountAsync (email, password, purchase);
				(ParentFragment as Callback)?.CreateAccountComplete (email, (string) json ["token"]);
			} catch (Exception e) {
				Log.Error ("Create Account Failed", e);
				(ParentFragment as Callback)?.CreateAccountErrored (e);
			}
			IsCreatingAccount = false;
		}
	}
}
