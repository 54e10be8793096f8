/*
 * Reads and writes pantry items in the pantry_items table through the shared repository base.
 * Fetch turns a PantryItemQuery into one SQL statement with bound parameters, FetchByAisle lists
 * one aisle's items, Save maps an item's properties to columns, and Populate maps a result row
 * back, so the column names in Save and Populate must stay in step. Both queries leave out rows
 * whose status is "deleted".
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Paprika.Shared.Database;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Repositories
{
    public class PantryItemRepository : BaseRepository<PantryItem>
    {
        public PantryItemRepository() : base("pantry_items")
        {
        }

        public IEnumerable<PantryItem> Fetch(PantryItemQuery query)
        {
            // The left join keeps items that have no matching aisle row. The Aisle sort needs the
            // join because it orders by grocery_aisles.order_flag.
            string sql = "SELECT pantry_items.* FROM pantry_items LEFT JOIN grocery_aisles ON pantry_items.aisle_uid == grocery_aisles.uid";

            var clauses = new List<string>();
            var parameters = new Dictionary<string, object>();

            // The deleted filter is always added, so the WHERE appended below never joins an empty
            // clause list.
            clauses.Add("pantry_items.status != @status");
            parameters["status"] = "deleted";

            if (query.SearchText != null && !query.SearchText.IsBlank())
            {
                // The search text is wrapped in percent signs for a substring match, so "egg"
                // becomes "%egg%" and also matches "eggplant".
                parameters["text"] = "%" + query.SearchText + "%";
                clauses.Add("ingredient LIKE @text");
            }

            sql  += " WHERE " + string.Join(" AND ", clauses);
            sql  += " ORDER BY ";
            switch (query.SortOrder)
            {
                // Every sort ends with the ingredient compared case-insensitively, so items tied
                // on the earlier keys come out alphabetically.
                case PantrySortOrder.Aisle:
                    sql += "grocery_aisles.order_flag ASC, pantry_items.ingredient COLLATE NOCASE ASC";
                    break;
                case PantrySortOrder.Added:
                    sql += "pantry_items.purchase_date DESC, pantry_items.ingredient COLLATE NOCASE ASC";
                    break;
                case PantrySortOrder.Expires:
                    // Sorting has_expiration descending puts items that carry an expiration ahead
                    // of the rest, and among those the soonest date comes first.
                    sql += "pantry_items.has_expiration DESC, pantry_items.expiration_date ASC, pantry_items.ingredient COLLATE NOCASE ASC";
                    break;
                case PantrySortOrder.InStock:
                    sql += "pantry_items.in_stock ASC, pantry_items.ingredient COLLATE NOCASE ASC";
                    break;
            }

            return Select(sql, parameters);
        }

        public IEnumerable<PantryItem> FetchByAisle(GroceryAisle aisle)
        {
            // Unlike Fetch, this reads only pantry_items and has no ORDER BY, so rows come back in
            // whatever order the database returns them.
            string sql = "SELECT * FROM pantry_items where aisle_uid = @aisle_uid AND status != @status";

            var parameters = new Dictionary<string, object>();
            parameters["status"]    = "deleted";
            parameters["aisle_uid"] = aisle.Uid;

            return Select(sql, parameters, null);
        }

        public override void Save(PantryItem item)
        {
            // The id column is not written here, although Populate reads it back. InsertOrUpdate
            // receives the item itself alongside these values.
            var values = new OrderedDictionary
            {
                { "uid", item.Uid },
                { "status", item.Status },
                { "quantity", item.Quantity },
                { "ingredient", item.Ingredient },
                { "aisle_name", item.AisleName },
                { "aisle_uid", item.AisleUid },
                { "purchase_date", item.PurchaseDate },
                { "expiration_date", item.ExpirationDate },
                { "has_expiration", item.HasExpiration },
                { "in_stock", item.InStock },
                { "is_synced", item.IsSynced },
                { "sync_hash", item.SyncHash }
            };
            
            InsertOrUpdate(item, values);
        }

        protected override void Populate(PantryItem item, DataReader reader)
        {
            item.Id              = reader.Get<long>("id");
            item.Uid             = reader.Get<string>("uid");
            item.Status          = reader.Get<string>("status");
            // Quantity and Ingredient pass an empty string as a second argument to Get, unlike the
            // other text columns.
            item.Quantity        = reader.Get<string>("quantity", "");
            item.Ingredient      = reader.Get<string>("ingredient", "");
            item.AisleName       = reader.Get<string>("aisle_name");
            item.AisleUid        = reader.Get<string>("aisle_uid");
            item.PurchaseDate    = reader.Get<System.DateTime?>("purchase_date");
            item.ExpirationDate  = reader.Get<System.DateTime?>("expiration_date");
            item.HasExpiration   = reader.Get<bool>("has_expiration");
            item.InStock         = reader.Get<bool>("in_stock");
            item.IsSynced        = reader.Get<bool>("is_synced");
            item.SyncHash        = reader.Get<string>("sync_hash");
        }
    }
}
