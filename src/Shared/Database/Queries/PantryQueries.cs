/*
 * Provides the pantry item query and the titles of its four sort orders. PantryItemQuery hides
 * items marked deleted. When SearchText is set, it also hides items whose ingredient does not
 * contain that text. Its Comparer chooses a sequence of sort keys from SortOrder, and every
 * sequence ends with the ingredient name.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using System.Collections;

using Paprika.Shared.Models;
using Paprika.Shared.Database.Comparers;

namespace Paprika.Shared.Database.Queries
{
    public static class PantrySortOrders
    {
        /// <summary>
        /// Returns the localized label for each of the four sort orders and null for any other
        /// value.
        /// </summary>
        public static string GetTitle(this Paprika.Shared.Database.Queries.PantrySortOrder order)
        {
            switch (order)
            {
                case PantrySortOrder.Aisle:
                	return Utils.Localized.Aisle;
                case PantrySortOrder.Added:
                	return Utils.Localized.DateAdded;
                case PantrySortOrder.Expires:
                    return Utils.Localized.ExpirationDate;
                case PantrySortOrder.InStock:
                	return Utils.Localized.InStock;
                default: 
                    return null;
            }
        }

        public static List<PantrySortOrder> All = new List<PantrySortOrder>() { PantrySortOrder.Aisle, PantrySortOrder.Added, PantrySortOrder.Expires, PantrySortOrder.InStock };
        /// <summary>
        /// Must stay declared after All because static fields initialize in order; Titles[i] labels
        /// All[i].
        /// </summary>
        public static string[] Titles = All.Select(o => o.GetTitle()).ToArray();
    }

    public class PantryItemQuery : Query
    {
        public PantrySortOrder SortOrder { get; set; }
        public string SearchText { get; set; } = "";
        public bool IsSearching { get; set; }

        public override bool Evaluate(object obj)
        {
            PantryItem item = (PantryItem)obj;

            if (item.Status == "deleted")
                return false;

            // Case-insensitive substring match on Ingredient, skipped when SearchText is null or
            // empty; a null Ingredient fails any search.
            if (string.IsNullOrEmpty(SearchText) == false)
            {
                if (item.Ingredient == null || item.Ingredient.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) == -1)
                    return false;
            }

            return true;
        }

        public override IComparer<object> Comparer
        {
            get
            {
                // A new comparer is built on each get; an unlisted SortOrder yields null.
                switch (SortOrder)
                {
                    case PantrySortOrder.Aisle:
                        return new CompoundComparer(new IComparer<object>[]
                        {
                            new LongComparer<PantryItem>(o => o.AisleOrderFlag),
                            new StringComparer<PantryItem>(o => o.Ingredient),
                        });

                    // InStock uses the in-stock flag as its first key and the ingredient name as
                    // its second.
                    case PantrySortOrder.InStock:
                        return new CompoundComparer(new IComparer<object>[]
                        {
                            new BoolComparer<PantryItem>(o => o.InStock),
                            new StringComparer<PantryItem>(o => o.Ingredient),
                        });

                    case PantrySortOrder.Added:
                        return new CompoundComparer(new IComparer<object>[]
                        {
                            new DateTimeComparer<PantryItem>(o => o.PurchaseDate, false),
                            new StringComparer<PantryItem>(o => o.Ingredient),
                        });

                    case PantrySortOrder.Expires:
                        // Expires keys in order: whether the item has an expiration, the
                        // expiration date, then the ingredient.
                        return new CompoundComparer(new IComparer<object>[]
                        {
                            new BoolComparer<PantryItem>(o => o.HasExpiration),
                            new DateTimeComparer<PantryItem>(o => o.ExpirationDate, false),
                            new StringComparer<PantryItem>(o => o.Ingredient)
                        });

                    default: 
                        return null;
                }
            }
        }
    }
}
