/*
 * Declares grocery list filters and sort orders; Any has the same value as All, so the two names
 * are interchangeable.
 */
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Queries
{
	public enum GroceryListPurchasedFilter
	{
		All,
		Purchased,
		Unpurchased,
		Any = All,
	}

	public enum GroceryListRecipeFilter
	{
		EntireGroceryList,
		MyItems,
		Recipe
	}

	public enum GrocerySortOrder
	{
		Aisle,
		Recipe
	}

}
