using System;
using System.Data;
using Microsoft.Data.Sqlite;

namespace Paprika.Shared.Extensions
{
    public static class DataReaderExtensions
    {
        public static T Get<T>(this SqliteDataReader reader, string column)
        {
            var value = reader [column];
            // A NULL column gives default(T), such as 0 for int. The cast throws when the stored
            // type is not T exactly.
            return value == DBNull.Value ? default(T)! : (T)value;
        }

        public static T Get<T> (this SqliteDataReader reader, string column, T defaultValue)
        {
            var value = reader [column];
            return value == DBNull.Value ? defaultValue : (T)value;
        }
    }
}
