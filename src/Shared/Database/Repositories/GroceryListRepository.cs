/*
 * Reads and writes grocery list rows as GroceryList objects, with soft-deleted lists left out of
 * the ordered list fetch. Populate and Save use the same column names, and the base repository's
 * Select and InsertOrUpdate run the SQL.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Repositories
{
    public class GroceryListRepository : BaseRepository<GroceryList>
    {
        public GroceryListRepository() : base("grocery_lists")
        {

        }

        /// <summary>
        /// The query argument is ignored, so every call returns the same result as FetchLists.
        /// </summary>
        public IEnumerable<GroceryList> Fetch(GroceryListQuery query)
        {
            return FetchLists();
        }

        /// <summary>
        /// This read does not filter by status. If several rows are flagged is_default, the first
        /// one returned is used; if none is, the result is null.
        /// </summary>
        public GroceryList FetchDefaultList()
        {
            var sql = "SELECT * FROM grocery_lists WHERE is_default = 1";
            return Select(sql).FirstOrDefault();
        }

        /// <summary>
        /// Counts every row, including soft-deleted lists, because the query has no status
        /// condition.
        /// </summary>
        public long FetchListCount()
        {
            var sql = "SELECT count(id) FROM grocery_lists";
            return (long) DatabaseManager.Shared.ExecuteScalar(sql);
        }

        public IEnumerable<GroceryList> FetchLists()
        {
            var sql = "SELECT * FROM grocery_lists WHERE status != @status ORDER BY order_flag";

            var parameters = new Dictionary<string, dynamic>();
            parameters["status"] = "deleted";

            return Select(sql, parameters);
        }

        /// <summary>
        /// Fields are filled from the columns of the same names that Save writes.
        /// </summary>
        protected override void Populate(GroceryList list, DataReader reader)
        {
            list.Id = reader.Get<long>("id");
            list.Uid = reader.Get<string>("uid");
            list.Status = reader.Get<string>("status");
            list.Name = reader.Get<string>("name", "");
            list.RemindersList = reader.Get<string>("reminders_list", "");
            list.OrderFlag = reader.Get<long>("order_flag");
            list.IsDefault = reader.Get<bool>("is_default");
            list.IsSynced = reader.Get<bool>("is_synced");
            list.SyncHash = reader.Get<string>("sync_hash");
        }

        public override void Save(GroceryList list)
        {
            OrderedDictionary values = new OrderedDictionary
            {
                { "uid", list.Uid },
                { "status", list.Status },
                { "name", list.Name },
                { "reminders_list", list.RemindersList },
                { "order_flag", list.OrderFlag },
                { "is_default", list.IsDefault },
                { "is_synced", list.IsSynced },
                { "sync_hash", list.SyncHash },
            };

            InsertOrUpdate(list, values);
        }
    }
}
