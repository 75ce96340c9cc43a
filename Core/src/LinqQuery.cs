/*
 * Counts, for one agent, the rows of a call table that was already loaded, each method running a
 * LINQ Count over the rows with its own column filters. The answered, transferred and lost counts
 * compare the message column with the group's MCR, which GetFromDN.GetMCR gives for the group
 * name; the outgoing and non-ICD counts never read group. Flag columns go through IsSet, so a
 * DBNull cell counts as false instead of failing the conversion.
 */
using System;
using System.Data;
using System.Linq;

namespace Core
{
    /// <summary>
    /// Per-agent counters over the table SQLiteQuery.GetPrimarySelectionTable loads (finalized,
    /// non-public calls of the period), with the filters of SQLiteQuery's per-agent counts.
    /// </summary>
    public static class LinqQuery
    {
        public static int GetAnsweredCallsQtyByAgent(string group, string agent, DataTable table)
        {
            string groupMCR = GetFromDN.GetMCR(group, "group");
            // An answered incoming call of the group counts when the agent is the connected
            // device, or when the agent is the called device and the call was transferred.
            return table.Rows.Cast<DataRow>().Count(r => IsSet(r["answeredState"]) && r["message"].ToString() == groupMCR && r["DirZone"].ToString() == "INC_PUBLIC"
                && (r["connectedDev"].ToString() == agent || (r["calledDev"].ToString() == agent && IsSet(r["callTransfered"]))));
        }

        public static int GetOutgoingCallsQtyByAgent(string group, string agent, DataTable table)
        {
            return table.Rows.Cast<DataRow>().Count(r => IsSet(r["answeredState"]) && r["DirZone"].ToString() == "OUT_PUBLIC" && r["callingDev"].ToString() == agent);
        }

        public static int GetTransferedCallsQtyByAgent(string group, string agent, DataTable table)
        {
            string groupMCR = GetFromDN.GetMCR(group, "group");
            return table.Rows.Cast<DataRow>().Count(r => IsSet(r["answeredState"]) && r["message"].ToString() == groupMCR && r["DirZone"].ToString() == "INC_PUBLIC"
                && r["calledDev"].ToString() == agent && IsSet(r["callTransfered"]));
        }

        public static int GetNonICD_AnsweredCallsQtyByAgent(string group, string agent, DataTable table)
        {
            // Only rows whose message cell is DBNull count here. The reference comparison works
            // because DBNull.Value is a single instance.
            return table.Rows.Cast<DataRow>().Count(r => IsSet(r["answeredState"]) && r["message"] == DBNull.Value && r["DirZone"].ToString() == "INC_PUBLIC"
                && r["connectedDev"].ToString() == agent);
        }

        public static int GetLostCallsQtyByAgent(string group, string agent, DataTable table)
        {
            string groupMCR = GetFromDN.GetMCR(group, "group");
            // Lost calls match the agent on callee, not on connectedDev, and answeredState is not
            // checked.
            return table.Rows.Cast<DataRow>().Count(r => r["message"].ToString() == groupMCR && IsSet(r["IcdCallLost"]) && r["callee"].ToString() == agent);
        }

        private static bool IsSet(object value)
        {
            // Convert.ToBoolean takes a bool, a number (0 is false) or the text "True"/"False",
            // and throws on other text.
            return value != DBNull.Value && Convert.ToBoolean(value);
        }
    }
}
