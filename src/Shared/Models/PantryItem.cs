/*
 * Pantry item tracking quantity, aisle, stock state and optional purchase and expiration dates.
 * Its aisle label and order resolve through GroceryManager as a grocery item's do. Its title
 * properties sort the item into buckets by comparing its dates with today. Dates are exported for
 * sync via Utils.Date.ToPosix.
 */
using System;
using System.Collections.Specialized;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Extensions;
using Paprika.Shared.Groceries;
using Paprika.Shared.Ingredients;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Models
{
	public class PantryItem : SyncEntity, ConsolidableItem
	{
		#region Properties

		public string Quantity { get; set; }
		public string Ingredient { get; set; }
		public string AisleName { get; set; }
		public string AisleUid { get; set; }
		public DateTime? PurchaseDate { get; set; }
		public DateTime? ExpirationDate { get; set; }
		public bool InStock { get; set; }
		public bool HasExpiration { get; set; }

		public string AisleTitle
		{
			get {
				// Unlike GroceryItem, an empty AisleName still goes to Localized.GetAisle; only
				// null falls back to Miscellaneous.
				if (AisleUid != null) {
					var aisle = GroceryManager.Shared.GetAisle(AisleUid);
					if (aisle != null)
						return aisle.DisplayName;
				}
				if (AisleName != null)
					return Localized.GetAisle(AisleName);
				return Localized.Miscellaneous;
			}
		}

		public long AisleOrderFlag
		{
			get {
				// A missing or unresolved aisle sorts with order flag 0.
				if (AisleUid != null) {
					var aisle = GroceryManager.Shared.GetAisle(AisleUid);
					if (aisle != null)
						return aisle.OrderFlag;
				}
				return 0;
			}
		}

		public string ExpirationTitle
		{
			get {
				// Checks run from past to future, so a date earlier this week is Expired rather
				// than ExpiresThisWeek, and any time on today's date counts as expiring today.
				// HasExpiration is not consulted, only whether ExpirationDate is set.
				if (ExpirationDate != null) {
					if (ExpirationDate.Value < DateTime.Today)
						return Localized.Expired;
					if (DateTime.Today.IsSameDay(ExpirationDate.Value))
						return Localized.ExpiresToday;
					if (DateTime.Today.IsSameWeek(ExpirationDate.Value))
						return Localized.ExpiresThisWeek;
					if (DateTime.Today.IsSameMonth(ExpirationDate.Value))
						return Localized.ExpiresThisMonth;
					return Localized.ExpiresAfterThisMonth;
				}
				return Localized.NoExpirationDate;
			}
		}
		public string PurchasedTitle
		{
			get {
				if (PurchaseDate != null)
				{
					// Any time today or later counts as purchased today; older dates fall into
					// this week, this month, or before that.
					if (PurchaseDate >= DateTime.Today)
						return Localized.PurchasedToday;
					if (DateTime.Today.IsSameWeek(PurchaseDate.Value))
						return Localized.PurchasedThisWeek;
					if (DateTime.Today.IsSameMonth(PurchaseDate.Value))
						return Localized.PurchasedThisMonth;
					return Localized.PurchasedBeforeThisMonth;
				}
				return Localized.NoPurchasedDate;
			}
		}
		public string InStockTitle
		{
			get {
				if (InStock)
					return Localized.InStock;
				return Localized.OutOfStock;
			}
		}
		#endregion

		#region HttpExportable

		public override OrderedDictionary ToDictionary()
		{
			return new() {
				{"uid", Uid},
				{"deleted", Status == "deleted"},
				{"aisle", AisleName},
				{"expiration_date", Utils.Date.ToPosix(ExpirationDate)},
				{"purchase_date", Utils.Date.ToPosix(PurchaseDate)},
				{"has_expiration", HasExpiration},
				{"ingredient", Ingredient},
				{"in_stock", InStock},
				{"quantity", Quantity},
				{"aisle_uid", AisleUid},
			};
		}

		#endregion

		#region Entity

		public override void DeleteEntity()
		{
			if (IsSynced)
				Repository.PantryItems.MarkDeleted(this);
			else
				DeleteEntityFromSync();
		}
		public override void DeleteEntityFromSync()
		{
			Repository.PantryItems.Delete(this);
		}
		#endregion
	}
}
