/*
 * Loads every menu matching Query into a fetched collection for MenusFragment.
 */
using Paprika.Android.Base;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;

namespace Paprika.Android.Menus
{
    public class MenusViewModel : FetchedViewModel<Menu>
    {
        public MenuQuery Query { get; set; } = new MenuQuery();

        protected override void PerformLoad()
        {
            // The collection is built from the same query used to fetch, and is assigned only
            // after the results are processed.
            var results = Repository.Menus.FetchMenus(Query);
            var collection = new FetchedCollection<Menu>(Query);
            collection.ProcessResults(results);

            Collection = collection;
        }
    }
}
