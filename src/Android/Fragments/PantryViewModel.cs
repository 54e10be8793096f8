/*
 * Loads pantry items for the current PantryItemQuery and wraps them in a sectioned collection
 * whose section names follow the sort order.
 */
using Paprika.Android.Base;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;

namespace Paprika.Android.Fragments
{
    public class PantryViewModel : FetchedViewModel<PantryItem>
	{
        public PantryItemQuery Query { get; set; } = new PantryItemQuery();

        protected override void PerformLoad()
        {
            var items = Repository.PantryItems.Fetch(Query);

            var collection = new FetchedCollection<PantryItem>(this.Query);
            // The callback reads Query.SortOrder each time it runs. Aisle, added, expires and
            // in-stock orders group items by the matching title, and any other order yields null.
            collection.SectionNameCallback = (o) =>
            {
                var item = (PantryItem)o;
                return Query.SortOrder switch
                {
                    PantrySortOrder.Aisle => item.AisleTitle,
                    PantrySortOrder.Added => item.PurchasedTitle,
                    PantrySortOrder.Expires => item.ExpirationTitle,
                    PantrySortOrder.InStock => item.InStockTitle,
                    _ => null,
                };
            };
            collection.ProcessResults(items);
            // Collection is replaced only after the results have been processed.
            this.Collection = collection;
        }
	}
}
