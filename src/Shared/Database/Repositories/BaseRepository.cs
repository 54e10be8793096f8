using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Paprika.Shared.Models;

namespace Paprika.Shared.Database.Repositories
{
    /// <summary>
    /// Rows of one table mapped to T. Save(item) writes the item as it is; Save(item, true) first
    /// marks it modified with a fresh hash, so the next sync uploads it. Uid, status and order
    /// members apply to tables that have those columns.
    /// </summary>
    public abstract class BaseRepository<T> where T : Entity, new()
    {
        protected string Table { get; }

        protected BaseRepository(string table)
        {
            Table = table;
        }

        public abstract void Save(T item);

        protected abstract void Populate(T item, DataReader reader);

        public void Save(T item, bool notify)
        {
            if (notify && item is SyncEntity entity)
            {
                if (entity.Status != SyncEntityStatus.Deleted)
                    entity.Status = SyncEntityStatus.Modified;
                entity.SyncHash = entity.GenerateHash();
            }
            Save(item);
        }

        protected IEnumerable<T> Select(string sql, Dictionary<string, object> parameters = null, Action<T, DataReader> populate = null)
        {
            return DatabaseManager.Shared.ExecuteReader(sql, parameters, reader =>
            {
                var item = new T();
                (populate ?? Populate)(item, reader);
                return item;
            }).ToList();
        }

        /// <summary>
        /// NULL or no row gives default(TR), so null for a nullable type.
        /// </summary>
        protected TR FetchScalar<TR>(string sql, Dictionary<string, object> parameters = null)
        {
            var value = DatabaseManager.Shared.ExecuteScalar(sql, parameters);
            if (value == null || value == DBNull.Value)
                return default;
            return (TR)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(TR)) ?? typeof(TR));
        }

        protected int GetCount(string table, string where, Dictionary<string, object> parameters)
        {
            return (int)FetchScalar<long>($"SELECT COUNT(*) FROM {table} WHERE {where}", parameters);
        }

        /// <summary>
        /// Inserts when the item has no Id yet and gives it the new row id; otherwise updates the
        /// row with the item's Id.
        /// </summary>
        protected void InsertOrUpdate(T item, OrderedDictionary values)
        {
            var parameters = new Dictionary<string, object>();
            foreach (DictionaryEntry entry in values)
                parameters[(string)entry.Key] = entry.Value;
            var columns = parameters.Keys.ToList();

            if (item.Id == 0)
            {
                var sql = $"INSERT INTO {Table} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select(o => "@" + o))}) RETURNING id";
                item.Id = FetchScalar<long>(sql, parameters);
            }
            else
            {
                parameters["id"] = item.Id;
                var sql = $"UPDATE {Table} SET {string.Join(", ", columns.Select(o => o + " = @" + o))} WHERE id = @id";
                DatabaseManager.Shared.ExecuteNonQuery(sql, parameters);
            }
        }

        /// <summary>
        /// Writes one column only; status and hash are left alone.
        /// </summary>
        protected void UpdateProperty(T item, string column, object value)
        {
            var parameters = new Dictionary<string, object> { ["id"] = item.Id, ["value"] = value };
            DatabaseManager.Shared.ExecuteNonQuery($"UPDATE {Table} SET {column} = @value WHERE id = @id", parameters);
        }

        public T FindById(long id, Action<T, DataReader> populate = null)
        {
            var parameters = new Dictionary<string, object> { ["id"] = id };
            return Select($"SELECT * FROM {Table} WHERE id = @id", parameters, populate).FirstOrDefault();
        }

        /// <summary>
        /// Also finds rows marked deleted; a null uid gives null.
        /// </summary>
        public T FindByUid(string uid)
        {
            if (uid == null)
                return null;
            var parameters = new Dictionary<string, object> { ["uid"] = uid };
            return Select($"SELECT * FROM {Table} WHERE uid = @uid", parameters).FirstOrDefault();
        }

        /// <summary>
        /// A row marked deleted does not count.
        /// </summary>
        public bool Exists(string uid)
        {
            var parameters = new Dictionary<string, object> { ["uid"] = uid, ["status"] = SyncEntityStatus.Deleted };
            return FetchScalar<long>($"SELECT COUNT(*) FROM {Table} WHERE uid = @uid AND status != @status", parameters) > 0;
        }

        /// <summary>
        /// With unsyncedOnly, only rows waiting for upload: modified, default or deleted.
        /// </summary>
        public List<T> FetchAll(bool unsyncedOnly)
        {
            var parameters = new Dictionary<string, object> { ["status"] = SyncEntityStatus.Unmodified };
            return Select($"SELECT * FROM {Table}" + (unsyncedOnly ? " WHERE status != @status" : ""), parameters).ToList();
        }

        public void MarkDeleted(T item)
        {
            var entity = (SyncEntity)(Entity)item;
            entity.Status = SyncEntityStatus.Deleted;
            var parameters = new Dictionary<string, object> { ["id"] = item.Id, ["status"] = entity.Status };
            DatabaseManager.Shared.ExecuteNonQuery($"UPDATE {Table} SET status = @status WHERE id = @id", parameters);
        }

        public void Delete(T item)
        {
            var parameters = new Dictionary<string, object> { ["id"] = item.Id };
            DatabaseManager.Shared.ExecuteNonQuery($"DELETE FROM {Table} WHERE id = @id", parameters);
        }

        /// <summary>
        /// Stores the item's status and synced flag after an upload, unless the row was edited
        /// meanwhile (its hash changed). Returns whether the row was written.
        /// </summary>
        public bool ResetStatus(T item)
        {
            var entity = (SyncEntity)(Entity)item;
            var parameters = new Dictionary<string, object>
            {
                ["id"] = item.Id, ["status"] = entity.Status, ["is_synced"] = entity.IsSynced, ["sync_hash"] = entity.SyncHash
            };
            return DatabaseManager.Shared.ExecuteNonQuery($"UPDATE {Table} SET status = @status, is_synced = @is_synced WHERE id = @id AND sync_hash IS @sync_hash", parameters) > 0;
        }

        /// <summary>
        /// One past the highest order_flag in the table, deleted rows included; 0 when empty.
        /// </summary>
        public long NextOrderFlag()
        {
            var orderFlag = FetchScalar<long?>($"SELECT MAX(order_flag) FROM {Table}");
            return orderFlag.HasValue ? orderFlag.Value + 1 : 0;
        }

        /// <summary>
        /// Writes the order flag with the status and hash the caller set.
        /// </summary>
        public void UpdateOrderFlag(T item)
        {
            var entity = (SyncEntity)(Entity)item;
            var parameters = new Dictionary<string, object>
            {
                ["id"] = item.Id, ["order_flag"] = ((OrderableEntity)item).OrderFlag, ["status"] = entity.Status, ["sync_hash"] = entity.SyncHash
            };
            DatabaseManager.Shared.ExecuteNonQuery($"UPDATE {Table} SET order_flag = @order_flag, status = @status, sync_hash = @sync_hash WHERE id = @id", parameters);
        }
    }
}
