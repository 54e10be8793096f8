using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.BillingClient.Api;
using Android.Content;
using Paprika.Shared.Database.Repositories;
using Purchase = Paprika.Shared.Models.Purchase;

namespace Paprika.Android.Billing
{
	/// <summary>
	/// Licence state. The full version is a stored purchase of the full-version product that is not
	/// refunded; CheckForPurchases stores what the billing service reports as owned. Without one the
	/// app is a trial that holds at most TrialRecipeLimit recipes.
	/// </summary>
	public partial class PurchaseManager
	{
		public const string FullVersionProductId = "full_version";
		public const int TrialRecipeLimit = 20;

		private static readonly Lazy<PurchaseManager> _Shared = new Lazy<PurchaseManager>(() => new PurchaseManager());

		public static PurchaseManager Shared => _Shared.Value;

		private BillingClient billingClient;
		private Activity activity;

		public void Connect(Context context)
		{
			billingClient = new BillingClient(context);
			billingClient.StartConnection();
		}

		public void Activate(Activity activity)
		{
			this.activity = activity;
		}

		public void Dectivate()
		{
			activity = null;
		}

		public void CheckForPurchases()
		{
			if (billingClient == null || !billingClient.IsReady)
				return;

			foreach (var owned in billingClient.QueryPurchases())
			{
				if (owned.PurchaseState == PurchaseState.Purchased && owned.Products.Contains(FullVersionProductId))
				{
					Repository.Purchases.Save(new Purchase { ProductId = FullVersionProductId, Data = owned.OriginalJson, Signature = owned.Signature, LastValidated = DateTime.Now });
				}
			}
		}

		/// <summary>
		/// Starts the store's purchase flow for the full version; what the store then reports as owned
		/// is stored as CheckForPurchases does.
		/// </summary>
		public BillingResult PurchaseFullVersion()
		{
			var result = billingClient.LaunchBillingFlow(activity, FullVersionProductId);
			CheckForPurchases();
			return result;
		}

		public bool IsFullVersion
		{
			get
			{
				var purchase = FindExistingPurchaseInDatabase();
				return purchase != null && !purchase.IsRefunded;
			}
		}

		/// <summary>
		/// True when another recipe may be added; trashed recipes count too.
		/// </summary>
		public bool CheckRecipeLimit()
		{
			return IsFullVersion || Repository.Recipes.GetRecipeCount() < TrialRecipeLimit;
		}

		public Purchase FindExistingPurchaseInDatabase()
		{
			return Repository.Purchases.FindPurchases().FirstOrDefault(p => p.ProductId == FullVersionProductId);
		}

		/// <summary>
		/// Debug: gives the owned purchases back to the billing service and forgets the stored ones,
		/// so the app is a trial again.
		/// </summary>
		public async Task ResetTrial()
		{
			foreach (var owned in billingClient?.QueryPurchases() ?? new System.Collections.Generic.List<global::Android.BillingClient.Api.Purchase>())
				await billingClient.ConsumeAsync(owned.PurchaseToken);
			RemovePurchase();
		}

		public bool RemovePurchase()
		{
			var purchase = FindExistingPurchaseInDatabase();
			if (purchase == null)
				return false;
			Repository.Purchases.Delete(purchase);
			return true;
		}
	}
}
