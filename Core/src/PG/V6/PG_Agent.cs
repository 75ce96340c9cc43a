/*
 * Loads an agent's outgoing calls for a time window into the caller's table, after adding an Nr
 * column to it. One row is kept per parentcall, and the called device's contact name is joined
 * from phones for this contact center. Public calls count only with direction OUT_PUBLIC and
 * others only with OUT_LOCAL.
 */
using System;
using System.Data;
using System.Data.Common;
// Core /////
using Core.PG.Helpers;
// NpgSQL /////
using Npgsql;

namespace Core.PG.V6
{
    public class PG_Agent
    {

        /*************************************************************************************/
        /************************* Agent *****************************************************/

        public static DataTable GetTableOutCallsByAgent(string group, string agents, DateTime start, DateTime end, NpgsqlConnection conn, ref DataTable result)
        {
            // Adding Nr to a table that already has that column throws DuplicateNameException, so
            // result must be fresh for each call.
            PG_Helpers.AddNrColumn(result);
            // Both time bounds are strict and formatted to the millisecond, so calls exactly at
            // start or end are left out; without ORDER BY, DISTINCT ON keeps an arbitrary row of
            // each parentcall.
            string query = "SELECT DISTINCT ON(parentcall) OriginatedTimeStamp, callingDev, calledDev, outTrunk AS co, phones.contact, connectedDevList,  callTransfered, TalkDur, RingDur, QueueDur, holddur, calls.id, answeredstate, forwardstate, dirzone AS direction FROM calls LEFT JOIN phones ON (calleddev = phones.phone AND phones.pbxid = '" + Core.ContactCenterID + "') WHERE callingDev IN (" + agents + ") AND ((moncrossid LIKE '1 49 %' AND dirzone = 'OUT_PUBLIC') OR (moncrossid NOT LIKE '1 49 %' AND dirzone = 'OUT_LOCAL')) AND  timestamp > '" + start.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' AND timestamp < '" + end.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(new NpgsqlCommand(query, conn)))
            {
                adapter.Fill(result);
            }
            return result;
        }      

    }
}
