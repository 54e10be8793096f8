// Stand-in for the app store's billing service: nothing can be bought here, so it answers "not purchased".
// Only a test's own call to RecordPurchase adds an owned purchase.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Android.BillingClient.Api
{
	public enum PurchaseState { Unspecified, Purchased, Pending }

	public class Purchase
	{
		public Purchase(string originalJson, string signature) { OriginalJson = originalJson; Signature = signature; }
		public string OriginalJson { get; }
		public string Signature { get; }
		JObject Json => JObject.Parse(OriginalJson);
		public IList<string> Products => new List<string> { (string)Json["productId"] };
		public string PurchaseToken => (string)Json["purchaseToken"];
		// The store's receipt uses 0 for purchased and 4 for pending.
		public PurchaseState PurchaseState => (int?)Json["purchaseState"] == 4 ? PurchaseState.Pending : PurchaseState.Purchased;
	}

	public enum BillingResponseCode { Ok = 0, ItemUnavailable = 4 }

	public class BillingResult
	{
		public BillingResult(BillingResponseCode responseCode, string debugMessage) { ResponseCode = responseCode; DebugMessage = debugMessage; }
		public BillingResponseCode ResponseCode { get; }
		public string DebugMessage { get; }
	}

	public class BillingClient
	{
		static readonly List<Purchase> owned = new List<Purchase>();

		/// <summary>For tests only: the account now owns this purchase.</summary>
		public static void RecordPurchase(Purchase purchase) { lock (owned) owned.Add(purchase); }

		public BillingClient(Content.Context context) { }
		public bool IsReady { get; private set; }
		public void StartConnection() => IsReady = true;
		public void EndConnection() => IsReady = false;
		public IList<Purchase> QueryPurchases() { lock (owned) return owned.ToList(); }
		/// <summary>Nothing is sold here: the purchase flow ends at once without a purchase.</summary>
		public BillingResult LaunchBillingFlow(Android.App.Activity activity, string productId) => new BillingResult(BillingResponseCode.ItemUnavailable, $"The item {productId} is not available for purchase.");
		public Task ConsumeAsync(string purchaseToken) { lock (owned) owned.RemoveAll(p => p.PurchaseToken == purchaseToken); return Task.CompletedTask; }
	}
}
