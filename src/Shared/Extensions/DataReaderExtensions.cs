using System;
using System.Data;
using Microsoft.Data.Sqlite;

namespace Paprika.Shared.Extensions
{
    public static class DataReaderExtensions
    {
        public static T Get<T>(this SqliteDataReader reader, string column)
        {
            // A NULL column gives default(T), such as 0 for int.
            return reader.Get(column, default(T));
        }

        public static T Get<T> (this SqliteDataReader reader, string column, T defaultValue)
        {
            // GetFieldValue converts the stored value, e.g. an integer to bool or text to DateTime.
            var ordinal = reader.GetOrdinal(column);
            return reader.IsDBNull(ordinal) ? defaultValue : reader.GetFieldValue<T>(ordinal);
        }
    }
}
