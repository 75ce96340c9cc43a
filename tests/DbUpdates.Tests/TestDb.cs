/*
 * Reads the connection settings from the PG environment variables on every access, falling back to
 * loopback defaults, and opens connections from them. Scalar opens and disposes a connection per
 * statement, so callers hold none between statements.
 */
using System;
using Npgsql;

namespace DbUpdates.Tests
{
    /// <summary>
    /// The PostgreSQL database that .ci/run prepares with Core/sql loaded, read from PGHOST, PGPORT,
    /// PGUSER, PGPASSWORD and PGDATABASE, with loopback defaults.
    /// </summary>
    public static class TestDb
    {
        public static string Host { get { return Env("PGHOST", "127.0.0.1"); } }
        /// <summary>
        /// int.Parse throws on a PGPORT that is not a number.
        /// </summary>
        public static int Port { get { return int.Parse(Env("PGPORT", "5432")); } }
        public static string User { get { return Env("PGUSER", "agent"); } }
        public static string Password { get { return Env("PGPASSWORD", "agent"); } }
        public static string Database { get { return Env("PGDATABASE", "agent"); } }

        public static NpgsqlConnection Open()
        {
            var csb = new NpgsqlConnectionStringBuilder { Host = Host, Port = Port, Username = User, Password = Password, Database = Database };
            var connection = new NpgsqlConnection(csb.ConnectionString);
            connection.Open();
            return connection;
        }

        public static object Scalar(string sql)
        {
            using (var connection = Open())
            using (var command = new NpgsqlCommand(sql, connection))
                return command.ExecuteScalar();
        }

        private static string Env(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            // An empty variable counts as unset and takes the fallback.
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
