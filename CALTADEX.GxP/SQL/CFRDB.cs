using System;
using System.Data;
using Microsoft.Data.Sqlite;

namespace CALTADEX.GxP.SQL
{
    public static class CFRDB
    {
        /// <summary>
        /// Runs f with the connection open. A connection that was already open is left open, so
        /// calls nest.
        /// </summary>
        public static T openRunClose<T>(SqliteConnection connection, Func<T> f)
        {
            if (connection.State == ConnectionState.Open)
                return f();
            connection.Open();
            try
            {
                return f();
            }
            finally
            {
                connection.Close();
            }
        }

        public static void openRunClose(SqliteConnection connection, Action f)
        {
            openRunClose(connection, () => { f(); return 0; });
        }

        /// <summary>
        /// Runs f in one transaction: committed when f returns, rolled back when it throws.
        /// </summary>
        public static void transaction(SqliteConnection connection, Action<SqliteTransaction> f)
        {
            openRunClose(connection, () =>
            {
                using var q = connection.BeginTransaction();
                f(q);
                q.Commit();
            });
        }

        internal static SqliteCommand command(SqliteConnection connection, SqliteTransaction q, string sql, params (string name, object value)[] args)
        {
            var cmd = connection.CreateCommand();
            cmd.Transaction = q;
            cmd.CommandText = sql;
            foreach (var (name, value) in args)
                cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return cmd;
        }

        internal static void execute(SqliteTransaction q, string sql, params (string name, object value)[] args)
        {
            using var cmd = command(q.Connection, q, sql, args);
            cmd.ExecuteNonQuery();
        }
    }
}
