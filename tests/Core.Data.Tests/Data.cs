using System;
using System.Collections.Generic;
using Core;
using DbUpdates.Tests;
using LaNet.Utilits;
using Npgsql;
using Xunit;

// The tests share rows, Core's statics and the "Contacts" columns: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoreData.Tests
{
    /// <summary>
    /// What the tests share: the database of TestDb as main and calls database, pbx "coredata", user 9101.
    /// Rows they write carry a marker (calls.callid, phones.pbxid) and are removed before and after.
    /// </summary>
    static class Data
    {
        public const string Pbx = "coredata";
        /// <summary>The reports' day; the test calls happen at At.</summary>
        public static readonly DateTime Day = new DateTime(2001, 2, 3), At = Day.AddHours(10);

        public static Settings NewSettings()
        {
            return new Settings
            {
                pg_ip = TestDb.Host, pg_port = TestDb.Port, mainDbName = TestDb.Database, calllsDbName = TestDb.Database,
                pg_login = EnrDcr.EnrResult(TestDb.User), pg_psw = EnrDcr.EnrResult(TestDb.Password)
            };
        }

        static Data()
        {
            // As the server's settings set them.
            global::Core.Core.ContactCenterID = Pbx;
            global::Core.Core.pgDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
            NoDbInitializer.Use();
        }

        /// <summary>A Core as SetupGDandProcessors leaves it for the database jobs.</summary>
        public static global::Core.Core NewCore()
        {
            return new global::Core.Core { settings = NewSettings(), userDbID = "9101" };
        }

        /// <summary>A connection to another database of the server, or with its own search path.</summary>
        public static NpgsqlConnection Open(string database, string searchPath = null)
        {
            var csb = new NpgsqlConnectionStringBuilder
            {
                Host = TestDb.Host, Port = TestDb.Port, Username = TestDb.User, Password = TestDb.Password,
                Database = database, SearchPath = searchPath
            };
            var conn = new NpgsqlConnection(csb.ConnectionString);
            conn.Open();
            return conn;
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (var conn = TestDb.Open())
            using (var cmd = new NpgsqlCommand(sql, conn))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>One calls row with the marker; returns its id.</summary>
        public static long Call(string columns, params object[] values)
        {
            string names = string.Empty;
            for (int i = 0; i < values.Length; i++)
                names += ", @p" + i;
            return (long)Scalar("INSERT INTO calls (callid, " + columns + ") VALUES ('" + Pbx + "'" + names + ") RETURNING id", values);
        }

        public static void Clean()
        {
            Scalar("DELETE FROM calls WHERE callid = @p0; DELETE FROM phones WHERE pbxid = @p0", Pbx);
        }
    }
}
