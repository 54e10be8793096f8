/*
 * Runs a query on a given connection, without pooling or timeout, and lazily yields one row at a
 * time. The same DataReader wrapper is yielded for every row, so values must be read before moving
 * on. The command and reader are disposed when enumeration ends.
 */
using Microsoft.Data.Sqlite;
using Paprika.Shared.Utils;
using System.Collections.Generic;
using Paprika.Shared.Database;

namespace Paprika.Shared.Extensions
{
    public static class SqliteExtensions
    {
        public static IEnumerable<DataReader> ExecuteReader(this SqliteConnection connection, string query, Dictionary<string, object> parameters = null)
        {
            using var command = connection.CreateCommand();
            command.CommandText = query;

            if (parameters != null)
            {
                foreach (var param in parameters)
                {
                    command.Parameters.AddWithValue("@" + param.Key, param.Value ?? System.DBNull.Value);
                }
            }

            using var reader = command.ExecuteReader();
            Log.Debug("Executed command: " + query);

            var dr = new DataReader(reader);
            while (reader.Read())
            {
                yield return dr;
            }
        }
    }
}
