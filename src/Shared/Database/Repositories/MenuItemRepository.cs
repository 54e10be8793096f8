/*
 * Stores the entries of a menu, each tied to a menu, a meal type, a recipe and a day. Reads by
 * menu order the items by their meal type's position and then their own order_flag, through a LEFT
 * JOIN on meal_types. Rows with status "deleted" are skipped by every read except NextOrderFlag.
 * Populate and Save share the column names, and the base repository executes the SQL.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Repositories
{
    public class MenuItemRepository : BaseRepository<MenuItem>
    {
        public MenuItemRepository() : base("menu_items")
        {

        }

        /// <summary>
        /// Runs the same SQL as FetchMenuItemsForMenu, with the uid taken from query.Menu, which
        /// therefore must not be null. Items whose type matches no meal type have a NULL joined
        /// order_flag and sort first.
        /// </summary>
        public IEnumerable<MenuItem> Fetch(MenuItemQuery query)
        {
            var sql = "SELECT menu_items.* FROM menu_items LEFT JOIN meal_types ON menu_items.type_uid == meal_types.uid WHERE menu_items.status != @status AND menu_items.menu_uid = @menu_uid"
                    + " ORDER BY meal_types.order_flag ASC, menu_items.order_flag ASC";

            var parameters = new Dictionary<string, dynamic>();
            parameters["status"] = "deleted";
            parameters["menu_uid"] = query.Menu.Uid;

            return Select(sql, parameters);
        }

        /// <summary>
        /// Same query as Fetch, for callers that have only the menu's uid.
        /// </summary>
        public IEnumerable<MenuItem> FetchMenuItemsForMenu(string menuUid)
        {
            var sql = "SELECT menu_items.* FROM menu_items LEFT JOIN meal_types ON menu_items.type_uid == meal_types.uid WHERE menu_items.status != @status AND menu_items.menu_uid = @menu_uid"
                    + " ORDER BY meal_types.order_flag ASC, menu_items.order_flag ASC";

            var parameters = new Dictionary<string, dynamic>();
            parameters["status"] = "deleted";
            parameters["menu_uid"] = menuUid;

            return Select(sql, parameters);
        }

        /// <summary>
        /// This has no join, so items sort by their own order_flag only.
        /// </summary>
        public IEnumerable<MenuItem> FetchMenuItemsForRecipe(string recipeUid)
        {
            var sql = "SELECT * FROM menu_items WHERE status != @status AND recipe_uid = @recipe_uid ORDER BY order_flag";

            var parameters = new Dictionary<string, dynamic>();
            parameters["status"] = "deleted";
            parameters["recipe_uid"] = recipeUid;

            return Select(sql, parameters);
        }

        /// <summary>
        /// Finds live menu items that point at the given meal type by its uid.
        /// </summary>
        public IEnumerable<MenuItem> FetchByMealType(MealType mealType)
        {
            var sql = "SELECT * FROM menu_items where type_uid = @type_uid AND status != @status";

            var parameters = new Dictionary<string, dynamic>();
            parameters["status"] = "deleted";
            parameters["type_uid"] = mealType.Uid;

            return Select(sql, parameters);
        }

        /// <summary>
        /// The maximum covers every item on the menu, deleted ones included. An empty menu gives
        /// NULL and so 0; a highest flag of 7 gives 8.
        /// </summary>
        public long NextOrderFlag(string menuUid)
        {
            var sql = "SELECT MAX(order_flag) FROM menu_items WHERE menu_uid = @menu_uid";

            var parameters = new Dictionary<string, dynamic>();
            parameters["menu_uid"] = menuUid;

            var orderFlag = FetchScalar<long?>(sql, parameters);
            if (orderFlag.HasValue)
            {
                return orderFlag.Value + 1;
            }

            return 0;
        }

        protected override void Populate(MenuItem item, DataReader reader)
        {
            item.Id = reader.Get<long>("id");
            item.Uid = reader.Get<string>("uid");
            item.Status = reader.Get<string>("status");
            item.Name = reader.Get<string>("name", "");
            item.OrderFlag = reader.Get<long>("order_flag");
            item.Day = reader.Get<long>("day");
            item.MenuUid = reader.Get<string>("menu_uid");
            item.TypeUid = reader.Get<string>("type_uid");
            item.RecipeUid = reader.Get<string>("recipe_uid");
            item.IsSynced = reader.Get<bool>("is_synced");
            item.SyncHash = reader.Get<string>("sync_hash");
        }

        /// <summary>
        /// Day is stored as a number next to the menu, type and recipe uids; the id is not among
        /// the values passed to InsertOrUpdate.
        /// </summary>
        public override void Save(MenuItem item)
        {
            OrderedDictionary values = new OrderedDictionary
            {
                { "uid", item.Uid },
                { "status", item.Status },
                { "name", item.Name },
                { "order_flag", item.OrderFlag },
                { "day", item.Day },
                { "menu_uid", item.MenuUid },
                { "type_uid", item.TypeUid },
                { "recipe_uid", item.RecipeUid },
                { "is_synced", item.IsSynced },
                { "sync_hash", item.SyncHash },
            };

            InsertOrUpdate(item, values);
        }
    }
}
