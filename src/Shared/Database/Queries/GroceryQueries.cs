/*
 * Defines the filtering and sorting rules for grocery items, aisles and lists, plus the display
 * titles for grocery sort orders. Each query class overrides Evaluate to accept or reject one
 * stored object, and overrides Comparer to supply the ordering. GroceryItemQuery holds the current
 * choices as settable properties: list, purchased and recipe filters, search text and sort order.
 * Evaluate and Comparer read these properties when they run, so set them first. Its sort keys
 * accept both single GroceryItem objects and ConsolidatedItem<GroceryItem> groups.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using System.Collections;

using Paprika.Shared.Models;
using Paprika.Shared.Database.Comparers;

namespace Paprika.Shared.Database.Queries
{
	public static class GrocerySortOrders
	{
		/// <summary>
		/// Maps a sort order to its localized label; any value other than Aisle or Recipe yields
		/// null.
		/// </summary>
		public static string GetTitle(this Paprika.Shared.Database.Queries.GrocerySortOrder order)
		{
			switch (order)
			{
				case GrocerySortOrder.Aisle:
					return Utils.Localized.Aisle;
				case GrocerySortOrder.Recipe:
					return Utils.Localized.Recipe;
                default:
                    return null;
			}
		}

        public static List<GrocerySortOrder> All = new List<GrocerySortOrder>() { GrocerySortOrder.Aisle, GrocerySortOrder.Recipe };
        /// <summary>
        /// Filled from All during static initialization, which runs in declaration order, so it
        /// must stay declared after All; Titles[i] is the label of All[i].
        /// </summary>
        public static string[] Titles = All.Select(o => o.GetTitle ()).ToArray ();
    }

	public class GroceryItemQuery : Paprika.Shared.Database.Queries.Query
	{
		public GrocerySortOrder SortOrder { get; set; }
        public GroceryListPurchasedFilter Purchased { get; set; }
        public GroceryListRecipeFilter Recipe { get; set; }
        public string RecipeName { get; set; }

		/// <summary>
		/// Defaults to the last viewed list when the query is constructed; Evaluate reads List.Uid,
		/// so List must be non-null by then.
		/// </summary>
		public GroceryList List { get; set; } = Groceries.GroceryManager.Shared.GetLastViewedList();
		public string SearchText { get; set; } = "";
		public bool IsSearching { get; set; }

		public override bool Evaluate(object obj)
		{
			GroceryItem item = (GroceryItem)obj;

			// Items marked with Status "deleted" are rejected before any other test.
			if (item.Status == "deleted")
				return false;

            // Purchased and Unpurchased keep only items with the matching flag; any other filter
            // value lets both through.
            switch (Purchased)
            {
                case GroceryListPurchasedFilter.Purchased:
                    if (item.Purchased == false)
                        return false;
                    break;
                case GroceryListPurchasedFilter.Unpurchased:
                    if (item.Purchased == true)
                        return false;
                    break;
            }

			// MyItems keeps only items with a null or empty recipe name; Recipe keeps only items
			// whose RecipeName equals this query's RecipeName exactly, case included.
			switch (Recipe)
			{
				case GroceryListRecipeFilter.MyItems:
                    if (string.IsNullOrEmpty(item.RecipeName) == false)
						return false;
					break;
				case GroceryListRecipeFilter.Recipe:
                    if (item.RecipeName != RecipeName)
						return false;
					break;
			}

			if (item.ListUid != List.Uid)
				return false;

            // A null or empty SearchText skips the search. Otherwise Ingredient must contain it,
            // ignoring case, so "milk" matches "Whole Milk". Items with a null Ingredient are
            // rejected.
            if(string.IsNullOrEmpty(SearchText) == false)
            {
                if (item.Ingredient == null || item.Ingredient.IndexOf (SearchText, StringComparison.OrdinalIgnoreCase) == -1)
                    return false;
            }

			return true;
		}

		/// <summary>
		/// A new comparer is built on each get from the current SortOrder; an unlisted sort order
		/// returns null.
		/// </summary>
		public override IComparer<object> Comparer
		{
			get
			{
				switch (SortOrder)
				{
					case GrocerySortOrder.Aisle:
						// Aisle keys, passed in this order: aisle order flag, ingredient, then
						// name. For a consolidated group each key is read from its first item, so
						// Items must be non-empty. Any other object gets 0 or an empty string.
						return new CompoundComparer(new IComparer<object>[]
						{
							new LongComparer<object>(o =>
						    	{
						    		GroceryItem item = o as GroceryItem;
						    		if (item != null)
						    			return item.AisleOrderFlag;
						    		
						    		var consolidatedItem = o as Ingredients.ConsolidatedItem<GroceryItem>;
						    		if(consolidatedItem != null)
						    			return consolidatedItem.Items.First().AisleOrderFlag;

						    		return 0;
						    	}),

							new StringComparer<object>(o =>
						    	{
						    		GroceryItem item = o as GroceryItem;
						    		if (item != null)
						    			return item.Ingredient;

						    		var consolidatedItem = o as Ingredients.ConsolidatedItem<GroceryItem>;
						    		if(consolidatedItem != null)
						    			return consolidatedItem.Items.First().Ingredient;

						    		return "";
						    	}),
						
							new StringComparer<object>(o =>
						    	{
						    		GroceryItem item = o as GroceryItem;
						    		if (item != null)
						    			return item.Name;
						    		
						    		var consolidatedItem = o as Ingredients.ConsolidatedItem<GroceryItem>;
						    		if(consolidatedItem != null)
						    			return consolidatedItem.Items.First().Name;

						    		return "";
						    	}),
						});
					case GrocerySortOrder.Recipe:
						// Recipe keys: recipe name, ingredient, then name, each read the same way
						// as the Aisle keys.
						return new CompoundComparer(new IComparer<object>[]
						{
							new StringComparer<object>(o =>
						    	{
						    		GroceryItem item = o as GroceryItem;
						    		if (item != null)
						    			return item.RecipeName;

						    		var consolidatedItem = o as Ingredients.ConsolidatedItem<GroceryItem>;
						    		if(consolidatedItem != null)
						    			return consolidatedItem.Items.First().RecipeName;

						    		return "";
						    	}),
							new StringComparer<object>(o =>
						    	{
						    		GroceryItem item = o as GroceryItem;
						    		if (item != null)
						    			return item.Ingredient;

						    		var consolidatedItem = o as Ingredients.ConsolidatedItem<GroceryItem>;
						    		if(consolidatedItem != null)
						    			return consolidatedItem.Items.First().Ingredient;

						    		return "";
						    	}),
							new StringComparer<object>(o =>
						    	{
						    		GroceryItem item = o as GroceryItem;
						    		if (item != null)
						    			return item.Name;
						    		
						    		var consolidatedItem = o as Ingredients.ConsolidatedItem<GroceryItem>;
						    		if(consolidatedItem != null)
						    			return consolidatedItem.Items.First().Name;

						    		return "";
						    	}),
						});
					default: 
						return null;
				}
			}
		}
	}

	/// <summary>
	/// Accepts every aisle not marked deleted and orders aisles by OrderFlag.
	/// </summary>
	public class GroceryAisleQuery : Paprika.Shared.Database.Queries.Query
	{
		public override bool Evaluate(object obj)
		{
			GroceryAisle item = (GroceryAisle)obj;

			if (item.Status == "deleted")
				return false;

			return true;
		}

		public override IComparer<object> Comparer
		{
			get
			{
				return new LongComparer<GroceryAisle>(o => o.OrderFlag);
			}
		}
	}

	/// <summary>
	/// Same rule for grocery lists: drop those marked deleted and order the rest by OrderFlag.
	/// </summary>
	public class GroceryListQuery: Paprika.Shared.Database.Queries.Query
	{
		public override bool Evaluate(object obj)
		{
			GroceryList item = (GroceryList)obj;

			if (item.Status == "deleted")
				return false;

			return true;
		}

		public override IComparer<object> Comparer
		{
			get
			{
				return new LongComparer<GroceryList>(o => o.OrderFlag);
			}
		}
	}
}
