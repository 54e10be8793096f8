/*
 * Lists menus in their stored order, skipping rows with status "deleted", and maps menu rows to
 * and from Menu objects. The base repository's Select and InsertOrUpdate run the SQL, with
 * Populate and Save using the same columns.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Repositories
{
    public class MenuRepository : BaseRepository<Menu>
    {
        public MenuRepository() : base("menus")
        {

        }

        /// <summary>
        /// The query argument is not used; every call returns all live menus sorted by order_flag.
        /// </summary>
        public IEnumerable<Menu> FetchMenus(MenuQuery query)
        {
            var sql = "SELECT * FROM menus WHERE status != @status ORDER BY order_flag";

            var parameters = new Dictionary<string, dynamic>();
            parameters["status"] = "deleted";

            return Select(sql, parameters);
        }

        /// <summary>
        /// Notes falls back to "" just as name does.
        /// </summary>
        protected override void Populate(Menu menu, DataReader reader)
        {
            menu.Id = reader.Get<long>("id");
            menu.Uid = reader.Get<string>("uid");
            menu.Status = reader.Get<string>("status");
            menu.Name = reader.Get<string>("name", "");
            menu.Notes = reader.Get<string>("notes", "");
            menu.OrderFlag = reader.Get<long>("order_flag");
            menu.Days = reader.Get<long>("days");
            menu.IsSynced = reader.Get<bool>("is_synced");
            menu.SyncHash = reader.Get<string>("sync_hash");
        }

        /// <summary>
        /// Days and the sync fields are saved together with the menu's name and notes.
        /// </summary>
        public override void Save(Menu menu)
        {
            OrderedDictionary values = new OrderedDictionary
            {
                { "uid", menu.Uid },
                { "status", menu.Status },
                { "name", menu.Name },
                { "notes", menu.Notes },
                { "order_flag", menu.OrderFlag },
                { "days", menu.Days },
                { "is_synced", menu.IsSynced },
                { "sync_hash", menu.SyncHash },
            };

            InsertOrUpdate(menu, values);
        }
    }
}
