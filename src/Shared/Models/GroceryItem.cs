/*
 * Grocery list item that resolves its aisle label and sort order through GroceryManager, exports
 * all its fields for sync, and builds display names from quantity, ingredient and instruction
 * text. Deletion marks synced items deleted and removes unsynced ones directly.
 */
using System;
using System.Collections.Specialized;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Groceries;
using Paprika.Shared.Ingredients;
using Paprika.Shared.Utils;
using CharExtensions = Paprika.Shared.Extensions.CharExtensions;

namespace Paprika.Shared.Models
{
	public class GroceryItem : SyncEntity, ConsolidableItem
	{
		#region Properties

		public string Name { get; set; }
		public string Quantity { get; set; }
		public string Ingredient { get; set; }
		public string Instruction { get; set; }
		public string RecipeName { get; set; }
		public string AisleName { get; set; }
		public string AisleUid { get; set; }
		public string ListUid { get; set; }
		public long OrderFlag { get; set; }
		public bool Purchased { get; set; }
		public bool Separate { get; set; }

		public string AisleTitle
		{
			// Looks up the aisle by uid first, then translates the stored AisleName, then falls
			// back to the Miscellaneous label, so a stale uid still yields a readable title.
			get {
				if (AisleUid != null) {
					var aisle = GroceryManager.Shared.GetAisle(AisleUid);
					if (aisle != null)
						return aisle.DisplayName;
				}
				if (!String.IsNullOrEmpty(AisleName))
					return Localized.GetAisle(AisleName);
				return Localized.Miscellaneous;
			}
		}

		public long AisleOrderFlag
		{
			// Items whose aisle uid is missing or no longer resolves sort with order flag 0.
			get {
				if (AisleUid != null) {
					var aisle = GroceryManager.Shared.GetAisle(AisleUid);
					if (aisle != null)
						return aisle.OrderFlag;
				}
				return 0;
			}
		}

		public string RecipeTitle
		{
			get {
				if (!String.IsNullOrEmpty(RecipeName))
					return RecipeName;
				return Localized.MyItems;
			}
		}

		#endregion

		#region HttpExportable

		public override OrderedDictionary ToDictionary()
		{
			return new()
			{
				{"uid", Uid},
				{"deleted", Status == "deleted"},
				{"name", Name},
				{"order_flag", OrderFlag},
				{"purchased", Purchased},
				{"recipe", RecipeName},
				{"aisle", AisleName},
				{"ingredient", Ingredient},
				{"instruction", Instruction},
				{"quantity", Quantity},
				{"separate", Separate},
				{"aisle_uid", AisleUid},
				{"list_uid", ListUid},
			};
		}

		#endregion

		#region Entity

		public override void DeleteEntity()
		{
			if (IsSynced)
				Repository.GroceryItems.MarkDeleted(this);
			else
				DeleteEntityFromSync();
		}
		public override void DeleteEntityFromSync()
		{
			Repository.GroceryItems.Delete(this);
		}
		#endregion

		/// <summary>
		/// Joins the parts with single spaces, but appends the instruction directly when the text
		/// so far is empty or the instruction starts with a space or with punctuation as
		/// CharExtensions judges it. For example, "2 cups", "flour", "sifted" gives "2 cups flour
		/// sifted", while "", "flour", ", sifted" gives "flour, sifted" if the comma counts as
		/// punctuation. Quantity and instruction must not be null, because their Length is read.
		/// </summary>
		public static string ConstructName(string quantity, string ingredient, string instruction)
		{
			var item = quantity;
			if (item.Length > 0)
				item += " ";
			item += ingredient;
			if (instruction.Length > 0) {
				var c = instruction[0];
				if (item.Length > 0 && !CharExtensions.IsSpace(c) && !CharExtensions.IsPunct(c))
					item += " " + instruction;
				else
					item += instruction;
			}
			return item;
		}
	}
}
