/*
 * Builds and runs the SQLite queries for the items on a grocery list, and maps item rows to and
 * from GroceryItem objects through the base repository's Select, FetchScalar and InsertOrUpdate
 * helpers. Fetch turns a GroceryItemQuery into a WHERE clause plus named parameters and picks an
 * ORDER BY from the query's sort order. Rows whose status is "deleted" stay in the table but are
 * filtered out by every read except NextOrderFlag. Populate and Save share the same column names,
 * so a column added to one needs the same name in the other.
 */
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Database.Queries;
using System.Collections.Specialized;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Repositories
{
    public class GroceryItemRepository : BaseRepository<GroceryItem>
    {
        public GroceryItemRepository() : base("grocery_items")
        {

        }

        /// <summary>
        /// The query must carry a List, because query.List.Uid is read without a check. The LEFT
        /// JOIN to grocery_aisles keeps items that have no matching aisle and exists so the aisle
        /// sort can order by the aisle's order_flag.
        /// </summary>
        public IEnumerable<GroceryItem> Fetch(GroceryItemQuery query)
        {
            var sql = "SELECT grocery_items.* FROM grocery_items LEFT JOIN grocery_aisles ON grocery_items.aisle_uid == grocery_aisles.uid";

            var conditions = new List<string>();
            var parameters = new Dictionary<string, dynamic>();

            // Items are soft-deleted: they keep a status of "deleted" rather than being removed,
            // so every list read has to exclude them.
            conditions.Add("grocery_items.status != @status");
            parameters["status"] = "deleted";

            conditions.Add("list_uid == @list_uid");
            parameters["list_uid"] = query.List.Uid;

            // Only Purchased and Unpurchased add a condition; any other filter value leaves
            // purchased and unpurchased items together.
            switch (query.Purchased)
            {
                case GroceryListPurchasedFilter.Purchased:
                    conditions.Add("purchased == @purchased");
                    parameters["purchased"] = true;
                    break;

                case GroceryListPurchasedFilter.Unpurchased:
                    conditions.Add("purchased == @purchased");
                    parameters["purchased"] = false;
                    break;
            }

            // MyItems keeps items added by hand, which have a null recipe_name; Recipe keeps only
            // items whose recipe_name equals query.RecipeName.
            switch (query.Recipe)
            {
                case GroceryListRecipeFilter.MyItems:
                    conditions.Add("recipe_name IS NULL");
                    break;

                case GroceryListRecipeFilter.Recipe:
                    conditions.Add("recipe_name == @recipe_name");
                    parameters["recipe_name"] = query.RecipeName;
                    break;
            }

            // A blank search adds nothing. Otherwise the text is wrapped in % for a substring
            // match, so "egg" matches an ingredient of "Eggs, large", since SQLite's LIKE ignores
            // ASCII case.
            if (query.SearchText != null && !query.SearchText.IsBlank())
            {
                parameters["text"] = $"%{query.SearchText}%";
                conditions.Add("ingredient LIKE @text");
            }

            // Example: Unpurchased, MyItems and search "egg" give WHERE grocery_items.status !=
            // @status AND list_uid == @list_uid AND purchased == @purchased AND recipe_name IS
            // NULL AND ingredient LIKE @text.
            sql += " WHERE " + string.Join(" AND ", conditions);
            sql += " ORDER BY ";
            // The aisle sort puts items without a matching aisle first, because their joined
            // order_flag is NULL and SQLite sorts NULL lowest in ascending order.
            switch (query.SortOrder)
            {
                case GrocerySortOrder.Aisle:
                    sql += "grocery_aisles.order_flag ASC, grocery_items.ingredient COLLATE NOCASE ASC, grocery_items.name COLLATE NOCASE ASC";
                    break;

                case GrocerySortOrder.Recipe:
                    sql += "grocery_items.recipe_name COLLATE NOCASE ASC, grocery_items.ingredient COLLATE NOCASE ASC, grocery_items.name COLLATE NOCASE ASC";
                    break;
            }

            return Select(sql, parameters);
        }

        /// <summary>
        /// MAX returns NULL when the list has no items, which gives 0; a maximum of 4 gives 5.
        /// Deleted items still count toward the maximum.
        /// </summary>
        public long NextOrderFlag(string listUid)
        {
            var sql = "SELECT MAX(order_flag) FROM grocery_items WHERE list_uid = @list_uid";

            var parameters = new Dictionary<string, dynamic>();
            parameters["list_uid"] = listUid;

            var orderFlag = FetchScalar<long?>(sql, parameters);
            if (orderFlag.HasValue)
            {
                return orderFlag.Value + 1;
            }

            return 0;
        }

        /// <summary>
        /// Goes straight to ExecuteReader and not through Select, because each row becomes a plain
        /// recipe name, not a GroceryItem. DISTINCT drops duplicates, and COLLATE NOCASE sorts the
        /// names without regard to case.
        /// </summary>
        public IEnumerable<string> FetchRecipeNames(GroceryList list)
        {
            var sql = "SELECT DISTINCT recipe_name FROM grocery_items WHERE recipe_name IS NOT NULL AND status != @status AND list_uid == @list_uid ORDER BY recipe_name COLLATE NOCASE"
                    + " ASC";

            var parameters = new Dictionary<string, dynamic>();
            parameters["list_uid"] = list.Uid;
            parameters["status"] = "deleted";

            return DatabaseManager.Shared.ExecuteReader(sql, parameters, reader =>
            {
                return reader.Get<string>("recipe_name");
            });
        }

        public IEnumerable<GroceryItem> FetchByAisle(GroceryAisle aisle)
        {
            var sql = "SELECT * FROM grocery_items where aisle_uid = @aisle_uid AND status != @status";

            var parameters = new Dictionary<string, dynamic>();
            parameters["status"] = "deleted";
            parameters["aisle_uid"] = aisle.Uid;

            return Select(sql, parameters);
        }

        /// <summary>
        /// The id column is left out; InsertOrUpdate receives the item itself together with these
        /// column-to-value pairs.
        /// </summary>
        public override void Save(GroceryItem item)
        {
            OrderedDictionary values = new()
            {
                { "uid", item.Uid },
                { "status", item.Status },
                { "name", item.Name },
                { "quantity", item.Quantity },
                { "ingredient", item.Ingredient },
                { "instruction", item.Instruction },
                { "recipe_name", item.RecipeName },
                { "aisle_name", item.AisleName },
                { "aisle_uid", item.AisleUid },
                { "list_uid", item.ListUid },
                { "order_flag", item.OrderFlag },
                { "purchased", item.Purchased },
                { "separate", item.Separate },
                { "is_synced", item.IsSynced },
                { "sync_hash", item.SyncHash },
            };

            InsertOrUpdate(item, values);
        }

        /// <summary>
        /// The text columns read with a second argument of "" come back as that fallback and not as
        /// null.
        /// </summary>
        protected override void Populate(GroceryItem item, DataReader reader)
        {
            item.Id = reader.Get<long>("id");
            item.Uid = reader.Get<string>("uid");
            item.Status = reader.Get<string>("status");
            item.Name = reader.Get<string>("name", "");
            item.Quantity = reader.Get<string>("quantity", "");
            item.Ingredient = reader.Get<string>("ingredient", "");
            item.Instruction = reader.Get<string>("instruction", "");
            item.RecipeName = reader.Get<string>("recipe_name");
            item.AisleName = reader.Get<string>("aisle_name");
            item.AisleUid = reader.Get<string>("aisle_uid");
            item.ListUid = reader.Get<string>("list_uid");
            item.OrderFlag = reader.Get<long>("order_flag");
            item.Purchased = reader.Get<bool>("purchased");
            item.Separate = reader.Get<bool>("separate");
            item.IsSynced = reader.Get<bool>("is_synced");
            item.SyncHash = reader.Get<string>("sync_hash");
        }
    }
}
