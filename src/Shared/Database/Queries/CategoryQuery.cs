/*
 * Filters and orders recipe categories for a query. Evaluate admits an item only if it is not
 * deleted and, when VerifyParent is set, sits directly under Parent. Comparer supplies a two-key
 * ordering chosen by SortOrder.
 */
using System.Collections.Generic;

using Paprika.Shared.Database.Comparers;
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Queries
{
    public class CategoryQuery : Query
    {
        public CategorySortOrder SortOrder { get; set; }

        public RecipeCategory Parent { get; set; }

        public bool VerifyParent { get; set; } = true;

        public override bool Evaluate(object obj)
        {
            // Any object that is not a RecipeCategory throws InvalidCastException here.
            var item = (RecipeCategory)obj;
            if (item.Status == "deleted")
            {
                return false;
            }

            if (VerifyParent)
            {
                // A null Parent compares against null, so only top-level categories (null
                // ParentUid) pass. Otherwise only children whose ParentUid equals Parent.Uid pass.
                if (item.ParentUid != Parent?.Uid)
                {
                    return false;
                }   
            }

            return true;
        }

        public override IComparer<object> Comparer
        {
            get
            {
                switch (SortOrder)
                {
                    case CategorySortOrder.Name:
                        // Name is the first key and OrderFlag breaks ties; the OrderFlag case
                        // below swaps the two keys.
                        return new CompoundComparer(
                            new StringComparer<RecipeCategory>(o => o.Name, true),
                            new LongComparer<RecipeCategory>(o => o.OrderFlag, true));

                    case CategorySortOrder.OrderFlag:
                        return new CompoundComparer(
                            new LongComparer<RecipeCategory>(o => o.OrderFlag, true),
                            new StringComparer<RecipeCategory>(o => o.Name, true));

                    default:
                        // Any other SortOrder leaves the query without a comparer.
                        return null;
                }
            }
        }
    }
}
