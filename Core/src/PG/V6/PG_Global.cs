/*
 * Loads the incoming calls that concern a set of agents, or their groups, into the caller's table.
 * A first batch copies the matching rows of the time window into a session temp table, and a
 * second query picks one row per parentcall from it. Both commands run on the same open
 * connection, because the temp table exists only in that session.
 */
using System;
using System.Data;
// Core /////
using Core.PG.Helpers;
// NpgSQL /////
using Npgsql;
using Core.PG.NAcalls.Incoming.Public.Diverted;

namespace Core.PG.V6
{
    public class PG_Global
    {
#region Agent Calls
        public static DataTable GetTableAllIncCallsByAgent(string groups, string agents, DateTime start, DateTime end, NpgsqlConnection conn, ref DataTable result)
        {
            string groupMCRIDs = GetDeviceData.GetQuotedGroupMCRIDs(groups);
            PG_Helpers.AddNrColumn(result);
            // ROLLBACK ends any transaction left open by an earlier call, dropping its temp table,
            // so that CREATE TEMP TABLE does not fail on an existing name; with no COMMIT here,
            // the table lives until the next commit or rollback.
            string query = "ROLLBACK; BEGIN; CREATE TEMP TABLE incomingCallsTemp ON COMMIT DROP AS SELECT OriginatedTimeStamp, callingDev, phones.contact, netcalleddev, inctrunk AS co, calledDev, callee, redirectdest, connectedDevList, cdl, callTransfered, TalkDur, RingDur, waitdur, QueueDur, holddur, redirecttype, confrenceddevlist, dirzone AS direction, prevcallstatus, message, moncrossid, parentcall, localstate, forwardstate, callid, answeredstate, calls.id, calledbackagent, callbacktimestamp, subjectvecallresult  FROM calls LEFT JOIN phones ON (callingdev = phones.phone AND phones.pbxid = '" + Core.ContactCenterID + "') WHERE timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND(ARRAY[" + agents + "]  && string_to_array(cdl, ',') OR ARRAY[" + agents + "]  && string_to_array(callee, ',') " + (string.IsNullOrEmpty(groups) ? ")" : " OR ARRAY[" + groups + "] && string_to_array(prevcallstatus, ','))");

            using (NpgsqlCommand cmd = new NpgsqlCommand(query, conn))
            {
                // ExecuteNonQuery needs an open connection, unlike the adapter, which opens and
                // closes one itself.
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }
                cmd.ExecuteNonQuery();

                using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter())
                {
                    // AND binds tighter than OR, so the first branch is public incoming calls, and
                    // the other two keep local calls only when their parentcall has no public
                    // incoming row in the temp table.
                    string select = "SELECT DISTINCT ON(parentcall) * FROM incomingCallsTemp WHERE direction LIKE 'INC_%' "+
                        "AND moncrossid LIKE '1 49 %'" +
                        "OR( direction = 'INC_LOCAL' AND prevcallstatus IS NULL AND parentcall NOT IN(SELECT parentcall FROM incomingCallsTemp "+
                        " WHERE direction = 'INC_PUBLIC' AND moncrossid LIKE '1 49 %' ))" +
                        "OR( direction = 'OUT_LOCAL' AND prevcallstatus IS NOT NULL AND parentcall NOT IN(SELECT parentcall FROM incomingCallsTemp "+
                        " WHERE direction = 'INC_PUBLIC' AND moncrossid LIKE '1 49 %' ))";
                    adapter.SelectCommand = new NpgsqlCommand(select, conn);
                    adapter.Fill(result);
                }
            }
            return result;
        }
        #endregion

    }
}
