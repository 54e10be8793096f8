/*
 * Stores one revision number per named sync status in the sync_status table. Save upserts by name,
 * FetchSyncStatuses returns all rows keyed by name, and ClearSyncStatuses empties the table.
 */
using System.Collections.Generic;
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Repositories
{
    public class SyncStatusRepository
    {
        public void Save(SyncStatus status)
        {
            // REPLACE overwrites the earlier revision for the same name when name is a unique key.
            var sql = "REPLACE INTO sync_status (name, revision) VALUES (@name, @revision)";
            var parameters = new Dictionary<string, object>();
            parameters["name"] = status.Name;
            parameters["revision"] = status.Revision;
            DatabaseManager.Shared.ExecuteNonQuery(sql, parameters);
        }


        public Dictionary<string, SyncStatus> FetchSyncStatuses()
        {
            var sql = "SELECT name, revision FROM sync_status";
            var statusItems = DatabaseManager.Shared.ExecuteReader(sql, null, reader =>
            {
                var status = new SyncStatus();
                status.Name = reader.Get<string>("name");
                status.Revision = reader.Get<long>("revision");
                return status;
            });

            Dictionary<string, SyncStatus> statusLookup = new Dictionary<string, SyncStatus>();
            foreach (var item in statusItems)
            {
                // A later row with the same Name replaces the earlier one in the lookup.
                statusLookup[item.Name] = item;
            }

            return statusLookup;
        }


        public void ClearSyncStatuses()
        {
            // Removes every row, so a later FetchSyncStatuses returns an empty dictionary.
            var sql = "DELETE FROM sync_status";
            DatabaseManager.Shared.ExecuteNonQuery(sql, null);
        }
    }
}
