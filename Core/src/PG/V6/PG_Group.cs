/*
 * Loads a group's public incoming calls that were lost or not served into the caller's table. It
 * follows the same two-step temp-table pattern on one open connection, but passes agent and groups
 * as parameters instead of pasting them into the SQL. The temp table also carries callhistory.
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
    public class PG_Group
    {

        #region Group Not Answered
        public static DataTable GetGroupLostAndNotServed(string groups, string agent, DateTime start, DateTime end, NpgsqlConnection conn, ref DataTable result)
        {
            // groups is split on commas below, so a null value throws before any query runs.
            string groupMCRIDs = GetDeviceData.GetQuotedGroupMCRIDs(groups);
            PG_Helpers.AddNrColumn(result);
            string query = "ROLLBACK; BEGIN; CREATE TEMP TABLE incomingCallsTemp ON COMMIT DROP AS SELECT OriginatedTimeStamp, callingDev, phones.contact, netcalleddev, inctrunk AS co, calledDev, callee, redirectdest, connectedDevList, cdl, callTransfered, TalkDur, RingDur, waitdur, QueueDur, holddur, redirecttype, callhistory, confrenceddevlist, dirzone AS direction, prevcallstatus, message, moncrossid, parentcall, localstate, forwardstate, callid, answeredstate, calls.id, calledbackagent, callbacktimestamp, subjectvecallresult  FROM calls LEFT JOIN phones ON (callingdev = phones.phone AND phones.pbxid = '" + Core.ContactCenterID + "') WHERE timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND(@agent = ANY(string_to_array(cdl, ',')) OR @agent = ANY(string_to_array(callee, ','))  OR @groups && string_to_array(prevcallstatus, ','))";
            using (NpgsqlCommand cmd = new NpgsqlCommand(query, conn))
            {
                // A null agent becomes an empty string and so matches no cdl or callee entry.
                cmd.Parameters.AddWithValue("agent", (object)agent ?? string.Empty);
                // "G1,G2" becomes the text array {G1,G2}, which && tests for any shared element
                // with prevcallstatus.
                cmd.Parameters.AddWithValue("groups", groups.Split(','));
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }
                cmd.ExecuteNonQuery();

                using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter())
                {
                    string select = "SELECT DISTINCT ON(parentcall) * FROM incomingCallsTemp WHERE direction LIKE 'INC_%' ";
                    string isGroup = "( @groups && string_to_array(prevcallstatus, '," +
                        "'))";
                    string isPublic = "moncrossid LIKE '1 49 %'";
                    // Not served means forwardstate 500, or 501 to 599 with the call not answered.
                    string isNotServed = " ((forwardstate > 500 AND forwardstate < 600 AND NOT answeredstate) OR " +
                        " forwardstate = 500)";
                    adapter.SelectCommand = new NpgsqlCommand(select + " AND "+isGroup+" AND "+isPublic+" AND "+isNotServed, conn);
                    // Parameters belong to each command, so groups is bound again for the select.
                    adapter.SelectCommand.Parameters.AddWithValue("groups", groups.Split(','));
                    adapter.Fill(result);
                }
            }
            return result;
        }
        #endregion
    }
}
