/*
 * Checks for and adds columns in a PostgreSQL database through Npgsql. Each public call builds a
 * fresh connection string from the stored settings, opens its own connection and disposes it
 * before returning, so calls share no open connection and need no set order. CheckColumnExists can
 * guard AddColumn, because adding an existing column makes the server reject the ALTER TABLE and
 * AddColumn then returns -1.
 */
using System;
using Npgsql;

namespace DbUpdates
{
    public class Updater
    {
        /// <summary>
        /// Connection settings are stored exactly as passed in; login and password go through
        /// DcrResult only when a connection string is built.
        /// </summary>
        string pg_ip;
        string callsDbName;
        string pg_login;
        string pg_psw;
        int pg_port;
        public Updater(string pg_ip, int pg_port, string callsDbName, string pg_login, string pg_psw)
        {
            this.pg_ip = pg_ip;
            this.pg_port = pg_port;
            this.callsDbName = callsDbName;
            this.pg_login = pg_login;
            this.pg_psw = pg_psw;
        }

        public bool CheckColumnExists(string tableName,string columnName)
        {
            // The filter uses only the table and column names, with no schema condition, and the
            // query runs as the stored login.
            string sql = "SELECT 1 FROM information_schema.columns WHERE table_name = @tableName and column_name = @columnName";
            using (NpgsqlConnection connection = new NpgsqlConnection(GetConnectionStringBuilder(pg_ip, pg_port, callsDbName, pg_login, pg_psw).ToString()))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                {
                    command.Parameters.AddWithValue("tableName", (object)tableName ?? DBNull.Value);
                    command.Parameters.AddWithValue("columnName", (object)columnName ?? DBNull.Value);
                    using (NpgsqlDataReader reader = command.ExecuteReader())
                    {
                        // Any row means the column was found. With no rows, false is returned,
                        // which includes a null name, since a comparison with NULL never matches.
                        if (reader.HasRows)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        public int AddColumn(string tableName, string columnName, string columnType, string defaultValue, bool notNull = false)
        {
            // The result stays -1 unless ExecuteNonQuery completes, so 0 means the ALTER TABLE
            // ran. Open sits outside the try, so a failure to connect propagates instead of
            // returning -1.
            int ret = -1;
            // The column is NOT NULL only when notNull is set; the default fills existing rows;
            // identifiers are double-quoted and the default single-quoted,
            // with embedded quotes doubled, while columnType goes in as written.
            string sql = "ALTER TABLE public.\"" + EscapeIdentifier(tableName) + "\" ADD COLUMN \"" + EscapeIdentifier(columnName) + "\" " + columnType + (notNull ? " NOT NULL" : "") + " DEFAULT '" + EscapeLiteral(defaultValue) + "';";
            using (NpgsqlConnection connection = new NpgsqlConnection(GetConnectionStringBuilder(pg_ip, pg_port, callsDbName, pg_login, pg_psw).ToString()))
            {
                connection.Open();
                try
                {
                    using (var command = new NpgsqlCommand(sql, connection))
                    {
                        command.ExecuteNonQuery();
                        ret = 0;
                    }
                }
                catch (Exception e)
                {

                }
            }
            return ret;
        }

        private static string EscapeIdentifier(string value)
        {
            // For example, a"b becomes a""b, and null becomes an empty identifier.
            return value == null ? string.Empty : value.Replace("\"", "\"\"");
        }

        private static string EscapeLiteral(string value)
        {
            // For example, O'Brien becomes O''Brien, and a null default becomes DEFAULT ''.
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        public NpgsqlConnectionStringBuilder GetConnectionStringBuilder(string server, int port, string dataBase, string user, string password)
        {
            NpgsqlConnectionStringBuilder csb = new NpgsqlConnectionStringBuilder();
            csb.Host = server;
            csb.Port = port;
            // User and password are run through DcrResult before use, not set as given.
            csb.Username = LaNet.Utilits.EnrDcr.DcrResult(user);
            csb.Password = LaNet.Utilits.EnrDcr.DcrResult(password);
            csb.Database = dataBase;
            csb.ApplicationName = "CCC Agent Pro v.0.1";

            return csb;
        }
    }
}
