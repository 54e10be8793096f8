using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Paprika.Android.Base;
using Paprika.Android.Billing;
using Paprika.Android.Extensions;
using Paprika.Shared.Utils;

namespace Paprika.Android.Trial
{
	/// <summary>
	/// Offers the full version: buy it through the store or restore a purchase the store already holds.
	/// With shouldShowTrial the trial state is shown and the trial can be continued; without it the
	/// screen was opened for a full-version feature (cloud sync). The flags live in Arguments so the
	/// fragment can be recreated.
	/// </summary>
	public class PurchaseFragment : BaseFragment
	{
		public PurchaseFragment() : this(false, true)
		{
		}

		public PurchaseFragment(bool isPhoneLayout, bool shouldShowTrial)
		{
			Arguments = new Bundle();
			Arguments.PutBoolean("is_phone_layout", isPhoneLayout);
			Arguments.PutBoolean("should_show_trial", shouldShowTrial);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			DialogMode = Arguments.GetBoolean("is_phone_layout") ? DialogMode.MatchParent : DialogMode.WrapContentVertical;
			return inflater.Inflate(Resource.Layout.fragment_purchase, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			toolbar.SetTitle(Resource.String.UnlockFullVersion);
			SetNavigationMode(NavigationMode.Close);

			bool shouldShowTrial = Arguments.GetBoolean("should_show_trial");
			string message = shouldShowTrial ? (PurchaseManager.Shared.CheckRecipeLimit() ? null : Localized.ReachedRecipeLimit) : Localized.PaprikaCloudSyncUnavailable;
			view.FindViewById<TextView>(Resource.Id.message_text).Text = message;
			view.FindViewById(Resource.Id.message_text).SetVisible(message != null);
			view.FindViewById(Resource.Id.trial_text).SetVisible(shouldShowTrial);
			view.FindViewById(Resource.Id.continue_button).SetVisible(shouldShowTrial);

			view.FindViewById(Resource.Id.purchase_button).Click += PurchaseClicked;
			view.FindViewById(Resource.Id.restore_button).Click += RestoreClicked;
			view.FindViewById(Resource.Id.continue_button).Click += (sender, e) => Dismiss();
		}

		void PurchaseClicked(object sender, EventArgs e)
		{
			var result = PurchaseManager.Shared.PurchaseFullVersion();
			if (PurchaseManager.Shared.IsFullVersion)
				Dismiss();
			else
				ShowAlert(Localized.Error, result.DebugMessage);
		}

		void RestoreClicked(object sender, EventArgs e)
		{
			PurchaseManager.Shared.CheckForPurchases();
			var purchase = PurchaseManager.Shared.FindExistingPurchaseInDatabase();
			if (purchase == null)
				ShowAlert(Localized.Error, Localized.UnableToFindExistingPurchase);
			else if (purchase.IsRefunded)
				ShowAlert(Localized.Error, Localized.PurchaseHasBeenRefunded);
			else
				Dismiss();
		}
	}
}
