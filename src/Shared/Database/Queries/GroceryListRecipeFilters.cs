/*
 * Maps grocery-list recipe filters to localized titles and lists the filters offered. Titles is
 * built from All, so Titles[i] names All[i].
 */
using System.Collections.Generic;
using System.Linq;

using Paprika.Shared.Utils;

namespace Paprika.Shared.Database.Queries
{
    public static class GroceryListRecipeFilters
    {
        public static string GetTitle(this GroceryListRecipeFilter filter)
        {
            switch (filter) {
                case GroceryListRecipeFilter.EntireGroceryList:
                    return Localized.EntireGroceryList;

                case  GroceryListRecipeFilter.MyItems:
                    return Localized.MyItems;

                case GroceryListRecipeFilter.Recipe:
                    return Localized.Recipe;
            }
            return null;

        }

        /// <summary>
        /// Only two filters are listed, so Recipe gets a title from GetTitle but has no entry here
        /// or in Titles.
        /// </summary>
        public static List<GroceryListRecipeFilter> All = new List<GroceryListRecipeFilter>
        {
            GroceryListRecipeFilter.EntireGroceryList,
            GroceryListRecipeFilter.MyItems
        };

        /// <summary>
        /// Depends on All already being set, since static fields initialize in declaration order.
        /// </summary>
        public static string[] Titles = All.Select(o => o.GetTitle()).ToArray();
    }
}
