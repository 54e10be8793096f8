using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Extensions;
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Repositories
{
    /// <summary>
    /// Stores grocery aisles; built-in aisles are stored under their English names.
    /// </summary>
    public class GroceryAisleRepository : BaseRepository<GroceryAisle>
    {
        public GroceryAisleRepository() : base("grocery_aisles")
        {
        }

        /// <summary>
        /// The query argument is not used; every aisle not deleted is returned in order.
        /// </summary>
        public IEnumerable<GroceryAisle> Fetch(GroceryAisleQuery query)
        {
            return FetchAisles();
        }

        public IEnumerable<GroceryAisle> FetchAisles()
        {
            var parameters = new Dictionary<string, object> { ["status"] = "deleted" };
            return Select("SELECT * FROM grocery_aisles WHERE status != @status ORDER BY order_flag ASC", parameters);
        }

        /// <summary>
        /// Counts every row, deleted ones included.
        /// </summary>
        public long FetchAisleCount()
        {
            return FetchScalar<long>("SELECT COUNT(*) FROM grocery_aisles", null);
        }

        /// <summary>
        /// The default aisle is "Miscellaneous", whose uid is the hash of its name.
        /// </summary>
        public GroceryAisle FetchDefaultAisle()
        {
            return FindByUid("Miscellaneous".SHA256());
        }

        public GroceryAisle FindByName(string name)
        {
            var parameters = new Dictionary<string, object> { ["name"] = name, ["status"] = "deleted" };
            return Select("SELECT * FROM grocery_aisles WHERE name = @name COLLATE NOCASE AND status != @status", parameters).FirstOrDefault();
        }

        protected override void Populate(GroceryAisle aisle, DataReader reader)
        {
            aisle.Id = reader.Get<long>("id");
            aisle.Uid = reader.Get<string>("uid");
            aisle.Status = reader.Get<string>("status");
            aisle.Name = reader.Get<string>("name", "");
            aisle.OrderFlag = reader.Get<long>("order_flag");
            aisle.IsSynced = reader.Get<bool>("is_synced");
            aisle.SyncHash = reader.Get<string>("sync_hash");
        }

        public override void Save(GroceryAisle aisle)
        {
            OrderedDictionary values = new OrderedDictionary
            {
                { "uid", aisle.Uid },
                { "status", aisle.Status },
                { "name", aisle.Name },
                { "order_flag", aisle.OrderFlag },
                { "is_synced", aisle.IsSynced },
                { "sync_hash", aisle.SyncHash },
            };

            InsertOrUpdate(aisle, values);
        }
    }
}
