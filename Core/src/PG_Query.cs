/*
 * Builds PostgreSQL call-reporting queries over the calls table and returns counts, DataTables or
 * single values from them. Group callers first turn a group name into its mcr or member list
 * through GetFromDN, or through Core.pbx_dss_parms_list, then splice those values, the agent and
 * the interval into the SQL text. Most queries keep only rows whose timestamp lies strictly
 * between start and end, formatted to milliseconds. Agent state tables are built in steps:
 * GetAgtStatesTable picks an 'Agent States At Start:' snapshot, GetStatesTable loads the 'Agent
 * logged' events, and GetAgentLoggedStateOnIntervalEntry works out the state at the start of the
 * interval. Nearly every method runs on a connection the caller opened; only
 * SetLostCallsCalledBackByAgent opens and closes its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Npgsql;

namespace Core
{
    public class PG_Query
    {
        #region Establish Connection
        /// <summary>
        /// Returns the connection whether or not Open succeeded, because the exception is caught
        /// and swallowed. A caller may therefore get a closed connection and has to check State
        /// itself, as SetLostCallsCalledBackByAgent does before it runs its update.
        /// </summary>
        public static NpgsqlConnection OpenConnection(string server, int port, string dataBase, string user, string password)
        {
            NpgsqlConnection conn = new NpgsqlConnection(GetConnectionStringBuilder(server, port, dataBase, user, password).ConnectionString);
            try
            {
                conn.Open();
                if (conn.State == ConnectionState.Open)
                    return conn;
            }
            catch (Exception)
            {
                return conn;
            }
            return conn;
        }

        public static NpgsqlConnectionStringBuilder GetConnectionStringBuilder(string server, int port, string dataBase, string user, string password)
        {
            NpgsqlConnectionStringBuilder connStrBuilder = new NpgsqlConnectionStringBuilder();
            // When Core.PgUsePublicIp is set, the server argument is ignored and Core.PgPublicIp
            // becomes the host.
            if (Core.PgUsePublicIp)
            {
                connStrBuilder.Host = Core.PgPublicIp;
            }
            else
            {
                connStrBuilder.Host = server;
            }
            connStrBuilder.Port = port;
            // The user and password arrive in their stored form and go through EnrDcr.DcrResult
            // before they are assigned, so callers pass the values held in settings, not plain
            // text.
            connStrBuilder.Username = LaNet.Utilits.EnrDcr.DcrResult(user);
            connStrBuilder.Password = LaNet.Utilits.EnrDcr.DcrResult(password);
            connStrBuilder.Database = dataBase;
            connStrBuilder.ApplicationName = "CCC Agent Pro v.0.1";
            return connStrBuilder;
        }
        #endregion

        #region Common methods
        /// <summary>
        /// Looks up the contact for a phone number within the current Core.ContactCenterID. The
        /// phone is sent as a bound parameter and a null phone becomes an empty string. If several
        /// rows match, the last one read wins. If none match, the result is an empty string.
        /// </summary>
        public static string GetCustomerName(string phone, NpgsqlConnection conn)
        {
            var pgsql = "SELECT contact FROM phones WHERE phone = @phone " + "AND pbxid = '" + Core.ContactCenterID + "'";
            NpgsqlCommand cmd = new NpgsqlCommand(pgsql, conn);
            cmd.Parameters.AddWithValue("phone", (object)phone ?? string.Empty);
            var customerName = "";
            NpgsqlDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
                customerName = dr[0].ToString();
            dr.Close();
            cmd.Dispose();
            return customerName;
        }

        /// <summary>
        /// Builds a wide table with one timestamp column plus a "SysEvt &lt;member&gt;" column for
        /// each group member. Every row copied from a member's state table fills only the timestamp
        /// and that member's column and leaves the other columns DBNull. Rows are appended member
        /// by member and are not sorted by time. A member whose GetAgtStatesTable result is empty
        /// gets a column but no rows. A member listed twice would make Columns.Add throw, since
        /// column names must be unique.
        /// </summary>
        public static DataTable GetTable_AgentsLoggedStates(string group, DateTime start, DateTime end, NpgsqlConnection conn)
        {
            DataTable result = new DataTable();
            result.Columns.Add("timestamp", typeof(DateTime));
            List<string> agentsDN = GetFromDN.GetGroupMembers(group, "group");
            foreach (string ag in agentsDN)
            {
                result.Columns.Add("SysEvt " + ag);
                DataTable dt = GetAgtStatesTable(group, ag, start, end, conn);
                foreach (DataRow dr in dt.Rows)
                {
                    DataRow new_dr = result.NewRow();
                    new_dr["timestamp"] = dr["timestamp"];
                    new_dr["SysEvt " + ag] = dr["SysEvt"];
                    result.Rows.Add(new_dr);
                }
            }
            // Marks the added rows as unchanged, so consumers see no pending edits.
            result.AcceptChanges();
            return result;
        }
        #endregion
        #region Primary Monitoring
        /// <summary>
        /// Fills the table the caller supplies instead of creating one. Because Fill appends, rows
        /// already in resultDT are kept and the new ones are added after them. Only finalized calls
        /// whose MonCrossID does not start with '1 49' are selected.
        /// </summary>
        public static void GetPrimarySelectionTable(DateTime start, DateTime end, NpgsqlConnection conn, ref DataTable resultDT)
        {
            string pgsql = "SELECT message, answeredState, IcdCallLost, nonMemberAnswered, callTransfered, callee, calledDev, callingDev,netcalleddev, connectedDev, moncrossID, DirZone, TalkDur, RingDur, QueueDur " +
                           "FROM calls " +
                           "WHERE moncrossID NOT LIKE '1 49%' " +
                           "AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' " +
                           "AND callFinalized";
            NpgsqlCommand cmd = new NpgsqlCommand(pgsql, conn);
            NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(cmd);
            adapter.Fill(resultDT);
            cmd.Dispose();
            adapter.Dispose();
            cmd.Dispose();
        }

		/// <summary>
		/// Counts finalized INC_PUBLIC calls with TalkDur over 10 that went through any group
		/// member. "Went through" is tested with the array-overlap operator &amp;&amp; between the
		/// quoted member list and cdl split on commas. For example, members 101 and 102 give
		/// ARRAY['101','102'], and a call with cdl "300,102" matches. COUNT returns one row, so -1
		/// remains only if the reader yields none. With no members the text becomes ARRAY[], so the
		/// group needs at least one member for the query to run.
		/// </summary>
		public static int GetInGroupAnsweredCallsByGroup(string group, string monitorCrossRefID, DateTime start, DateTime end, NpgsqlConnection conn)
		{
			int result = -1;
			List<string> agentsDN = GetFromDN.GetGroupMembers(group, "group");
			var dns = string.Empty;

			// Builds the quoted list "'a','b'," and the trailing comma is trimmed when it is
			// spliced into the SQL.
			foreach (var agent in agentsDN)
				dns += "'" + agent + "',";

			var pgsql = "SELECT Count(id) " +
			            "FROM calls " +
			            "WHERE timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' " +
			            "AND dirzone = 'INC_PUBLIC' " +
			            "AND TalkDur > 10 " +
			            "AND MonCrossID Like '1 49%' " +
			            "AND callFinalized " +
			            "AND (ARRAY[" + dns.TrimEnd(',') + "] && string_to_array(cdl, ',')) " +
			            "AND message = '" + monitorCrossRefID + "'";

			var cmd = new NpgsqlCommand(pgsql, conn);

			using (var dr = cmd.ExecuteReader())
			{
				while (dr.Read())
					result = Convert.ToInt32(dr[0]);
			}

			cmd.Dispose();
			return result;
		}

		/// <summary>
		/// Counts lost, finalized INC_PUBLIC calls whose MonCrossID equals the given id and whose
		/// message is set. The group argument plays no part in the SQL.
		/// </summary>
		public static int GetLostGroupCallsQtyForGroup(string group, string monitorCrossRefID, DateTime start, DateTime end, NpgsqlConnection conn)
        {
            int result = -1;
            string pgsql = "SELECT Count(id) " +
                           "FROM calls " +
                           "WHERE callFinalized " +
                           " AND message IS NOT null " +
                           "AND IcdCallLost " +
                           "AND MonCrossID = '" + monitorCrossRefID + "'" +
                           " AND DirZone = 'INC_PUBLIC' " +
                           "AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            NpgsqlCommand cmd = new NpgsqlCommand(pgsql, conn);
            NpgsqlDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
                result = Convert.ToInt32(dr[0]);
            dr.Close();
            cmd.Dispose();
            return result;
        }

        /// <summary>
        /// Counts answered OUT_PUBLIC calls placed from a group member's device, matched with
        /// callingDev IN the member list. An empty member list yields "IN ()", so at least one
        /// member is needed.
        /// </summary>
        public static int GetOutgoingGroupCallsQtyForGroup(string group, string agent, DateTime start, DateTime end, NpgsqlConnection conn)
        {
            int result = -1;
            List<string> agentsDN = GetFromDN.GetGroupMembers(group, "group");
            var dns = string.Empty;

            foreach (var ag in agentsDN)
                dns += "'" + ag + "',";

            var pgsql = "SELECT Count(id) " +
                        "FROM calls " +
                        "WHERE answeredState " +
                        "AND callFinalized " +
                        " AND MonCrossID NOT Like '1 49%' "+
                        " AND DirZone = 'OUT_PUBLIC' "+
                        " AND callingDev IN (" + dns.TrimEnd(',') + ") " +
                        " AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            NpgsqlCommand cmd = new NpgsqlCommand(pgsql, conn);
            NpgsqlDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
                result = Convert.ToInt32(dr[0]);
            dr.Close();
            cmd.Dispose();
            return result;
        }
        /// <summary>
        /// Counts answered INC_PUBLIC calls queued on the group's mcr and connected somewhere, with
        /// a non-empty cdl, where no group member appears in cdl. This is the complement of the
        /// overlap test used for in-group answers. The mcr is looked up from the group name rather
        /// than taken from monitorCrossRefID.
        /// </summary>
        public static int GetNonMemberAnsweredGroupCallsForGroup(string group, string monitorCrossRefID, DateTime start, DateTime end, NpgsqlConnection conn)
        {
			var mcr = GetFromDN.GetMCR(group, "group");

            int result = -1;
            List<string> agentsDN = GetFromDN.GetGroupMembers(group, "group");
            var dns = string.Empty;

            foreach (var agent in agentsDN)
                dns += "'" + agent + "',";

            var pgsql = "SELECT Count(id) " +
                        "FROM calls " +
                        "WHERE callFinalized " +
                        " AND message = '" + mcr + "'" +
                        " AND(cdl IS NOT NULL AND cdl != '') " +
                        " AND NOT(ARRAY[" + dns.TrimEnd(',') + "] && string_to_array(cdl, ',')) " +
                        " AND DirZone = 'INC_PUBLIC' "+
                        " AND MonCrossID Like '1 49%' " +
                        "AND answeredstate "+
                        "AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            NpgsqlCommand cmd = new NpgsqlCommand(pgsql, conn);
            NpgsqlDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
                result = Convert.ToInt32(dr[0]);
            dr.Close();
            cmd.Dispose();
            return result;
        }
        /// <summary>
        /// Counts finalized INC_PUBLIC calls for the group's mcr that arrived through the network
        /// interface named by coNumber. Both mcr values are looked up through GetFromDN with
        /// different type keys, "group" and "networkInterface".
        /// </summary>
        public static int GetCoCallsQtyForGroup(string group, string coNumber, DateTime start, DateTime end, NpgsqlConnection conn)
        {
	        string mcr = GetFromDN.GetMCR(group, "group");
	        string monCrossRefID = GetFromDN.GetMCR(coNumber, "networkInterface");
            int result = -1;
            var pgsql = "SELECT Count(id) " +
                        "FROM calls " +
                        "WHERE callFinalized " +
                        " AND message = '" + mcr + "'" +
                        " AND DirZone = 'INC_PUBLIC' " +
                        " AND MonCrossID = '" + monCrossRefID + "' " +
                        "AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            using (var cmd = new NpgsqlCommand(pgsql, conn))
            {
	            using (var dr = cmd.ExecuteReader())
	            {
		            while (dr.Read())
			            result = Convert.ToInt32(dr[0]);
	            }
            }

            return result;
        }

        /// <summary>
        /// Returns the rows behind in-group answered calls: answered, finalized, queued on the
        /// group's mcr, with at least one member present in cdl. The agent argument is not used in
        /// the filter.
        /// </summary>
        public static DataTable GetTable_AnsweredCallsByGroup(string group, string agent, DateTime start, DateTime end, NpgsqlConnection conn)
        {
            DataTable result = new DataTable();

            string mcr = GetFromDN.GetMCR(group, "group");
            List<string> agentsDN = GetFromDN.GetGroupMembers(group, "group");
            var dns = string.Empty;

            foreach (var ag in agentsDN)
                dns += "'" + ag + "',";

            var pgsql = "SELECT OriginatedTimeStamp, calledDev, callingDev, connectedDevList, callTransfered, DirZone, TalkDur, RingDur, QueueDur, holddur " +
                        "FROM calls " +
                        "WHERE answeredState " +
                        "AND callFinalized " +
                        " AND message = '" + mcr + "'" +
                        " AND(cdl IS NOT NULL AND cdl != '') " +
                        " AND (ARRAY[" + dns.TrimEnd(',') + "] && string_to_array(cdl, ',')) " +
                        " AND dirzone = 'INC_PUBLIC' " +
                        " AND MonCrossID Like '1 49%' " +
                        " AND  timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            NpgsqlCommand cmd = new NpgsqlCommand(pgsql, conn);
            NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(cmd);
            adapter.Fill(result);
            cmd.Dispose();
            adapter.Dispose();
            cmd.Dispose();
            return result;
        }

        /// <summary>
        /// Adds the Nr column before Fill, so it becomes the first column and the query's columns
        /// follow it. The query leaves Nr empty. A call counts as lost for the group when it
        /// matches one of three cases. In the first, it is lost with MonCrossID equal to the
        /// group's mcr. In the second, it is queued on the mcr, redirected (redirectType &gt; 0 but
        /// not RT_EXTERNALROUTING) and never connected, so cdl is null. In the third, the group
        /// name appears in the comma list prevcallstatus and the call is lost, redirected and
        /// unconnected. DISTINCT removes duplicate rows and the result is sorted by
        /// OriginatedTimeStamp.
        /// </summary>
        public static DataTable GetTable_LostCallsByGroup(string group, string agent, DateTime start, DateTime end, NpgsqlConnection conn)
        {
            DataTable result = new DataTable();
	        AddNrColumn(result);
	        var mcr = GetFromDN.GetMCR(group, "group");

	        // The LEFT JOIN keeps calls whose caller has no phones entry, and for those calls
	        // contact is null. Unlike most queries here, the time bounds use
	        // Core.pgDateTimeFormat.
	        var pgsql = "SELECT DISTINCT OriginatedTimeStamp, calledDev, callingDev, contact, redirectDest, calltransfered, callhistory, moncrossid, cdl, " +
			        "RingDur, QueueDur, waitdur, calledbackagent, callbacktimestamp, subjectvecallresult, calls.id, redirectType " +
			        "FROM calls LEFT JOIN phones ON (callingdev = phones.phone AND phones.pbxid = '" + Core.ContactCenterID + "') " +
			        "WHERE (timestamp > '" + start.ToString(Core.pgDateTimeFormat) +
			        "' AND timestamp < '" + end.ToString(Core.pgDateTimeFormat) +
			        "') " +
			        "AND( dirzone = 'INC_PUBLIC' " +
					"AND message IS NOT null " +
			        "AND ((IcdCallLost AND MonCrossID = '" + mcr + "') " +
			        "OR ( message = '" + mcr +
			        "' AND MonCrossID LIKE '1 49 %' " +
			        "AND redirectType > 0 " +
			        "AND cdl is null " +
			        "AND redirecttype != " + (int) RedirectType.RT_EXTERNALROUTING + ") " +
					"OR ('" + group + "' = ANY(string_to_array(prevcallstatus, ',')) " +
					"AND IcdCallLost " +
			        "AND MonCrossID LIKE '1 49 %' " +
			        "AND redirectType > 0 " +
			        "AND cdl is null))) " +
			        " ORDER BY (OriginatedTimeStamp)";

			NpgsqlCommand cmd = new NpgsqlCommand(pgsql, conn);
			NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(cmd);
			adapter.Fill(result);
			cmd.Dispose();
			adapter.Dispose();
			cmd.Dispose();
	        return result;
        }
        /// <summary>
        /// Returns answered OUT_PUBLIC calls placed from any member device. It uses the same filter
        /// as GetOutgoingGroupCallsQtyForGroup, so the row count equals that method's result.
        /// </summary>
        public static DataTable GetTableOutgoingCallsByGroup(string group, string agent, DateTime start, DateTime end, NpgsqlConnection conn)
        {
            DataTable result = new DataTable();

            List<string> agentsDN = GetFromDN.GetGroupMembers(group, "group");
            var dns = string.Empty;

            foreach (var ag in agentsDN)
                dns += "'" + ag + "',";

            var pgsql = "SELECT OriginatedTimeStamp, calledDev, callingDev, RingDur, QueueDur " +
                        "FROM calls " +
                        "WHERE answeredState " +
                        "AND callFinalized " +
                        " AND MonCrossID NOT Like '1 49%' " +
                        " AND DirZone = 'OUT_PUBLIC' " +
                        " AND callingDev IN (" + dns.TrimEnd(',') + ") " +
                        " AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            NpgsqlCommand cmd = new NpgsqlCommand(pgsql, conn);
            NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(cmd);
            adapter.Fill(result);
            cmd.Dispose();
            adapter.Dispose();
            cmd.Dispose();
            return result;
        }
        /// <summary>
        /// Returns answered incoming calls with no message, meaning they were not queued on any
        /// mcr, that connected to a member device.
        /// </summary>
        public static DataTable GetTable_NonICD_CallsByGroup(string group, string agent, DateTime start, DateTime end, NpgsqlConnection conn)
        {
            DataTable result = new DataTable();

            List<string> agentsDN = GetFromDN.GetGroupMembers(group, "group");
            var dns = string.Empty;

            foreach (var ag in agentsDN)
                dns += "'" + ag + "',";

            var pgsql = "SELECT OriginatedTimeStamp, calledDev, callingDev, connectedDev, callTransfered, netcalleddev, TalkDur, RingDur, QueueDur " +
                        "FROM calls " +
                        "WHERE answeredState " +
                        "AND callFinalized " +
                        "AND message IS null " +
                        " AND MonCrossID NOT Like '1 49%' " +
                        " AND DirZone = 'INC_PUBLIC' " +
                        " AND connectedDev IN (" + dns.TrimEnd(',') + ") " +
                        " AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            NpgsqlCommand cmd = new NpgsqlCommand(pgsql, conn);
            NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(cmd);
            adapter.Fill(result);
            cmd.Dispose();
            adapter.Dispose();
            cmd.Dispose();
            return result;
        }
        /// <summary>
        /// Returns the rows for calls answered outside the group, using the same member-overlap
        /// test as GetNonMemberAnsweredGroupCallsForGroup. The interval is applied to
        /// originatedtimestamp instead of timestamp, and there is no answeredstate condition.
        /// </summary>
        public static DataTable GetTableNonMemberAnsweredCallsByGroup(string group, string agent, DateTime start, DateTime end, NpgsqlConnection conn)
        {
			var mcr = GetFromDN.GetMCR(group, "group");

            DataTable result = new DataTable();

            List<string> agentsDN = GetFromDN.GetGroupMembers(group, "group");
            var dns = string.Empty;

            foreach (var ag in agentsDN)
                dns += "'" + ag + "',";

            var pgsql = "SELECT OriginatedTimeStamp, calledDev, callingDev, connecteddevlist, callTransfered, netcalleddev, TalkDur, RingDur, QueueDur, holddur " +
                        "FROM calls " +
                        "WHERE callFinalized " +
                        " AND message = '" + mcr + "'" +
                        " AND(cdl IS NOT NULL AND cdl != '') " +
                        " AND NOT(ARRAY[" + dns.TrimEnd(',') + "] && string_to_array(cdl, ',')) " +
                        " AND DirZone = 'INC_PUBLIC' " +
                        " AND MonCrossID Like '1 49%' " +
                        " AND originatedtimestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND originatedtimestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            NpgsqlCommand cmd = new NpgsqlCommand(pgsql, conn);
            NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(cmd);
            adapter.Fill(result);
            cmd.Dispose();
            adapter.Dispose();
            cmd.Dispose();
            return result;
        }
        /// <summary>
        /// Finds the agent's group-membership snapshot, the EvtDetails of an 'Agent States At
        /// Start:' event, which is a colon-separated list of entries. Each entry is a one-character
        /// prefix followed by a group DN, for example "i200:o300". It first tries the latest
        /// snapshot before intervalStart. If that snapshot lists groupDN, the state table starts at
        /// intervalStart. Otherwise it takes the earliest later snapshot that lists groupDN with an
        /// 'o' or 'i' prefix, and the table starts at that snapshot's time. The result is an empty
        /// table when there is no earlier snapshot, or when neither snapshot lists the group.
        /// </summary>
        public static DataTable GetAgtStatesTable(string groupDN, string agent, DateTime intervalStart, DateTime intervalEnd, NpgsqlConnection conn)
        {
            DataTable result = new DataTable();
            string q = "SELECT EvtDetails, timestamp FROM Calls WHERE SysEvt LIKE 'Agent States At Start:' " +
                        "AND Message = '" + agent + "' " +
                        "AND timestamp = (SELECT " + "MAX" + "(timestamp) FROM Calls WHERE SysEvt LIKE 'Agent States At Start:'" +
                        "AND Message = '" + agent + "' " +
                        "AND timestamp < '" + intervalStart.ToString("yyyy-MM-dd HH:mm:ss.fff") + "')";
            object[] lastAssignmentState = ReadObjDbAsCount(q, conn);

            if (lastAssignmentState != null)
            {
                var statesOnIntervalStart = lastAssignmentState[0].ToString();
                var states = statesOnIntervalStart.Split(':').ToList();
                foreach (var state in states)
                {
                    // Remove(0, 1) drops the prefix, so "o300" is compared as "300". An empty
                    // entry, such as one between two adjacent colons, would make Remove throw.
                    if (state.Remove(0, 1) == groupDN)
                    {
                        // A null start shift tells GetStatesTable that the agent was already a
                        // member at intervalStart.
                        return GetStatesTable(groupDN, agent, intervalStart, null, intervalEnd, conn, result, lastAssignmentState, state); 
                    }
                }

                // The LIKE patterns '%o<dn>%' and '%i<dn>%' are substring matches, so a DN that is
                // a prefix of a longer DN also matches here. The exact test in the loop below
                // decides whether the snapshot is used.
                q = "SELECT EvtDetails, timestamp FROM Calls WHERE SysEvt LIKE 'Agent States At Start:' " + "AND Message = '" + agent + "' " +
                    "AND timestamp = (SELECT " + "MIN" + "(timestamp) FROM Calls WHERE SysEvt LIKE 'Agent States At Start:' " +
                    "AND Message = '" + agent + "' AND timestamp > '" + intervalStart.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' " +
                    "AND (EvtDetails LIKE '%o" + groupDN + "%' " + "OR EvtDetails " + " LIKE '%i" + groupDN + "%'))";
                lastAssignmentState = ReadObjDbAsCount(q, conn);

                if (lastAssignmentState != null)
                {
                    // The later snapshot's timestamp becomes the point from which events are read.
                    // Before that point the agent is reported as "Not a Member".
                    var nextIntervalStart = (DateTime)lastAssignmentState[1];
                    statesOnIntervalStart = lastAssignmentState[0].ToString();
                    states = statesOnIntervalStart.Split(':').ToList();
                    foreach (var state in states)
                    {
                        if (state.Remove(0, 1) == groupDN)
                            return GetStatesTable(groupDN, agent, intervalStart, nextIntervalStart, intervalEnd, conn, result, lastAssignmentState, state);
                    }  
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the latest snapshot before intervalStart through ReadObjDbAsCount. The table it
        /// returns is the freshly created one, with no columns or rows.
        /// </summary>
        public static DataTable GetAgtBusyState(string groupDN, string agent, DateTime intervalStart, DateTime intervalEnd, NpgsqlConnection conn)
        {
            DataTable result = new DataTable();

            string q = "SELECT EvtDetails, timestamp FROM Calls WHERE SysEvt LIKE 'Agent States At Start:' " +
                "AND Message = '" + agent + "' " +
                "AND timestamp = (SELECT " + "MAX" + "(timestamp) FROM Calls WHERE SysEvt LIKE 'Agent States At Start:'" +
                "AND Message = '" + agent + "' " +
                "AND timestamp < '" + intervalStart.ToString("yyyy-MM-dd HH:mm:ss.fff") + "')";
            object[] lastAssignmentState = ReadObjDbAsCount(q, conn);

            return result;

        }

        /// <summary>
        /// Fills statesDT with the agent's 'Agent logged…' events for the group named in
        /// groupState, with the prefix dropped. Events are read from the effective start, which is
        /// intervalStart or else nIntervalStart, through intervalEnd, both inclusive through
        /// SetUpTimeRange. It then inserts synthetic leading rows. Without a shift, the entry state
        /// goes at index 0, stamped at intervalStart. With a shift, "Not a Member" goes at index 0,
        /// stamped at intervalStart, and the entry state at index 1, stamped at nIntervalStart. The
        /// timestamp and SysEvt columns that NewRow fills come from the SELECT list.
        /// </summary>
        private static DataTable GetStatesTable(string groupDN, string agent, 
                                                DateTime intervalStart, DateTime? nIntervalStart, DateTime intervalEnd, 
                                                NpgsqlConnection conn, DataTable statesDT, object[] laststatesdate, 
                                                string groupState)
        {
            var sql = "SELECT timestamp, SysEvt FROM calls " +
                      "WHERE SysEvt LIKE 'Agent logged%' " +
                      "AND EvtDetails = '" + agent + "' " +
                      "AND Message = '" + groupState.Remove(0, 1) + "' " +
                      "AND timestamp " + SetUpTimeRange(nIntervalStart == null ? intervalStart : nIntervalStart.Value, intervalEnd);

            NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(sql, conn);
            NpgsqlCommandBuilder commandBuilder = new NpgsqlCommandBuilder(adapter);
            adapter.Fill(statesDT);
            commandBuilder.Dispose();
            adapter.Dispose();

            if (nIntervalStart != null)
            {
                var startdr = statesDT.NewRow();
                startdr["timestamp"] = intervalStart;
                startdr["SysEvt"] = "Not a Member";
                statesDT.Rows.InsertAt(startdr, 0);
            }

            var dr = statesDT.NewRow();
            dr["timestamp"] = nIntervalStart == null ? intervalStart : nIntervalStart.Value;
            // The entry state is always computed at intervalStart, even when the row is stamped at
            // the shifted start.
            dr["SysEvt"] = GetAgentLoggedStateOnIntervalEntry(laststatesdate, groupDN, agent, intervalStart, conn);
            statesDT.Rows.InsertAt(dr, nIntervalStart == null ? 0 : 1);
            statesDT.AcceptChanges();

            return statesDT;
        }


        #endregion
        #region Secondary Monitoring
        /// <summary>
        /// Finds the group's mcr by a linear scan of Core.pbx_dss_parms_list, stopping at the first
        /// match. If the group is not found, mcr stays empty and the query compares message with an
        /// empty string. It returns answered, queued calls connected to the agent, plus calls where
        /// the agent was the called device and the call was transferred.
        /// </summary>
        public static DataTable GetTable_AnsweredCallsByAgent(string group, string agent, DateTime start, DateTime end, NpgsqlConnection conn)
        {
            DataTable result = new DataTable();

            string mcr = "";
            foreach (string[] member in Core.pbx_dss_parms_list)
            {
                if (member[2] == "group" && member[1] == group) { mcr = member[6]; break; } // 0 - pbx id; 1 - human name; 2 - type; 3 - dn; 4 - login id; 5 - mac; 6 - mcr; 7 - direction;					
            }

            var pgsql = "SELECT OriginatedTimeStamp, calledDev, callingDev, connectedDev, callTransfered, DirZone, TalkDur, RingDur, QueueDur " +
                        "FROM calls " +
                        "WHERE answeredState " +
                        "AND callFinalized " +
                        " AND message = '" + mcr + "'" +
                        " AND (connectedDev = '" + agent + "' OR (calledDev = '" + agent + "' AND callTransfered)) " +
                        "AND dirzone = 'INC_PUBLIC' " +
                        "AND MonCrossID NOT Like '1 49%' " +
                        " AND  timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";

            NpgsqlCommand cmd = new NpgsqlCommand(pgsql, conn);
            NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(cmd);
            adapter.Fill(result);
            cmd.Dispose();
            adapter.Dispose();
            return result;
        }
        /// <summary>
        /// Returns answered incoming calls with no message that connected directly to the agent
        /// device. The mcr lookup result does not enter the SQL.
        /// </summary>
        public static DataTable GetTable_NonICD_AnsweredCallsByAgent(string group, string agent, DateTime start, DateTime end, NpgsqlConnection conn)
        {
            DataTable result = new DataTable();

            string mcr = "";
            foreach (string[] member in Core.pbx_dss_parms_list)
            {
                if (member[2] == "group" && member[1] == group) { mcr = member[6]; break; } // 0 - pbx id; 1 - human name; 2 - type; 3 - dn; 4 - login id; 5 - mac; 6 - mcr; 7 - direction;					
            }
            var pgsql = "SELECT OriginatedTimeStamp, calledDev, callingDev, connectedDev, callTransfered, netcalleddev, TalkDur, RingDur, QueueDur " +
                        "FROM calls " +
                        "WHERE answeredState " +
                        "AND callFinalized " +
                        "AND message IS null " +
                        "AND MonCrossID NOT Like '1 49%' " +
                        " AND DirZone = 'INC_PUBLIC' " +
                        " AND connectedDev = '" + agent + "'" +
                        " AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";

            NpgsqlCommand cmd = new NpgsqlCommand(pgsql, conn);
            NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(cmd);
            adapter.Fill(result);
            cmd.Dispose();
            adapter.Dispose();
            cmd.Dispose();
            return result;
        }
        /// <summary>
        /// Returns answered calls queued on the group's mcr where the agent was the called device
        /// and the call was then transferred.
        /// </summary>
        public static DataTable GetTable_TransferredCallsByAgent(string group, string agent, DateTime start, DateTime end, NpgsqlConnection conn)
        {
            DataTable result = new DataTable();

            string mcr = "";
            foreach (string[] member in Core.pbx_dss_parms_list)
            {
                if (member[2] == "group" && member[1] == group) { mcr = member[6]; break; } // 0 - pbx id; 1 - human name; 2 - type; 3 - dn; 4 - login id; 5 - mac; 6 - mcr; 7 - direction;					
            }

            var pgsql = "SELECT OriginatedTimeStamp, calledDev, callingDev, connectedDev, callTransfered, DirZone, TalkDur, RingDur, QueueDur " +
                        " FROM calls " +
                        "WHERE answeredState " +
                        "AND callFinalized " +
                        "AND message = '" + mcr + "'" +
                        " AND MonCrossID NOT Like '1 49%' " +
                        " AND DirZone = 'INC_PUBLIC' " +
                        " AND CalledDev = '" + agent + "'" +
                        " AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'" +
                        " AND callTransfered";

            NpgsqlCommand cmd = new NpgsqlCommand(pgsql, conn);
            NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(cmd);
            adapter.Fill(result);
            cmd.Dispose();
            adapter.Dispose();
            cmd.Dispose();
            return result;
        }
        /// <summary>
        /// Returns answered OUT_PUBLIC calls placed from the agent device. The group lookup does
        /// not affect the filter.
        /// </summary>
        public static DataTable GetTable_OutgoingAnsweredCallsByAgent(string group, string agent, DateTime start, DateTime end, NpgsqlConnection conn)
        {
            DataTable result = new DataTable();

            string mcr = "";
            foreach (string[] member in Core.pbx_dss_parms_list)
            {
                if (member[2] == "group" && member[1] == group) { mcr = member[6]; break; } // 0 - pbx id; 1 - human name; 2 - type; 3 - dn; 4 - login id; 5 - mac; 6 - mcr; 7 - direction;					
            }

            var pgsql = "SELECT OriginatedTimeStamp, calledDev, callingDev, connectedDev, callTransfered, DirZone, TalkDur, RingDur, QueueDur " +
                        "FROM calls " +
                        "WHERE answeredState " +
                        "AND callFinalized " +
                        " AND MonCrossID NOT Like '1 49%' " +
                        "AND DirZone = 'OUT_PUBLIC' " +
                        " AND callingDev = '" + agent + "'" +
                        " AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";

            NpgsqlCommand cmd = new NpgsqlCommand(pgsql, conn);
            NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(cmd);
            adapter.Fill(result);
            cmd.Dispose();
            adapter.Dispose();
            cmd.Dispose();
            return result;
        }
        /// <summary>
        /// Returns lost calls queued on the group's mcr that were offered to the agent as callee.
        /// The id column is selected so that SetLostCallsCalledBackByAgent can later find a row by
        /// id.
        /// </summary>
        public static DataTable GetTable_LostCallsByAgent(string group, string agent, DateTime start, DateTime end, NpgsqlConnection conn)
        {
            DataTable result = new DataTable();
	        var mcr = GetFromDN.GetMCR(group, "group");
            var pgsql = "SELECT OriginatedTimeStamp, calledDev, callingDev, RingDur, QueueDur, calledbackagent, callbacktimestamp, subjectvecallresult, id " +
                        "FROM calls " +
                        "WHERE callFinalized " +
                        " AND message IS NOT null " +
                        " AND IcdCallLost " +
                        " AND callee = '" + agent + "' " +
                        "AND message  = '" + mcr + "' " +
                        " AND DirZone = 'INC_PUBLIC' " +
                        " AND timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";

            NpgsqlCommand cmd = new NpgsqlCommand(pgsql, conn);
            NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(cmd);
            adapter.Fill(result);
            cmd.Dispose();
            adapter.Dispose();
            cmd.Dispose();

            return result;
        }
        /// <summary>
        /// Lists outgoing calls of any dirzone starting with OUT that involve the agent as
        /// connected, calling or called device. Calls need not be answered. DISTINCT ON(parentcall)
        /// keeps one row per parentcall. With no ORDER BY, the query does not fix which row of a
        /// parentcall is kept. The phones join supplies the contact of the called number.
        /// </summary>
        public static DataTable GetTableOutCallsByAgent(string group, string agent, DateTime start, DateTime end, NpgsqlConnection conn)
        {
            DataTable result = new DataTable();
	        AddNrColumn(result);

	        List<string> agentsDN = GetFromDN.GetGroupMembers(group, "group");

	        // Nr is added first, so it leads the column list and the query leaves it empty.
	        var pgsql = "SELECT DISTINCT ON(parentcall) OriginatedTimeStamp, callingDev, calledDev, phones.contact, connectedDevList,  callTransfered, TalkDur, RingDur, QueueDur, holddur " +
	                    "FROM calls LEFT JOIN phones ON (calleddev = phones.phone AND phones.pbxid = '" + Core.ContactCenterID + "') " +
	                    "WHERE callFinalized " +
	                    " AND (connectedDev = '" + agent + "' OR callingDev = '" + agent + "' OR calledDev = '" + agent + "') " +
	                    " AND MonCrossID NOT Like '1 49%' " +
	                    " AND dirzone LIKE 'OUT%' " +
	                    " AND  timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' " +
	                    " AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";

	        using (var adapter = new NpgsqlDataAdapter(new NpgsqlCommand(pgsql, conn)))
	        {
		        adapter.Fill(result);
	        }
			
	        return result;
        }
        /// <summary>
        /// Lists incoming calls that touched the agent: as callee, as called device, as an entry in
        /// the comma list cdl, or as an entry in callhistory. There is no callFinalized condition,
        /// so calls still in progress can appear. As with outgoing calls, one row per parentcall is
        /// kept and the contact comes from the caller's number.
        /// </summary>
        public static DataTable GetTableIncCallsByAgent(string group, string agent, DateTime start, DateTime end, NpgsqlConnection conn)
        {
            DataTable result = new DataTable();
	        AddNrColumn(result);

            List<string> agentsDN = GetFromDN.GetGroupMembers(group, "group");

	        var pgsql = "SELECT DISTINCT ON(parentcall) OriginatedTimeStamp, callingDev,  calledDev, phones.contact, redirectdest, connectedDev, connectedDevList, callTransfered, TalkDur, RingDur, QueueDur, holddur, redirecttype " +
	                    "FROM calls LEFT JOIN phones ON (callingdev = phones.phone AND phones.pbxid = '" + Core.ContactCenterID + "') " +
	                    "WHERE " +
						" (callee = '" + agent + "' OR calledDev = '" + agent + "' OR calledDev = '" + agent + "' OR '" + agent + "'=ANY(string_to_array(cdl, ',')) OR '" + agent + "'=ANY(string_to_array(callhistory, ','))) " +
	                    "AND MonCrossID NOT Like '1 49%' " +
	                    "AND dirzone LIKE 'INC%' " +
	                    "AND  timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' " +
	                    "AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";

	        using (var adapter = new NpgsqlDataAdapter(new NpgsqlCommand(pgsql, conn)))
	        {
		        adapter.Fill(result);
	        }

	        return result;
        }

        /// <summary>
        /// Records a call-back in two places. First, the in-memory row with the matching id gets
        /// the agent, time and resourcedResult, and only the first match is changed. Second, every
        /// database row with that id or sharing its parentcall is updated. The database stores
        /// callResult when it is not null and resourcedResult otherwise, so the grid and the
        /// database can hold different texts. The table must have an id column with no DBNull
        /// values, or Convert.ToInt64 throws.
        /// </summary>
        public static void SetLostCallsCalledBackByAgent(ref DataTable itemSource, string group, string agent, string callResult, string resourcedResult, DateTime timestamp, long callid, Core core)
        {
            foreach (DataRow dr in itemSource.Rows)
            {
                if (Convert.ToInt64(dr["id"]) == callid)
                {
                    dr["calledbackagent"] = agent;
                    dr["callbacktimestamp"] = timestamp;
                    dr["subjectvecallresult"] = resourcedResult;
                    // Accepts the edit so the row shows no pending change. The database write
                    // below is what actually persists it.
                    itemSource.AcceptChanges();
                    break;
                }
            }
            // Opens a separate connection from core.settings, which is disposed with the using
            // block, instead of reusing a caller's connection.
            using (NpgsqlConnection conn = OpenConnection(core.settings.pg_ip, core.settings.pg_port, core.settings.calllsDbName, core.settings.pg_login, core.settings.pg_psw))
            {
                var q = "UPDATE calls " +
                        "SET calledbackagent = @agent" +
                        ", callbacktimestamp = '" + timestamp.ToString(Core.pgDateTimeFormat) +
                        "', subjectvecallresult = @result" +
                        " WHERE id =" + callid + " OR parentcall = (SELECT parentcall FROM calls WHERE id = " + callid + ")";
                // OpenConnection may return an unopened connection, so the state is checked and
                // Open is retried here. A second failure throws.
                if (conn.State != ConnectionState.Open) conn.Open();
                using (var dbupdate = new NpgsqlCommand(q, conn))
                {
                    dbupdate.Parameters.AddWithValue("agent", (object)agent ?? string.Empty);
                    dbupdate.Parameters.AddWithValue("result", (object)(callResult == null ? resourcedResult : callResult) ?? string.Empty);
                    dbupdate.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns min, average and max of the column named by kind for finalized INC_PUBLIC calls
        /// queued on the group's mcr, counting only rows where both talkdur and kind exceed 1000.
        /// The kind argument is spliced in as a column name. When an agent is given, rows are
        /// further limited to MonCrossID equal to the agent station's mcr and to the agent being
        /// the first cdl entry. PostgreSQL arrays start at 1, so [1] is the first entry. For
        /// example, RingDur values 1500 and 2500 give {1500, 2000, 2500}. With no matching rows the
        /// aggregates are NULL and each becomes 0.
        /// </summary>
        public static double[] GetDurations(string group, string agent, string kind, DateTime start, DateTime end, NpgsqlConnection conn)
        {
            string agentMCR = string.Empty;

            if (!string.IsNullOrEmpty(agent))
                agentMCR = GetFromDN.GetMCR(agent, "station");

            double[] result = new double[3];  // min, avg, max
            string mcr = GetFromDN.GetMCR(group, "group");
            var pgsql = "SELECT min(" + kind + "), avg(" + kind + "), max(" + kind + ") " +
                        "FROM calls " +
                        "WHERE callFinalized " +
                        " AND talkdur > 1000 " +
                        " AND " + kind + " > 1000" +
                        " AND message = '" + mcr + "'" +
                        (string.IsNullOrEmpty(agent) ? "" : " AND MonCrossID = '" + agentMCR + "' AND (string_to_array(cdl, ','))[1] = '" + agent + "'") +
                        " AND DirZone = 'INC_PUBLIC' " +
                        "AND originatedtimestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND originatedtimestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            using (NpgsqlCommand cmd = new NpgsqlCommand(pgsql, conn))
            {
                using (NpgsqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        result[0] = dr[0] == DBNull.Value ? 0 : Convert.ToDouble(dr[0]);
                        result[1] = dr[1] == DBNull.Value ? 0 : Convert.ToDouble(dr[1]);
                        result[2] = dr[2] == DBNull.Value ? 0 : Convert.ToDouble(dr[2]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Turns a comma list of group names, optionally single-quoted, into a quoted mcr list. For
        /// example, "'A','B'" becomes "'mcrA','mcrB'". Groups not found in Core.pbx_dss_parms_list
        /// are skipped, and an empty string results when none match. Spaces are not trimmed, so in
        /// "'A', 'B'" the second name keeps its leading space and does not match.
        /// </summary>
        internal static string GetQuotedMCRIDs(string settingsGroups)
        {
            string mcrIds = string.Empty;

            foreach (var group in settingsGroups.Split(','))
            {
                foreach (string[] member in Core.pbx_dss_parms_list)
                {
                    if (member[2] == "group" && member[1] == group.TrimStart('\'').TrimEnd('\''))
                    {
                        mcrIds += "'" + member[6] + "',";
                        break;
                    }
                }
            }
            return mcrIds.TrimEnd(',');
        }


        /// <summary>
        /// Returns the timestamp of the 'LAST ARCHIVATION' marker row, or year 1
        /// (DateTime.MinValue) when there is none. If several marker rows exist, the first one the
        /// reader returns is used.
        /// </summary>
        public static DateTime GetLastArchivationDate(NpgsqlConnection conn)
        {
            DateTime result = new DateTime(1, 1, 1);
            var pgsql = "SELECT timestamp FROM calls WHERE SysEvt = 'LAST ARCHIVATION'";
            NpgsqlCommand cmd = null;
            NpgsqlDataReader dr = null;
            cmd = new NpgsqlCommand(pgsql, conn);
            dr = cmd.ExecuteReader();
            if (dr.HasRows)
            {
                dr.Read();
                result = dr.GetDateTime(0);
            }
            dr.Dispose();
            cmd.Dispose();
            return result;
        }

        /// <summary>
        /// MIN over an empty table yields a single NULL row, and the IsDBNull check turns that into
        /// DateTime.MinValue.
        /// </summary>
        public static DateTime GetFirstRecordDate(NpgsqlConnection conn)
        {
            DateTime result = new DateTime(1, 1, 1);
            string pgsql = "SELECT min(timestamp) FROM calls";
            using (NpgsqlCommand cmd = new NpgsqlCommand(pgsql, conn))
            {
                using (NpgsqlDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read() && !dr.IsDBNull(0))
                    {
                        result = dr.GetDateTime(0);
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Returns text that starts with a space and is meant to follow a column name, as in
        /// "timestamp BETWEEN 'a' AND 'b'". BETWEEN includes both ends, unlike the strict &gt; and
        /// &lt; bounds used elsewhere in this class.
        /// </summary>
        public static string SetUpTimeRange(DateTime start, DateTime end)
        {
            return " BETWEEN '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
        }

        /// <summary>
        /// Returns the first two columns of the first row, or null when there are no rows. The
        /// query must select at least two columns, and any rows after the first are ignored.
        /// GetAgtStatesTable relies on index 0 being EvtDetails and index 1 being the timestamp.
        /// </summary>
        public static object[] ReadObjDbAsCount(string query, NpgsqlConnection connection)
        {
            object[] result = null;
            var cmd = new NpgsqlCommand(query, connection);

            using (var dr = cmd.ExecuteReader())
            {
                if (dr.HasRows)
                {
                    result = new object[2];
                    dr.Read();
                    result[0] = dr.GetValue(0);
                    result[1] = dr.GetValue(1);
                }

                return result;
            }
        }

        /// <summary>
        /// Decides the agent's logged state at intervalStart. It takes the last 'Agent logged…'
        /// event before intervalStart for the agent and group. If that event is newer than the
        /// snapshot's timestamp, laststatesdate[1], the event's text is returned. Otherwise the
        /// snapshot entry for the group decides: an 'i' prefix gives "Agent Logged-On" and any
        /// other prefix gives "Agent Logged-Off". For example, with a snapshot at 8:00 and an event
        /// at 9:00, both before a 10:00 start, the event wins. If the group is missing from the
        /// snapshot, the method returns the older event's text if one was read, or else an empty
        /// string.
        /// </summary>
        public static string GetAgentLoggedStateOnIntervalEntry(object[] laststatesdate, string group, string agent, DateTime intervalStart, NpgsqlConnection connection)
        {
            string result = string.Empty;

            var statesonIntStart = "SELECT SysEvt, timestamp FROM Calls WHERE SysEvt LIKE 'Agent logged%' " +
                      "AND EvtDetails = '" + agent + "' " +
                      "AND Message = '" + group + "' " +
                      "AND timestamp < '" + intervalStart.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' " +
                      "ORDER BY timestamp " + " DESC LIMIT 1";

            var cmd = new NpgsqlCommand(statesonIntStart, connection);
            using (var dr = cmd.ExecuteReader())
            {
                if (dr.HasRows)
                {
                    dr.Read();
                    if (dr.GetValue(1) != DBNull.Value) // is null only is state originated status was set.
                    {
                        var laststateDate = Convert.ToDateTime(dr.GetValue(1));
                        result = dr.GetString(0);
                        if (laststateDate > Convert.ToDateTime(laststatesdate[1]))
                        {
                            return result;
                        }
                    }
                }
                // not members in interval start, or the snapshot is newer than the last logged state
                {
                    var states = laststatesdate[0].ToString().Split(':').ToList();
                    foreach (string state in states)
                    {
                        if (state.Remove(0, 1) == group)
                        {
                            return state.Remove(1) == "i" ? "Agent Logged-On" : "Agent Logged-Off";
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds an untyped (string) "Nr" column. Calling it before Fill makes Nr the first column
        /// of the table.
        /// </summary>
        private static void AddNrColumn(DataTable result)
        {
			result.Columns.Add(new DataColumn("Nr"));
		}

		#endregion
	}

    /// <summary>
    /// calls.redirecttype values the queries name. Out-of-domain redirections lie in 20..49
    /// (PublicOverflowOutDomain); external routing is the first of them.
    /// </summary>
    public enum RedirectType
    {
        RT_EXTERNALROUTING = 20
    }
}
