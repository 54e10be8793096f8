/*
 * Stored purchase record whose raw JSON Data is parsed on demand into PurchaseDetails, which
 * exposes the order, product, state, token and time fields.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Paprika.Shared.Models
{
	public class Purchase
	{
		private PurchaseDetails _details;

		public string ProductId { get; set; }
		public string Data { get; set; }
		public string Signature { get; set; }
		public bool IsRefunded { get; set; }
		public DateTime? LastValidated { get; set; }

		public PurchaseDetails Details
		{
			get {
				// Parses Data once and caches the result, so changing Data afterwards does not
				// update Details.
				if (_details == null)
					_details = new PurchaseDetails(Data);
				return _details;
			}
		}
	}

	public class PurchaseDetails
	{
		public string OrderId { get; set; }
		public string PackageName { get; set; }
		public string ProductId { get; set; }
		public long PurchaseTime { get; set; }
		public string PurchaseState { get; set; }
		public string DeveloperPayload { get; set; }
		public string PurchaseToken { get; set; }

		/// <summary>
		/// PurchaseTime counts milliseconds since the Unix epoch in UTC; for example, 86400000
		/// gives exactly one day after the epoch.
		/// </summary>
		public DateTime PurchaseDate => new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + TimeSpan.FromMilliseconds(PurchaseTime);

		public PurchaseDetails(string json)
		{
			var result = JObject.Parse(json);
			OrderId = (string)result["orderId"];
			PackageName = (string)result["packageName"];
			ProductId = (string)result["productId"];
			PurchaseTime = (long)result["purchaseTime"];
			PurchaseState = (string)result["purchaseState"];
			DeveloperPayload = (string)result["developerPayload"];
			PurchaseToken = (string)result["purchaseToken"];
		}
	}
}
