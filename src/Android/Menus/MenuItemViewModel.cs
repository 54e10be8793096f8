/*
 * Loads one menu's items into a sectioned collection, grouped by each item's day title. Nothing
 * loads until Menu is set, so MenuFragment must assign it before loading starts.
 */
using Paprika.Android.Base;
using Paprika.Shared.Database.Collections;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;

namespace Paprika.Android.Menus
{
    public class MenuItemViewModel : FetchedViewModel<MenuItem>
    {
        public Menu Menu { get; set; }

        public MenuItemQuery Query { get; set; } = new MenuItemQuery();

        protected override void PerformLoad()
        {
            // With no menu the load leaves Collection unset, and MenuFragment.FetchComplete also
            // returns early in that case.
            if (Menu == null)
            {
                return;
            }

            // The query is scoped to this menu before fetching, and the collection gets the same
            // query.
            Query.Menu = Menu;

            var results = Repository.MenuItems.Fetch(Query);
            var collection = new FetchedMenuItemCollection(Query);
            collection.Menu = Menu;
            // Section headers take their names from each item's DayTitle.
            collection.SectionNameCallback = (o) => ((MenuItem)o).DayTitle;
            collection.ProcessResults(results);

            // Collection is assigned only once the results are fully processed.
            Collection = collection;
        }
    }
}
