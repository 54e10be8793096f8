/*
 * Looks up and stores grocery ingredient rows, each tied to an aisle by the aisle's uid, and every
 * query skips rows whose status is "deleted". FindIngredient and FindIngredientsMatching search by
 * name and FetchByAisle searches by aisle. Populate fills an object from one reader row, and Save
 * passes the column values to the base class's InsertOrUpdate.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Repositories
{
    /// <summary>
    /// Ingredients the user filed under an aisle; names are stored lowercased.
    /// </summary>
    public class GroceryIngredientRepository : BaseRepository<GroceryIngredient>
    {
        public GroceryIngredientRepository() : base("grocery_ingredients")
        {
        }

        public GroceryIngredient FindIngredient(string name)
        {
            var parameters = new Dictionary<string, object> { ["name"] = name, ["status"] = "deleted" };
            // COLLATE NOCASE makes the name match ignore ASCII case. With no match FirstOrDefault
            // gives null, and with several matches only the first row returned is used.
            return Select("SELECT * FROM grocery_ingredients WHERE name = @name COLLATE NOCASE AND status != @status", parameters).FirstOrDefault();
        }

        /// <summary>
        /// Names starting with the text, for autocompletion.
        /// </summary>
        public IEnumerable<GroceryIngredient> FindIngredientsMatching(string text)
        {
            // Appending % turns this into a prefix match, e.g. "tom" becomes "tom%". A null text
            // becomes "%" and matches every name.
            var parameters = new Dictionary<string, object> { ["text"] = text + "%", ["status"] = "deleted" };
            return Select("SELECT * FROM grocery_ingredients WHERE name LIKE @text AND status != @status ORDER BY name", parameters);
        }

        public IEnumerable<GroceryIngredient> FetchByAisle(GroceryAisle aisle)
        {
            // Reading aisle.Uid throws on a null aisle. The rows come back in no set order.
            var parameters = new Dictionary<string, object> { ["aisle_uid"] = aisle.Uid, ["status"] = "deleted" };
            return Select("SELECT * FROM grocery_ingredients WHERE aisle_uid = @aisle_uid AND status != @status", parameters);
        }

        protected override void Populate(GroceryIngredient item, DataReader reader)
        {
            item.Id = reader.Get<long>("id");
            item.Uid = reader.Get<string>("uid");
            item.Status = reader.Get<string>("status");
            item.Name = reader.Get<string>("name", "");
            item.AisleUid = reader.Get<string>("aisle_uid");
            item.IsSynced = reader.Get<bool>("is_synced");
            item.SyncHash = reader.Get<string>("sync_hash");
        }

        public override void Save(GroceryIngredient item)
        {
            // Unlike aisles and bookmarks, ingredients have no order_flag column.
            OrderedDictionary values = new OrderedDictionary
            {
                { "uid", item.Uid },
                { "status", item.Status },
                { "name", item.Name },
                { "aisle_uid", item.AisleUid },
                { "is_synced", item.IsSynced },
                { "sync_hash", item.SyncHash },
            };

            InsertOrUpdate(item, values);
        }
    }
}
