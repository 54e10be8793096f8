using Microsoft.Data.Sqlite;
using Paprika.Shared.Extensions;

namespace Paprika.Shared.Database
{
    /// <summary>
    /// Reads typed columns of the current row of a live reader; the caller advances the reader.
    /// A NULL column gives default(T) or the given default.
    /// </summary>
    public class DataReader
    {
        readonly SqliteDataReader reader;

        public DataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public T Get<T>(string column) => reader.Get<T>(column);

        public T Get<T>(string column, T defaultValue) => reader.Get(column, defaultValue);
    }
}
