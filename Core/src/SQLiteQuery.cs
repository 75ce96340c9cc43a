/*
 * Runs report queries against a SQLite call log whose calls table holds both finished call records
 * and system-event rows, and returns either a single count or a DataTable. Every method takes a
 * connection that is already open, normally one from OpenConnection, and none of them closes it.
 * Time windows are written into the SQL as text in the yyyy-MM-dd HH:mm:ss.fff form, while agents,
 * group keys and member lists are bound as parameters. Group-level methods find the group either
 * through GetFromDN, which supplies an MCR or a member list, or by scanning
 * Core.pbx_dss_parms_list. The agent-state path runs from GetTable_AgentsLoggedStates through
 * GetAgtStatesTable and GetStatesTable to GetAgentLoggedStateOnIntervalEntry, and rebuilds a
 * timeline from a state snapshot plus later logged-on and logged-off events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace Core
{
    /// <summary>
    /// Holds only static methods and no fields, so separate calls share nothing except the
    /// connection passed in.
    /// </summary>
    public class SQLiteQuery
    {
        /// <summary>
        /// Builds a SQLite version 3 connection string from dbFileName and password, opens it and
        /// hands it to the caller, who then owns closing it.
        /// </summary>
        public static SQLiteConnection OpenConnection(string server, string dbFileName, string user = null, string password = null)
        {
            SQLiteConnection database = null;

            // A path that begins with two backslashes gets two more prepended, so \\srv\data.db is
            // written as \\\\srv\data.db in the Data Source value; a null password leaves
            // Password= with nothing after it.
            database = new SQLiteConnection("Data Source = " + (dbFileName.StartsWith(@"\\") ? @"\\" + dbFileName: dbFileName) + @";Version = 3;Password=" + password);
            // Open throws on failure rather than returning, so the null branch below can only be
            // reached if the state is not Open after a call that did not throw.
            database.Open();
            if (database.State == ConnectionState.Open)
                return database;
            else
                return null;
        }

        /// <summary>
        /// Looks up the contact stored for a phone number in the phones table. If several rows
        /// match, each one overwrites the previous one, so the last row read wins.
        /// </summary>
        public static string GetCustomerName(string phone , SQLiteConnection conn)
        {
            string customerNameQuery = @"SELECT contact FROM phones WHERE phone = @phone";
            SQLiteCommand getCustomerNameFromSQL = new SQLiteCommand(customerNameQuery, conn);
            getCustomerNameFromSQL.Parameters.AddWithValue("@phone", phone);
            // The query variable is reused to hold the result. Strings are immutable, so
            // reassigning it here does not change the command's text, and a phone with no match
            // returns an empty string.
            customerNameQuery = string.Empty;
            using (var queryResult = getCustomerNameFromSQL.ExecuteReader())
            {
                while (queryResult.Read())
                    customerNameQuery = queryResult[0].ToString();

                queryResult.Close();
                getCustomerNameFromSQL.Dispose();
            }

            return customerNameQuery;
        }
       
        /// <summary>
        /// Builds a wide table with a timestamp column plus one "SysEvt &lt;agent&gt;" column per
        /// group member, filled from GetAgtStatesTable for each member. Each row carries one
        /// agent's event and leaves the other agents' columns null. Rows are appended member by
        /// member and are not merged or sorted by time. For example, member A with two state rows
        /// and member B with one give three rows: two with only SysEvt A set, then one with only
        /// SysEvt B set.
        /// </summary>
        public static DataTable GetTable_AgentsLoggedStates(string group, DateTime start, DateTime end, SQLiteConnection conn)
        {
            DataTable dt_saida = new DataTable();
            dt_saida.Columns.Add("timestamp", typeof(DateTime));
            foreach (var agt in GetFromDN.GetGroupMembers(group, "group"))
            {
                // The column must exist before this agent's rows are written. A member listed
                // twice would make Columns.Add throw on the duplicate column name.
                dt_saida.Columns.Add("SysEvt " + agt);

                // An agent with no earlier state snapshot yields an empty table, so that agent
                // gets a column but contributes no rows.
                DataTable dt_AgtState = GetAgtStatesTable(group, agt, start, end, conn);

                foreach (DataRow state in dt_AgtState.Rows)
                {
                    DataRow tabStateRw = dt_saida.NewRow();

                    tabStateRw["timestamp"] = state["timestamp"];
                    tabStateRw["SysEvt " + agt] = state["SysEvt"];
                    dt_saida.Rows.Add(tabStateRw);
                }

            }

            // Marks every added row as Unchanged, so callers receive a table with no pending
            // changes.
            dt_saida.AcceptChanges();
            
            return dt_saida;
        }

        /// <summary>
        /// Appends to the caller's table the finalized call rows whose timestamp lies strictly
        /// between start and end, excluding rows whose moncrossID begins with '1 49'. Fill adds to
        /// resultDT, so any rows already in it stay.
        /// </summary>
        public static void GetPrimarySelectionTable(DateTime start, DateTime end, SQLiteConnection conn, ref DataTable resultDT)
        {
            // An end in the future is clamped to the current local time before it is formatted
            // into the query.
            if (end > DateTime.Now)
                end = DateTime.Now;

            // Timestamps are compared as text. Because the format is fixed-width and zero-padded,
            // text order matches time order, which holds only if the stored timestamps use the
            // same layout.
            string query = @"SELECT message, answeredState, IcdCallLost, nonMemberAnswered, callTransfered, callee, calledDev, callingDev, connectedDev, moncrossID, DirZone, TalkDur, RingDur, QueueDur FROM calls WHERE moncrossID NOT LIKE '1 49%' AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND callFinalized" ;

            SQLiteCommand command = new SQLiteCommand(query, conn);
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
            adapter.Fill(resultDT);
            command.Dispose();
            adapter.Dispose();

        }
        /// <summary>
        /// Runs a query built by the caller exactly as given and appends its rows to resultDT;
        /// start and end do not enter the SQL here.
        /// </summary>
        public static void GetPrimarySelectionTable(string query, DateTime start, DateTime end, SQLiteConnection conn, ref DataTable resultDT)
        {
            if (end > DateTime.Now)
                end = DateTime.Now;

            SQLiteCommand command = new SQLiteCommand(query, conn);
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
            adapter.Fill(resultDT);
            command.Dispose();
            adapter.Dispose();

        }

        /// <summary>
        /// Counts finalized incoming public calls in the window whose message equals
        /// monitorCrossRefID, whose talk time is above 10, that were not answered by a non-member
        /// and that do not match '1 49%'. COUNT() without GROUP BY always returns exactly one row,
        /// so the -1 start value is replaced whenever the query runs.
        /// </summary>
        public static int GetInGroupAnsweredCallsByGroup(string group, string monitorCrossRefID, DateTime start, DateTime end, SQLiteConnection conn)
        {
            int result = -1;
            string query = @"SELECT Count() FROM calls WHERE timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND dirzone = 'INC_PUBLIC' AND TalkDur > 10 AND MonCrossID NOT Like '1 49%' AND callFinalized AND NOT nonMemberAnswered AND message = @monitorCrossRefID";
            SQLiteCommand command = new SQLiteCommand(query, conn);
            command.Parameters.AddWithValue("@monitorCrossRefID", monitorCrossRefID);
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    result = Convert.ToInt32(reader[0]);

                reader.Close();
                command.Dispose();
            }
            return result;
        }
        /// <summary>
        /// Counts lost calls for the group. Unlike the answered count, it matches monitorCrossRefID
        /// against MonCrossID rather than message, and it requires message to be non-null.
        /// </summary>
        public static int GetLostGroupCallsQtyForGroup(string group, string monitorCrossRefID, DateTime start, DateTime end, SQLiteConnection conn)
        {
            int count = -1;
            string query;

            query = @"SELECT Count() FROM calls WHERE callFinalized  AND message NOT null AND IcdCallLost AND MonCrossID = @monitorCrossRefID AND DirZone = 'INC_PUBLIC' AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";

            SQLiteCommand command = new SQLiteCommand(query, conn);
            command.Parameters.AddWithValue("@monitorCrossRefID", monitorCrossRefID);

            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    count = Convert.ToInt32(reader[0]);

                reader.Close();
                command.Dispose();
            }

            return count;
        }
        /// <summary>
        /// Counts answered outgoing public calls placed from any current member's device within the
        /// window. Members come from GetFromDN and are bound as numbered parameters rather than
        /// spliced into the SQL text.
        /// </summary>
        public static int GetOutgoingGroupCallsQtyForGroup(string group, string agent, DateTime start, DateTime end, SQLiteConnection conn)
        {
            int count = -1;

            List<string> groupMembers = GetFromDN.GetGroupMembers(group, "group");
            string groupMembersAsString = string.Empty;
            SQLiteCommand command = new SQLiteCommand(conn);

            // With three members, this loop produces "@member0,@member1,@member2," and binds each
            // name in order; the trailing comma is trimmed when the list is placed inside IN ( ).
            for (int i = 0; i < groupMembers.Count; i++)
            {
                groupMembersAsString += "@member" + i + ",";
                command.Parameters.AddWithValue("@member" + i, groupMembers[i]);
            }

            string query = @"SELECT Count() FROM calls WHERE answeredState AND callFinalized  AND MonCrossID NOT Like '1 49%' AND DirZone = 'OUT_PUBLIC'  AND callingDev IN (" + groupMembersAsString.TrimEnd(',') + ") AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";

            // The text can be set after the parameters were added, because parameters are bound by
            // name when the command executes.
            command.CommandText = query;

            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    count = Convert.ToInt32(reader[0]);

                reader.Close();
                command.Dispose();
            }

            return count;
        }
        /// <summary>
        /// Counts calls in the window that carried the group's MCR, looked up through
        /// GetFromDN.GetMCR, but were answered by a non-member of the group.
        /// </summary>
        public static int GetNonMemberAnsweredGroupCallsForGroup(string group, string monitorCrossRefID, DateTime start, DateTime end, SQLiteConnection conn)
        {
            string groupMCR = GetFromDN.GetMCR(group, "group");
            int result = -1;
            string query = @"SELECT Count() FROM calls WHERE callFinalized  AND message = @groupMCR AND nonMemberAnswered AND DirZone = 'INC_PUBLIC' AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            SQLiteCommand command = new SQLiteCommand(query, conn);
            command.Parameters.AddWithValue("@groupMCR", groupMCR);
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    result = Convert.ToInt32(reader[0]);

                reader.Close();
                command.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Returns the detail rows behind the group's answered calls: answered, finalized, incoming
        /// public calls whose message is the group's MCR. This filter lacks the talk-time and
        /// non-member conditions of GetInGroupAnsweredCallsByGroup, so the two can disagree in
        /// size.
        /// </summary>
        public static DataTable GetTable_AnsweredCallsByGroup(string group, string agent, DateTime start, DateTime end, SQLiteConnection conn)
        {
            DataTable dt_saida = new DataTable();
            string groupMCR = GetFromDN.GetMCR(group, "group");
            string query = @"SELECT OriginatedTimeStamp, calledDev, callingDev, connectedDev, callTransfered, DirZone, TalkDur, RingDur, QueueDur FROM calls WHERE answeredState AND callFinalized AND message = @groupMCR AND dirzone = 'INC_PUBLIC' AND MonCrossID NOT Like '1 49%' AND  timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            SQLiteCommand command = new SQLiteCommand(query, conn);
            command.Parameters.AddWithValue("@groupMCR", groupMCR);
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
            // Fill creates the columns from the SELECT list, using the names as written in the
            // query.
            adapter.Fill(dt_saida);
            command.Dispose();
            adapter.Dispose();

            return dt_saida;
        }
        /// <summary>
        /// Lists lost calls for the group under the same conditions as
        /// GetLostGroupCallsQtyForGroup, with the MCR from GetFromDN in place of a passed-in key.
        /// </summary>
        public static DataTable GetTable_LostCallsByGroup(string group, string agent, DateTime start, DateTime end, SQLiteConnection conn)
        {
            DataTable dt_saida = new DataTable();
            string groupMCR = GetFromDN.GetMCR(group, "group");
            string query = @"SELECT OriginatedTimeStamp, calledDev, callingDev, RingDur, QueueDur FROM calls WHERE callFinalized  AND message NOT null AND IcdCallLost AND MonCrossID = @groupMCR AND DirZone = 'INC_PUBLIC' AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            SQLiteCommand command = new SQLiteCommand(query, conn);
            command.Parameters.AddWithValue("@groupMCR", groupMCR);
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
            adapter.Fill(dt_saida);
            command.Dispose();
            adapter.Dispose();

            return dt_saida;
        }
        /// <summary>
        /// Row counterpart of GetOutgoingGroupCallsQtyForGroup, using the same numbered-parameter
        /// IN list over the group's members and the same filter.
        /// </summary>
        public static DataTable GetTableOutgoingCallsByGroup(string group, string agent, DateTime start, DateTime end, SQLiteConnection conn)
        {
            DataTable dt_saida = new DataTable();
            List<string> groupMembers = GetFromDN.GetGroupMembers(group, "group");
            string groupMembersAsString = string.Empty;
            SQLiteCommand command = new SQLiteCommand(conn);

            for (int i = 0; i < groupMembers.Count; i++)
            {
                groupMembersAsString += "@member" + i + ",";
                command.Parameters.AddWithValue("@member" + i, groupMembers[i]);
            }

            string query = @"SELECT OriginatedTimeStamp, calledDev, callingDev, RingDur, QueueDur FROM calls WHERE answeredState AND callFinalized  AND MonCrossID NOT Like '1 49%' AND DirZone = 'OUT_PUBLIC'  AND callingDev IN (" + groupMembersAsString.TrimEnd(',') + ") AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            command.CommandText = query;
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
            adapter.Fill(dt_saida);
            command.Dispose();
            adapter.Dispose();

            return dt_saida;
        }
        /// <summary>
        /// Lists answered incoming public calls whose message is null and whose connected device is
        /// one of the group's members, using the same numbered-parameter list as the outgoing
        /// queries.
        /// </summary>
        public static DataTable GetTable_NonICD_CallsByGroup(string group, string agent, DateTime start, DateTime end, SQLiteConnection conn)
        {
            DataTable dt_saida = new DataTable();
            List<string> groupMembers = GetFromDN.GetGroupMembers(group, "group");
            string groupMembersAsString = string.Empty;
            SQLiteCommand command = new SQLiteCommand(conn);

            for (int i = 0; i < groupMembers.Count; i++)
            {
                groupMembersAsString += "@member" + i + ",";
                command.Parameters.AddWithValue("@member" + i, groupMembers[i]);
            }

            string query = @"SELECT OriginatedTimeStamp, calledDev, callingDev, connectedDev, callTransfered, DirZone, TalkDur, RingDur, QueueDur FROM calls WHERE answeredState AND callFinalized AND message IS null  AND MonCrossID NOT Like '1 49%' AND DirZone = 'INC_PUBLIC'  AND connectedDev IN (" + groupMembersAsString.TrimEnd(',') + ") AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            command.CommandText = query;
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
            adapter.Fill(dt_saida);
            command.Dispose();
            adapter.Dispose();

            return dt_saida;
        }
        /// <summary>
        /// Row counterpart of GetNonMemberAnsweredGroupCallsForGroup, with the same filter on the
        /// group's MCR.
        /// </summary>
        public static DataTable GetTableNonMemberAnsweredCallsByGroup(string group, string agent, DateTime start, DateTime end, SQLiteConnection conn)
        {
            DataTable dt_saida = new DataTable();
            string groupMCR = GetFromDN.GetMCR(group, "group");
            string query = @"SELECT OriginatedTimeStamp, calledDev, callingDev, connectedDev, callTransfered, DirZone, TalkDur, RingDur, QueueDur FROM calls WHERE callFinalized  AND message = @groupMCR AND nonMemberAnswered AND DirZone = 'INC_PUBLIC' AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            SQLiteCommand command = new SQLiteCommand(query, conn);
            command.Parameters.AddWithValue("@groupMCR", groupMCR);
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
            adapter.Fill(dt_saida);
            command.Dispose();
            adapter.Dispose();

            return dt_saida;

        }

        /// <summary>
        /// Builds one agent's logged-state timeline for a group over the interval. It first reads
        /// the newest "Agent States At Start:" snapshot for the agent before intervalStart; its
        /// EvtDetails is a ':'-separated list of entries, each a one-character prefix followed by a
        /// group DN. If the group appears there, states are built from intervalStart. Otherwise the
        /// earliest later snapshot that names the group sets a new start. With no earlier snapshot,
        /// or with the group found in neither snapshot, an empty table without columns is returned.
        /// </summary>
        public static DataTable GetAgtStatesTable(string groupDN, string agent, DateTime intervalStart, DateTime intervalEnd, SQLiteConnection conn)
        {
            DataTable statesDT = new DataTable();

            // The subquery picks the latest snapshot time. If there is none it yields NULL, the
            // equality fails and no row comes back, so ReadObjDbAsCount returns null. Column 0 of
            // the result is EvtDetails and column 1 is the timestamp.
            string lastStateQuery = @"SELECT EvtDetails, timestamp FROM Calls WHERE SysEvt LIKE 'Agent States At Start:' AND Message = @agent AND timestamp = (SELECT MAX(timestamp) FROM Calls WHERE SysEvt LIKE 'Agent States At Start:'AND Message = @agent AND timestamp < '" + intervalStart.ToString("yyyy-MM-dd HH:mm:ss.fff") + "')";
            object[] laststatesdate = ReadObjDbAsCount(lastStateQuery, conn, new SQLiteParameter("@agent", agent));
            if (laststatesdate != null)
            {
                string lastStates = laststatesdate[0].ToString();
                List<string> lastAgentGroupsState = lastStates.Split(':').ToList();
                foreach (string groupState in lastAgentGroupsState)
                {
                    // Remove(0,1) drops the one-character prefix. An empty segment, such as one
                    // left by a trailing ':', would make Remove throw.
                    if (groupState.Remove(0, 1) == groupDN)
                        return GetStatesTable(groupDN, agent, intervalStart, null, intervalEnd, conn, statesDT, laststatesdate, groupState);
                }

                // This second lookup runs only when an earlier snapshot exists but does not list
                // this group. It finds the first snapshot after intervalStart whose details
                // contain the group DN right after an 'o' or 'i', built with SQLite's ||
                // concatenation so the DN stays a parameter.
                lastStateQuery = @"SELECT EvtDetails, timestamp FROM Calls WHERE SysEvt LIKE 'Agent States At Start:' AND Message = @agent AND timestamp = (SELECT MIN(timestamp) FROM Calls WHERE SysEvt LIKE 'Agent States At Start:' AND Message = @agent AND timestamp > '" + intervalStart.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND (EvtDetails LIKE '%o' || @groupDN || '%' OR EvtDetails  LIKE '%i' || @groupDN || '%'))";
                laststatesdate = ReadObjDbAsCount(lastStateQuery, conn, new SQLiteParameter("@agent", agent), new SQLiteParameter("@groupDN", groupDN));
                if (laststatesdate != null)
                {
                    // The cast requires the provider to return the timestamp column as a DateTime;
                    // this time becomes the start of the member period.
                    DateTime lastGroupStateDate = (DateTime)laststatesdate[1];
                    lastStates = laststatesdate[0].ToString();
                    lastAgentGroupsState = lastStates.Split(':').ToList();
                    // The LIKE can also match a DN that merely contains groupDN, so the exact
                    // comparison below is still needed. If no entry matches exactly, the empty
                    // table is returned.
                    foreach (string groupState in lastAgentGroupsState)
                    {
                        if (groupState.Remove(0, 1) == groupDN)
                            return GetStatesTable(groupDN, agent, intervalStart, lastGroupStateDate, intervalEnd, conn, statesDT, laststatesdate, groupState);
                    }
                }
            }

            return statesDT;
        }

        /// <summary>
        /// Fills statesDT with the agent's 'Agent logged...' events for the group, then inserts a
        /// synthetic opening state. When nIntervalStart is null, the events cover intervalStart to
        /// intervalEnd and a single opening row at index 0 carries the state at entry. Otherwise
        /// the events start at nIntervalStart, a "Not a Member" row at intervalStart goes first,
        /// and the opening row at nIntervalStart goes second. For an 08:00–17:00 interval with
        /// membership first seen at 10:00, the rows read 08:00 Not a Member, then 10:00 opening
        /// state, then the events from 10:00 on.
        /// </summary>
        private static DataTable GetStatesTable(string groupDN, string agent, DateTime intervalStart, DateTime? nIntervalStart, DateTime intervalEnd, SQLiteConnection conn, DataTable statesDT, object[] laststatesdate, string groupState)
        {
            // In these event rows EvtDetails holds the agent and Message holds the group, the
            // reverse of the snapshot rows, where Message holds the agent. SetUpTimeRange uses
            // BETWEEN, so both ends are inclusive here, unlike the strict bounds used elsewhere.
            string filteredStateQuery = @"SELECT timestamp, SysEvt FROM calls WHERE SysEvt LIKE 'Agent logged%' AND EvtDetails = @agent AND Message = @group AND timestamp " + SetUpTimeRange(nIntervalStart == null ? intervalStart : nIntervalStart.Value, intervalEnd);

            SQLiteDataAdapter dt = new SQLiteDataAdapter(filteredStateQuery, conn);
            dt.SelectCommand.Parameters.AddWithValue("@agent", agent);
            // The group parameter is the snapshot entry without its prefix, which equals groupDN
            // because the caller matched it exactly.
            dt.SelectCommand.Parameters.AddWithValue("@group", groupState.Remove(0, 1));
            SQLiteCommandBuilder cb = new SQLiteCommandBuilder(dt);
            // The NewRow calls below rely on the timestamp and SysEvt columns that Fill adds from
            // the query.
            dt.Fill(statesDT);
            cb.Dispose();
            dt.Dispose();

            if (nIntervalStart != null)
            {
                DataRow fakeState = statesDT.NewRow();
                fakeState["timestamp"] = intervalStart;
                fakeState["SysEvt"] = "Not a Member";
                statesDT.Rows.InsertAt(fakeState, 0);
            }

            DataRow firstState = statesDT.NewRow();
            firstState["timestamp"] = nIntervalStart == null ? intervalStart : nIntervalStart.Value;
            // The opening state is judged at intervalStart against the snapshot passed in, even
            // when the timeline itself starts later at nIntervalStart.
            firstState["SysEvt"] = GetAgentLoggedStateOnIntervalEntry(laststatesdate, groupDN, agent, intervalStart, conn);
            // Inserting after the Not a Member row keeps the rows in time order, since the later
            // snapshot's time is after intervalStart.
            statesDT.Rows.InsertAt(firstState, nIntervalStart == null ? 0 : 1);

            // AcceptChanges marks both the filled rows and the inserted rows as Unchanged.
            statesDT.AcceptChanges();
            return statesDT;
        }
        /// <summary>
        /// Counts answered incoming group calls that the agent took, either connected directly to
        /// the agent or first offered to the agent and then transferred.
        /// </summary>
        public static int GetInGroupAnsweredCallsQtyByAgent(string group, string agent, DateTime start, DateTime end, SQLiteConnection conn)
        {
            string groupMCR = GetFromDN.GetMCR(group, "group");
            int result = -1;
            string query = @"SELECT Count() FROM calls WHERE answeredState AND callFinalized AND message = @groupMCR AND dirzone = 'INC_PUBLIC' AND MonCrossID NOT Like '1 49%' AND (connectedDev = @agent OR (calledDev = @agent AND callTransfered)) AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            SQLiteCommand command = new SQLiteCommand(query, conn);
            command.Parameters.AddWithValue("@groupMCR", groupMCR);
            command.Parameters.AddWithValue("@agent", agent);
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    result = Convert.ToInt32(reader[0]);

                reader.Close();
                command.Dispose();
            }
            return result;
        }
        /// <summary>
        /// Row counterpart of GetInGroupAnsweredCallsQtyByAgent, except that the group key comes
        /// from scanning Core.pbx_dss_parms_list instead of from GetFromDN.GetMCR.
        /// </summary>
        public static DataTable GetTable_AnsweredCallsByAgent(string group, string agent, DateTime start, DateTime end, SQLiteConnection conn)
        {
            DataTable dt_saida = new DataTable();

            string messageValue = string.Empty;
            // Takes field 6 of the first entry whose field 2 is "group" and whose field 1 equals
            // the group. With no match, messageValue stays empty and is bound that way.
            foreach (string[] parmsline in Core.pbx_dss_parms_list)
            {
                if (parmsline[2] == "group" && parmsline[1] == group)
                {
                    messageValue = parmsline[6];
                    break;
                }
            }
            string query = @"SELECT OriginatedTimeStamp, calledDev, callingDev, connectedDev, callTransfered, DirZone, TalkDur, RingDur, QueueDur FROM calls WHERE answeredState AND callFinalized AND message = @messageValue AND (connectedDev = @agent OR (calledDev = @agent AND callTransfered)) AND dirzone = 'INC_PUBLIC' AND MonCrossID NOT Like '1 49%' AND  timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            SQLiteCommand command = new SQLiteCommand(query, conn);
            command.Parameters.AddWithValue("@messageValue", messageValue);
            command.Parameters.AddWithValue("@agent", agent);
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
            adapter.Fill(dt_saida);
            command.Dispose();
            adapter.Dispose();

            return dt_saida;
        }

        /// <summary>
        /// Counts answered incoming public calls with a null message that were connected to the
        /// agent, whatever the group.
        /// </summary>
        public static int GetNonICD_AnsweredCallsQtyByAgent(string group, string agent, DateTime start, DateTime end, SQLiteConnection conn)
        {
            int result = -1;
            string query = @"SELECT Count() FROM calls WHERE answeredState AND callFinalized AND message IS null  AND MonCrossID NOT Like '1 49%' AND DirZone = 'INC_PUBLIC'  AND connectedDev = @agent AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            SQLiteCommand command = new SQLiteCommand(query, conn);
            command.Parameters.AddWithValue("@agent", agent);
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    result = Convert.ToInt32(reader[0]);

                reader.Close();
                command.Dispose();
            }
            return result;
        }
        /// <summary>
        /// Row counterpart of GetNonICD_AnsweredCallsQtyByAgent; the query binds only the agent.
        /// </summary>
        public static DataTable GetTable_NonICD_AnsweredCallsByAgent(string group, string agent, DateTime start, DateTime end, SQLiteConnection conn)
        {
            DataTable dt_saida = new DataTable();
            string messageValue = string.Empty;
            foreach (string[] parmsline in Core.pbx_dss_parms_list)
            {
                if (parmsline[2] == "group" && parmsline[1] == group)
                {
                    messageValue = parmsline[6];
                    break;
                }
            }
            string query = @"SELECT OriginatedTimeStamp, calledDev, callingDev, connectedDev, callTransfered, DirZone, TalkDur, RingDur, QueueDur FROM calls WHERE answeredState AND callFinalized AND message IS null  AND MonCrossID NOT Like '1 49%' AND DirZone = 'INC_PUBLIC'  AND connectedDev = @agent AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            SQLiteCommand command = new SQLiteCommand(query, conn);
            command.Parameters.AddWithValue("@agent", agent);
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
            adapter.Fill(dt_saida);
            command.Dispose();
            adapter.Dispose();

            return dt_saida;
        }
        /// <summary>
        /// Counts answered group calls first offered to the agent that ended up transferred. These
        /// are also counted by GetInGroupAnsweredCallsQtyByAgent through its calledDev branch.
        /// </summary>
        public static int GetTransferedCallsByAgent(string group, string agent, DateTime start, DateTime end, SQLiteConnection conn)
        {
            string groupMCR = GetFromDN.GetMCR(group, "group");
            int result = -1;
            string query = @"SELECT Count() FROM calls WHERE answeredState AND callFinalized AND message = @groupMCR AND MonCrossID NOT Like '1 49%' AND DirZone = 'INC_PUBLIC'  AND CalledDev = @agent AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND callTransfered";
            SQLiteCommand command = new SQLiteCommand(query, conn);
            command.Parameters.AddWithValue("@groupMCR", groupMCR);
            command.Parameters.AddWithValue("@agent", agent);
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    result = Convert.ToInt32(reader[0]);

                reader.Close();
                command.Dispose();
            }
            return result;
        }
        /// <summary>
        /// Row counterpart of GetTransferedCallsByAgent, with the group key looked up in
        /// Core.pbx_dss_parms_list.
        /// </summary>
        public static DataTable GetTable_TransferredCallsByAgent(string group, string agent, DateTime start, DateTime end, SQLiteConnection conn)
        {
            DataTable dt_saida = new DataTable();

            string messageValue = string.Empty;
            foreach (string[] parmsline in Core.pbx_dss_parms_list)
            {
                if (parmsline[2] == "group" && parmsline[1] == group)
                {
                    messageValue = parmsline[6];
                    break;
                }
            }
            string query = @"SELECT OriginatedTimeStamp, calledDev, callingDev, connectedDev, callTransfered, DirZone, TalkDur, RingDur, QueueDur  FROM calls WHERE answeredState AND callFinalized AND message = @messageValue AND MonCrossID NOT Like '1 49%' AND DirZone = 'INC_PUBLIC'  AND CalledDev = @agent AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND callTransfered";
            SQLiteCommand command = new SQLiteCommand(query, conn);
            command.Parameters.AddWithValue("@messageValue", messageValue);
            command.Parameters.AddWithValue("@agent", agent);
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
            adapter.Fill(dt_saida);
            command.Dispose();
            adapter.Dispose();

            return dt_saida;
        }
        /// <summary>
        /// Counts answered outgoing public calls placed from the agent's device; the group plays no
        /// part in the filter.
        /// </summary>
        public static int GetOutgoingAnsweredCallsByAgent(string group, string agent, DateTime start, DateTime end, SQLiteConnection conn)
        {
            int result = -1;
            string query = @"SELECT Count() FROM calls WHERE answeredState AND callFinalized  AND MonCrossID NOT Like '1 49%' AND DirZone = 'OUT_PUBLIC'  AND callingDev = @agent AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            SQLiteCommand command = new SQLiteCommand(query, conn);
            command.Parameters.AddWithValue("@agent", agent);
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    result = Convert.ToInt32(reader[0]);

                reader.Close();
                command.Dispose();
            }
            return result;
        }
        /// <summary>
        /// Row counterpart of GetOutgoingAnsweredCallsByAgent, using the same agent-only filter.
        /// </summary>
        public static DataTable GetTable_OutgoingAnsweredCallsByAgent(string group, string agent, DateTime start, DateTime end, SQLiteConnection conn)
        {
            DataTable dt_saida = new DataTable();

            string messageValue = string.Empty;
            foreach (string[] parmsline in Core.pbx_dss_parms_list)
            {
                if (parmsline[2] == "group" && parmsline[1] == group)
                {
                    messageValue = parmsline[6];
                    break;
                }
            }
            string query = @"SELECT OriginatedTimeStamp, calledDev, callingDev, connectedDev, callTransfered, DirZone, TalkDur, RingDur, QueueDur FROM calls WHERE answeredState AND callFinalized  AND MonCrossID NOT Like '1 49%' AND DirZone = 'OUT_PUBLIC'  AND callingDev = @agent AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            SQLiteCommand command = new SQLiteCommand(query, conn);
            command.Parameters.AddWithValue("@agent", agent);
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
            adapter.Fill(dt_saida);
            command.Dispose();
            adapter.Dispose();

            return dt_saida;
        }
        /// <summary>
        /// Counts lost calls whose callee is the agent and whose message equals the group key taken
        /// from Core.pbx_dss_parms_list. Unlike the group-level lost count, it has no DirZone
        /// condition.
        /// </summary>
        public static int GetLostGroupCallsQtyByAgent(string group, string agent, DateTime start, DateTime end, long parentCall, SQLiteConnection conn)
        {
            string messageValue = string.Empty;
            foreach (string[] parmsline in Core.pbx_dss_parms_list)
            {
                if (parmsline[2] == "group" && parmsline[1] == group)
                {
                    messageValue = parmsline[6];
                    break;
                }
            }
            int result = -1;
            string query = @"SELECT Count() FROM calls WHERE callFinalized  AND message = @messageValue AND IcdCallLost AND callee = @agent AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            SQLiteCommand command = new SQLiteCommand(query, conn);
            command.Parameters.AddWithValue("@messageValue", messageValue);
            command.Parameters.AddWithValue("@agent", agent);
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    result = Convert.ToInt32(reader[0]);

                reader.Close();
                command.Dispose();
            }
            return result;
        }
        /// <summary>
        /// Lists lost incoming public calls for the group whose callee was the agent, with the
        /// group key from GetFromDN.GetMCR.
        /// </summary>
        public static DataTable GetTable_LostCallsByAgent(string group, string agent, DateTime start, DateTime end, SQLiteConnection conn)
        {
            DataTable dt_saida = new DataTable();
            string selectQuery = @"SELECT OriginatedTimeStamp, calledDev, callingDev, RingDur, QueueDur FROM calls WHERE callFinalized  AND message NOT null AND IcdCallLost AND callee = @agent AND message = @groupMCR AND DirZone = 'INC_PUBLIC' AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            SQLiteCommand command = new SQLiteCommand(selectQuery, conn);
            command.Parameters.AddWithValue("@agent", agent);
            command.Parameters.AddWithValue("@groupMCR", GetFromDN.GetMCR(group, "group"));
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
            adapter.Fill(dt_saida);
            command.Dispose();
            adapter.Dispose();

            return dt_saida;
        }
  
        /// <summary>
        /// Reads the timestamp of the 'LAST ARCHIVATION' system-event row. If several such rows
        /// exist, only the first one returned is used; with none, the result stays new DateTime(1,
        /// 1, 1), the same value as DateTime.MinValue.
        /// </summary>
        public static DateTime GetLastArchivationDate(SQLiteConnection conn)
        {
            DateTime result = new DateTime(1, 1, 1);
            string selectQuery = @"SELECT timestamp FROM calls WHERE SysEvt == 'LAST ARCHIVATION'";
            SQLiteCommand command = null;
            SQLiteDataReader reader = null;

            command = new SQLiteCommand(selectQuery, conn);
            reader = command.ExecuteReader();
            if (reader.HasRows)
            {
                reader.Read();
                result = reader.GetDateTime(0);
            }
            reader.Dispose();
            command.Dispose();

            return result;
        }

        /// <summary>
        /// Returns a BETWEEN clause that includes both bounds, formatted like the other timestamp
        /// filters, with a leading space so it can follow a column name directly.
        /// </summary>
        public static string SetUpTimeRange(DateTime start, DateTime end)
        {
            return " BETWEEN '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
        }

        /// <summary>
        /// Public entry point without parameters; it passes an empty array, so the params overload
        /// adds nothing to the command.
        /// </summary>
        public static object[] ReadObjDbAsCount(string query, SQLiteConnection connection)
        {
            return ReadObjDbAsCount(query, connection, new SQLiteParameter[0]);
        }

        /// <summary>
        /// Returns the first row's first two columns as a two-element array, or null when the query
        /// yields no rows; later rows are ignored. The query must select at least two columns, or
        /// GetValue(1) fails.
        /// </summary>
        private static object[] ReadObjDbAsCount(string query, SQLiteConnection connection, params SQLiteParameter[] parameters)
        {
            object[] result = null;
            SQLiteCommand command = new SQLiteCommand(connection);
            command.CommandText = query;
            command.CommandType = CommandType.Text;
            command.Parameters.AddRange(parameters);
            using (var reader = command.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    result = new object[2];
                    reader.Read();
                    result[0] = reader.GetValue(0);
                    result[1] = reader.GetValue(1);
                }
                reader.Close();
                command.Dispose();
            }
            return result;
        }        
        /// <summary>
        /// Decides whether the agent was logged on in the group when the interval began. The newest
        /// 'Agent Logged...' event before intervalStart wins if it is later than the snapshot time
        /// in laststatesdate[1]; otherwise the snapshot's prefix decides, with 'i' giving "Agent
        /// Logged-On" and any other letter "Agent Logged-Off". Example: with a 07:00 snapshot
        /// listing the group with 'i', a Logged-Off event at 07:30 and an interval from 08:00, the
        /// event wins; with the event at 06:30 instead, the snapshot gives Logged-On.
        /// </summary>
        public static string GetAgentLoggedStateOnIntervalEntry(object[] laststatesdate, string group, string agent, DateTime intervalStart, SQLiteConnection connection)
        {
            string result = string.Empty;
            // With SQLite's MAX, the bare SysEvt column comes from the row holding the maximum
            // timestamp. With no matching rows, the aggregate still returns one row whose MAX is
            // null.
            string lastIStateQuery = @"SELECT SysEvt, MAX(timestamp) FROM Calls WHERE SysEvt LIKE 'Agent Logged%' AND EvtDetails = @agent AND Message = @group AND timestamp < '" + intervalStart.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            SQLiteCommand command = new SQLiteCommand(connection);
            command.CommandText = lastIStateQuery;
            command.CommandType = CommandType.Text;
            command.Parameters.AddWithValue("@agent", agent);
            command.Parameters.AddWithValue("@group", group);
            using (var reader = command.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    reader.Read();
                    // A null MAX means there is no earlier event, so the snapshot alone decides.
                    if (reader.GetValue(1) != DBNull.Value)
                    {
                        DateTime lastIStateDate = Convert.ToDateTime(reader.GetValue(1));
                        result = reader.GetString(0);
                        // When the snapshot is later, result keeps the event text as a fallback in
                        // case the group is missing from the snapshot. If the caller passed a
                        // snapshot taken after intervalStart, every event found here is older, so
                        // the snapshot decides.
                        if (lastIStateDate > Convert.ToDateTime(laststatesdate[1]))
                            return result;
                    }

                    List<string> lastPersonGroups = laststatesdate[0].ToString().Split(':').ToList();
                    foreach (var lastPersonState in lastPersonGroups)
                    {
                        // Remove(1) keeps only the prefix character.
                        if (lastPersonState.Remove(0, 1) == group)
                            return lastPersonState.Remove(1) == "i" ? "Agent Logged-On" : "Agent Logged-Off";
                    }
                }

            }
            // Reached with the earlier event's text when the group is missing from the snapshot,
            // or with an empty string when there is neither an event nor a matching entry.
            return result;
        }
    }
}
