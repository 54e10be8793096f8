/*
 * Gives each grocery-list purchased filter a localized display title and fixes the order in which
 * the filters are offered. Titles lines up index for index with All.
 */
using System.Collections.Generic;
using System.Linq;

using Paprika.Shared.Utils;

namespace Paprika.Shared.Database.Queries
{
    public static class GroceryListPurchasedFilters
    {
        public static string GetTitle(this GroceryListPurchasedFilter filter)
        {
            switch (filter) {
                case GroceryListPurchasedFilter.All:
                    return Localized.All;

                case  GroceryListPurchasedFilter.Purchased:
                    return Localized.Bought;

                case GroceryListPurchasedFilter.Unpurchased:
                    return Localized.ToBuy;
            }
            // A value outside the three listed cases gets no title.
            return null;

        }

        public static List<GroceryListPurchasedFilter> All = new List<GroceryListPurchasedFilter>
        {
            GroceryListPurchasedFilter.All,
            GroceryListPurchasedFilter.Purchased,
            GroceryListPurchasedFilter.Unpurchased
        };

        /// <summary>
        /// Built once, when the type initializes, from All. It must stay declared after All: static
        /// initializers run in text order, so All would still be null here.
        /// </summary>
        public static string[] Titles = All.Select(o => o.GetTitle()).ToArray();
    }
}
