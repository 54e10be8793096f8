/*
 * Manages meal type rows, the categories that meals and menu items sort by. Besides the ordered
 * list of live types, it can find a type by its built-in default kind or by how recently it was
 * used, and it records that use. The base repository's Select, UpdateProperty and InsertOrUpdate
 * run the SQL, and rows with status "deleted" are excluded from every read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Models;
using System.Linq;
using Paprika.Shared.Extensions;

namespace Paprika.Shared.Database.Repositories
{
    public class MealTypeRepository : BaseRepository<MealType>
    {
        public MealTypeRepository() : base("meal_types")
        {

        }

        /// <summary>
        /// The query argument is ignored; the result is the same as FetchMealTypes.
        /// </summary>
        public List<MealType> Fetch(MealTypeQuery query)
        {
            return FetchMealTypes();
        }

        public List<MealType> FetchMealTypes()
        {
            var sql = "SELECT * FROM meal_types WHERE status != @status ORDER BY order_flag ASC";

            var parameters = new Dictionary<string, dynamic>();
            parameters["status"] = "deleted";

            return Select(sql, parameters).ToList();
        }

        /// <summary>
        /// The enum is cast to long so it compares with the integer stored in original_type. The
        /// result is null if no live type has that value.
        /// </summary>
        public MealType FetchDefaultMealType(MealType.Default defaultType)
        {
            var sql = "SELECT * FROM meal_types WHERE status != @status AND original_type = @original_type";

            var parameters = new Dictionary<string, dynamic>();
            parameters["status"] = "deleted";
            parameters["original_type"] = (long) defaultType;

            return Select(sql, parameters).FirstOrDefault();
        }

        /// <summary>
        /// In SQLite, NULL sorts lowest, so with DESC never-used types come last and any type with
        /// a last_used time wins. If none has been used, the first row returned is taken.
        /// </summary>
        public MealType FetchLastUsedMealType()
        {
            var sql = "SELECT * FROM meal_types WHERE status != @status ORDER BY last_used DESC";

            var parameters = new Dictionary<string, dynamic>();
            parameters["status"] = "deleted";

            return Select(sql, parameters).FirstOrDefault();
        }

        /// <summary>
        /// Writes only the last_used column, with the current local time minus its milliseconds,
        /// leaving the rest of the row as it is.
        /// </summary>
        public void UpdateLastUsed(MealType type)
        {
            UpdateProperty(type, "last_used", DateTime.Now.WithoutMilliseconds());
        }

        /// <summary>
        /// original_type and last_used are nullable here, and Save writes them back unchanged.
        /// </summary>
        protected override void Populate(MealType type, DataReader reader)
        {
            type.Id = reader.Get<long>("id");
            type.Uid = reader.Get<string>("uid");
            type.Status = reader.Get<string>("status");
            type.Name = reader.Get<string>("name", "");
            type.OrderFlag = reader.Get<long>("order_flag");
            type.OriginalType = reader.Get<long?>("original_type");
            type.ExportTime = reader.Get<long>("export_time");
            type.Color = reader.Get<string>("color", "");
            type.LastUsed = reader.Get<DateTime?>("last_used");
            type.ExportAllDay = reader.Get<bool>("export_all_day");
            type.IsSynced = reader.Get<bool>("is_synced");
            type.SyncHash = reader.Get<string>("sync_hash");
        }

        public override void Save(MealType type)
        {
            OrderedDictionary values = new OrderedDictionary
            {
                { "uid", type.Uid },
                { "status", type.Status },
                { "name", type.Name },
                { "order_flag", type.OrderFlag },
                { "original_type", type.OriginalType },
                { "export_time", type.ExportTime },
                { "color", type.Color },
                { "last_used", type.LastUsed },
                { "export_all_day", type.ExportAllDay },
                { "is_synced", type.IsSynced },
                { "sync_hash", type.SyncHash },
            };

            InsertOrUpdate(type, values);
        }
    }
}
