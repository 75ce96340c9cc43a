/*
 * Exercises the agent, group and global call reports and PG_Query's jobs against calls rows that
 * Data.Call inserts with the pbx marker. Each test starts from cleaned marked rows plus two phones
 * rows for one number: one in this pbx and one in another. The contact shown in reports therefore
 * tells whether the pbx is filtered. One connection is opened per test and shared by its queries,
 * and Dispose closes it and cleans the marked rows again.
 */
using System;
using System.Data;
using System.Linq;
using Core;
using Core.PG.Helpers;
using Core.PG.V6;
using DbUpdates.Tests;
using Npgsql;
using Xunit;

namespace CoreData.Tests
{
    /// <summary>
    /// The call reports and PG_Query's jobs on calls and phones. Agent 7101 (and 7102) of group 601; the
    /// agent lists go through GetDeviceData as TableV6Form builds them.
    /// </summary>
    public class ReportTests : IDisposable
    {
        private readonly NpgsqlConnection conn;
        /// <summary>
        /// Turns the comma list into the quoted form the report queries take as their agents
        /// argument.
        /// </summary>
        private readonly string agents = GetDeviceData.GetQuotedGroups("7101,7102");

        public ReportTests()
        {
            Data.Clean();
            // The same number is stored for this pbx and for another one, so reports showing the
            // wrong contact would fail the contact assertions.
            Data.Scalar("INSERT INTO phones (phone, contact, pbxid) VALUES ('0221234567', 'Acme', @p0), ('0221234567', 'Other pbx', 'elsewhere')", Data.Pbx);
            conn = TestDb.Open();
        }

        public void Dispose()
        {
            conn.Dispose();
            Data.Clean();
        }

        private static long[] Ids(DataTable table)
        {
            // Sorting the ids lets assertions compare which calls a report holds, whatever its row
            // order.
            return table.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["id"])).OrderBy(id => id).ToArray();
        }

        [Fact]
        public void OutCallsByAgent_ListsPublicAndLocalOutgoingCallsOfTheAgents()
        {
            const string cols = "timestamp, parentcall, callingdev, calleddev, moncrossid, dirzone, outtrunk";
            // Only outPublic and outLocal are expected. Agent 7109 is not in the list, 9005 falls
            // on the day before, and the last row repeats the first. The local 9003 row is
            // expected to be left out as well.
            long outPublic = Data.Call(cols, Data.At, 9001, "7101", "0221234567", "1 49 11", "OUT_PUBLIC", "3");
            long outLocal = Data.Call(cols, Data.At, 9002, "7102", "205", "21", "OUT_LOCAL", null);
            Data.Call(cols, Data.At, 9003, "7101", "205", "1 49 12", "OUT_LOCAL", null);
            Data.Call(cols, Data.At, 9004, "7109", "0221234567", "1 49 13", "OUT_PUBLIC", "3");
            Data.Call(cols, Data.Day.AddDays(-1), 9005, "7101", "0221234567", "1 49 14", "OUT_PUBLIC", "3");
            Data.Call(cols, Data.At, 9001, "7101", "0221234567", "1 49 11", "OUT_PUBLIC", "3");

            var table = new DataTable();
            PG_Agent.GetTableOutCallsByAgent("", agents, Data.Day, Data.Day.AddDays(1), conn, ref table);

            // The report puts a numbering column, Nr, first.
            Assert.Equal("Nr", table.Columns[0].ColumnName);
            Assert.Equal(2, table.Rows.Count);
            Assert.Contains(outLocal, Ids(table));
            DataRow row = table.Select("calleddev = '0221234567'").Single();
            // contact comes from this pbx's phones row, co carries outtrunk and direction carries
            // dirzone.
            Assert.Equal("Acme", row["contact"]);
            Assert.Equal("3", row["co"]);
            Assert.Equal("OUT_PUBLIC", row["direction"]);
        }

        [Fact]
        public void AllIncCallsByAgent_ListsAnsweredAndLostCallsOnceEach()
        {
            const string cols = "timestamp, parentcall, callingdev, callee, cdl, prevcallstatus, moncrossid, dirzone, answeredstate";
            // answered, lost and local are expected once each. The second 9101 row shares
            // answered's parent and is not listed again. Both 7109 rows fall outside the agents.
            long answered = Data.Call(cols, Data.At, 9101, "0221234567", "7101", "7101", null, "1 49 21", "INC_PUBLIC", true);
            Data.Call(cols, Data.At, 9101, "601", "7101", "7101", null, "31", "INC_LOCAL", true);
            long lost = Data.Call(cols, Data.At, 9102, "0227654321", "601", null, "601", "1 49 22", "INC_PUBLIC", false);
            long local = Data.Call(cols, Data.At, 9103, "205", "7101", "7101", null, "32", "INC_LOCAL", true);
            Data.Call(cols, Data.At, 9104, "0221234567", "7109", "7109", null, "1 49 23", "INC_PUBLIC", true);
            Data.Call(cols, Data.At, 9105, "0221234567", "7109", "7109", "602", "1 49 24", "INC_PUBLIC", false);

            var table = new DataTable();
            PG_Global.GetTableAllIncCallsByAgent(GetDeviceData.GetQuotedGroups("601"), agents, Data.Day, Data.Day.AddDays(1), conn, ref table);

            Assert.Equal("Nr", table.Columns[0].ColumnName);
            Assert.Equal(new[] { answered, lost, local }, Ids(table));
            Assert.Equal("Acme", table.Select("id = " + answered).Single()["contact"]);

            table = new DataTable();
            // A name with a single quote still goes through GetQuotedGroups; the query is expected
            // to run and, with no such agent, return nothing.
            PG_Global.GetTableAllIncCallsByAgent("", GetDeviceData.GetQuotedGroups("O'Neil"), Data.Day, Data.Day.AddDays(1), conn, ref table);
            Assert.Empty(Ids(table));
        }

        [Fact]
        public void GroupLostAndNotServed_ListsTheGroupsPublicCallsNobodyServed()
        {
            const string cols = "timestamp, parentcall, callingdev, callee, prevcallstatus, moncrossid, dirzone, forwardstate, answeredstate";
            // lost (forwardstate 500) and notServed (510), unanswered public calls to group 601,
            // are expected. The answered rows, the group 602 call and the local call are not.
            long lost = Data.Call(cols, Data.At, 9201, "0221234567", "601", "601", "1 49 41", "INC_PUBLIC", 500, false);
            long notServed = Data.Call(cols, Data.At, 9202, "0221234568", "601", "601", "1 49 42", "INC_PUBLIC", 510, false);
            Data.Call(cols, Data.At, 9203, "0221234569", "601", "601", "1 49 43", "INC_PUBLIC", 510, true);
            Data.Call(cols, Data.At, 9204, "0221234570", "601", "601", "1 49 44", "INC_PUBLIC", 0, true);
            Data.Call(cols, Data.At, 9205, "0221234571", "602", "602", "1 49 45", "INC_PUBLIC", 500, false);
            Data.Call(cols, Data.At, 9206, "205", "601", "601", "46", "INC_LOCAL", 500, false);

            var table = new DataTable();
            // Group and agent are passed as plain strings here, not through GetQuotedGroups.
            PG_Group.GetGroupLostAndNotServed("601", "7101", Data.Day, Data.Day.AddDays(1), conn, ref table);

            Assert.Equal("Nr", table.Columns[0].ColumnName);
            Assert.Equal(new[] { lost, notServed }, Ids(table));
            Assert.Equal("Acme", table.Select("id = " + lost).Single()["contact"]);
        }

        [Fact]
        public void GroupLostAndNotServed_TakesEachGroupOfAList_AndAQuoteAsText()
        {
            const string cols = "timestamp, parentcall, callingdev, callee, prevcallstatus, moncrossid, dirzone, forwardstate, answeredstate";
            long lost601 = Data.Call(cols, Data.At, 9211, "0221234567", "601", "601", "1 49 51", "INC_PUBLIC", 500, false);
            long lost602 = Data.Call(cols, Data.At, 9212, "0221234568", "602", "602", "1 49 52", "INC_PUBLIC", 500, false);
            long quoted = Data.Call(cols, Data.At, 9213, "0221234569", "O'Neil", "O'Neil", "1 49 53", "INC_PUBLIC", 500, false);

            var table = new DataTable();
            // A comma-separated group list covers the calls of both groups.
            PG_Group.GetGroupLostAndNotServed("601,602", "7101", Data.Day, Data.Day.AddDays(1), conn, ref table);
            Assert.Equal(new[] { lost601, lost602 }, Ids(table));

            table = new DataTable();
            // A group name holding a single quote is matched as text and finds only its own call.
            PG_Group.GetGroupLostAndNotServed("O'Neil", "O'Neil", Data.Day, Data.Day.AddDays(1), conn, ref table);
            Assert.Equal(new[] { quoted }, Ids(table));
        }

        [Fact]
        public void AgentsLoggedStates_OfAGroupWithNoMembers_HasNoRows()
        {
            // An entry for group 699 whose last field is empty; the logged-states report is
            // expected to have no rows for it.
            string[] group = { null, "699", "group", "ins", "Empty", null, null, null, null, "" };
            // pbx_dss_parms_list is static and shared by all tests, so the entry is removed in
            // finally.
            global::Core.Core.pbx_dss_parms_list.Add(group);
            try
            {
                Assert.Equal(0, PG_Query.GetTable_AgentsLoggedStates("699", Data.Day, Data.Day.AddDays(1), conn).Rows.Count);
            }
            finally
            {
                global::Core.Core.pbx_dss_parms_list.Remove(group);
            }
        }

        [Theory]
        [InlineData("evaluation1", "Called back", "evaluation1")]
        [InlineData(null, "a comment", "a comment")]
        public void SetLostCallsCalledBack_MarksTheCallAndItsParent(string callResult, string shown, string stored)
        {
            // parent and leg share parentcall 9301, and other has its own and must stay untouched.
            long parent = Data.Call("timestamp, parentcall", Data.At, 9301);
            long leg = Data.Call("timestamp, parentcall", Data.At, 9301);
            long other = Data.Call("timestamp, parentcall", Data.At, 9302);
            var table = new DataTable();
            table.Columns.Add("id", typeof(long));
            table.Columns.Add("calledbackagent");
            table.Columns.Add("callbacktimestamp", typeof(DateTime));
            table.Columns.Add("subjectvecallresult");
            // One grid row for the leg; the call is expected to update it in place through ref.
            table.Rows.Add(leg, null, DBNull.Value, null);
            var when = new DateTime(2001, 2, 3, 11, 12, 13);

            // A given callResult is what gets stored in calls, otherwise the shown text is stored.
            // The grid row always gets the shown text.
            PG_Query.SetLostCallsCalledBackByAgent(ref table, "601", "7101", callResult, shown, when, leg, Data.NewCore());

            Assert.Equal(shown, table.Rows[0]["subjectvecallresult"]);
            Assert.Equal("7101", table.Rows[0]["calledbackagent"]);
            foreach (long id in new[] { parent, leg })
            {
                Assert.Equal("7101", Data.Scalar("SELECT calledbackagent FROM calls WHERE id = @p0", id));
                Assert.Equal(stored, Data.Scalar("SELECT subjectvecallresult FROM calls WHERE id = @p0", id));
                // Both rows with parentcall 9301 get the agent, the stored result and the callback
                // time.
                Assert.Equal(when, Data.Scalar("SELECT callbacktimestamp FROM calls WHERE id = @p0", id));
            }
            Assert.Equal(DBNull.Value, Data.Scalar("SELECT calledbackagent FROM calls WHERE id = @p0", other));
        }

        [Fact]
        public void SetLostCallsCalledBack_WithoutTheDatabase_ThrowsTheDatabasesCause()
        {
            var core = Data.NewCore();
            // Points the calls database at one that does not exist, so the update cannot connect.
            core.settings.calllsDbName = "coredata_no_such_db";
            var table = new DataTable();

            // The server's PostgresException is expected to reach the caller as is, and its
            // SqlState is checked.
            var ex = Assert.Throws<PostgresException>(() =>
                PG_Query.SetLostCallsCalledBackByAgent(ref table, "601", "7101", null, "a comment", Data.At, 1, core));
            Assert.Equal("3D000", ex.SqlState);
        }

        [Fact]
        public void GetFirstRecordDate_IsTheOldestTimestamp_OrDateOneOnAnEmptyTable()
        {
            var oldest = new DateTime(1990, 5, 6, 7, 8, 9);
            Data.Call("timestamp", oldest);
            Assert.Equal(oldest, PG_Query.GetFirstRecordDate(conn));

            // An empty calls table of its own, reached through the search path.
            Data.Scalar("DROP SCHEMA IF EXISTS coredata_empty CASCADE; CREATE SCHEMA coredata_empty; " +
                        "CREATE TABLE coredata_empty.calls (LIKE public.calls)");
            try
            {
                // The search path makes the unqualified calls table resolve to the empty copy.
                using (var emptyConn = Data.Open(TestDb.Database, "coredata_empty"))
                {
                    // An empty calls table gives DateTime(1,1,1) rather than an exception.
                    Assert.Equal(new DateTime(1, 1, 1), PG_Query.GetFirstRecordDate(emptyConn));
                }
            }
            finally
            {
                Data.Scalar("DROP SCHEMA coredata_empty CASCADE");
            }
        }

        [Fact]
        public void GetLastArchivationDate_IsDateOneWithoutTheRow_AndLeavesTheConnectionFree()
        {
            // Without the row the date is DateTime(1,1,1). The next query on the same connection
            // checks that the connection was left usable.
            Assert.Equal(new DateTime(1, 1, 1), PG_Query.GetLastArchivationDate(conn));
            Assert.Equal("Acme", PG_Query.GetCustomerName("0221234567", conn));
        }

        [Fact]
        public void GetCustomerName_IsTheContactOfThePhoneInThisPbx()
        {
            Assert.Equal("Acme", PG_Query.GetCustomerName("0221234567", conn));
            // A number with no phones row in this pbx gives an empty string, not null.
            Assert.Equal("", PG_Query.GetCustomerName("0229999999", conn));
        }
    }
}
