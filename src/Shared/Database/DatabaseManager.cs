/*
 * Keeps one lazily created manager for the app's SQLite file. On first use it creates the database
 * directory if needed, runs schema migrations up to version 2 and switches the file to WAL
 * journaling. After that, each Execute method pops a connection from a shared stack or opens a new
 * one, binds dictionary entries as "@key" parameters, runs the command with the shared timeout and
 * pushes the connection back in a finally block. Because migrations run in the constructor, they
 * finish before any caller of Shared gets the instance.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using Paprika.Shared.Database.Migrations;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Database
{
    class DatabaseManager
	{
		#region Lazy Singleton

		private static readonly Lazy<DatabaseManager> _Shared = new Lazy<DatabaseManager>(() =>
		{
			return new DatabaseManager();
		});

		public static DatabaseManager Shared
		{
			get { return _Shared.Value; }
		}

		#endregion
		#region Properties
		public string DatabasePath => Path.Combine(Files.DatabaseDirectory, "Paprika.sqlite");
		#endregion

		#region Fields
        /// <summary>
        /// Idle open connections. The stack grows to the largest number of commands that ran at
        /// once and is not trimmed here.
        /// </summary>
        private ConcurrentStack<SqliteConnection> Pool = new ConcurrentStack<SqliteConnection>();
		int Timeout = 300; // 300s
		#endregion

		#region Lifecycle

		private DatabaseManager()
		{
			Initialize();
		}

		private void Initialize()
		{
			Log.Debug("Database located at" + DatabasePath);

			// Only the directory is created here; SQLite creates the file itself when the first
			// connection opens it.
			if (!File.Exists(DatabasePath))
			{
                Log.Debug("Creating database");

				if (!Directory.Exists(Files.DatabaseDirectory))
				{
					Directory.CreateDirectory(Files.DatabaseDirectory);
				}
			}

            var version = ExecuteScalar("SELECT sqlite_version() AS version");
            Log.Debug($"Detected SQLite version: {version}");

            // The version is read once, so both checks compare against the value from before any
            // migration. A new file (0) runs V1 and then V2; a version-1 file runs only V2.
            var currentVersion = FetchCurrentVersion();
			if (currentVersion < 1)
			{
				MigrationV1.Up(this);
			}

			if (currentVersion < 2)
			{
                MigrationV2.Up(this);
			}

			// https://www.sqlite.org/wal.html
			ExecuteNonQuery("PRAGMA journal_mode=wal");
        }

		/// <summary>
		/// Returns 0 when no table named version exists. Otherwise it returns the first row's
		/// current value, which must be an INTEGER for the cast to long to succeed; an empty table
		/// yields null, and the cast then throws.
		/// </summary>
		long FetchCurrentVersion()
		{
			var result = ExecuteScalar("SELECT name FROM sqlite_master WHERE type='table' AND name='version'");
			if (result == null)
			{
				return 0;
			}
			return (long)ExecuteScalar("SELECT current FROM version");
		}

		#endregion

		#region SQLite

        private SqliteConnection GetConnection()
        {
            if (Pool.TryPop(out var connection))
            {
                return connection;
            }

            connection = new SqliteConnection("Data Source=" + DatabasePath);
            connection.Open();
            return connection;
        }

		public object ExecuteScalar(string query, IDictionary parameters = null)
        {
			var connection = GetConnection();
			try
			{
                using var command = connection.CreateCommand();
                command.CommandText = query;
                command.CommandTimeout = Timeout;

                if (parameters != null)
                {
                    var paramEnumerator = parameters.GetEnumerator();
                    while (paramEnumerator.MoveNext())
                    {
                        command.Parameters.AddWithValue("@" + paramEnumerator.Key?.ToString(), paramEnumerator.Value ?? System.DBNull.Value);
                    }
                }

                return command.ExecuteScalar();
			}
			finally
			{
				Pool.Push(connection);
			}
		}

		/// <summary>
		/// Runs lazily: nothing executes until enumeration starts, and the connection stays out of
		/// the pool until the loop ends or the enumerator is disposed. The same DataReader wrapper
		/// is passed to read for every row, so read must copy values out rather than keep it.
		/// </summary>
		public IEnumerable<T> ExecuteReader<T>(string query, IDictionary parameters = null, Func<DataReader, T> read = null)
        {
            var connection = GetConnection();
            try
            {
                using var command = connection.CreateCommand();
                command.CommandText = query;
                command.CommandTimeout = Timeout;

                if (parameters != null)
                {
                    var paramEnumerator = parameters.GetEnumerator();
                    while (paramEnumerator.MoveNext())
                    {
                        command.Parameters.AddWithValue("@" + paramEnumerator.Key?.ToString(), paramEnumerator.Value ?? System.DBNull.Value);
                    }
                }

                using var reader = command.ExecuteReader();
                Log.Debug("Executed command: " + query);

                var dr = new DataReader(reader);
                while (reader.Read())
                {
                    yield return read(dr);
                }
            }
            finally
            {
                Pool.Push(connection);
            }
        }

        public int ExecuteNonQuery(string query, IDictionary parameters = null)
        {
            var connection = GetConnection();
            try
            {
                using var command = connection.CreateCommand();
                command.CommandText = query;
                command.CommandTimeout = Timeout;

                if (parameters != null)
                {
                    var paramEnumerator = parameters.GetEnumerator();
                    while (paramEnumerator.MoveNext())
                    {
                        command.Parameters.AddWithValue("@" + paramEnumerator.Key?.ToString(), paramEnumerator.Value ?? System.DBNull.Value);
                    }
                }

                var result = command.ExecuteNonQuery();
                Log.Debug("Executed command: " + query + " Rows Affected: " + result);

                return result;
            }
            finally
            {
                Pool.Push(connection);
            }
		}
		#endregion
	}
}
