/*
 * Appends public calls that overflowed inside the domain to a caller-supplied table, tagging each
 * row with a fixed description in an extra column. The SQL is built by concatenation: basequery is
 * spliced between the select list and the conditions, and groups is pasted inside ARRAY[...], so
 * it must already be a comma-separated list of SQL literals.
 */
using System.Data;
using Npgsql;

namespace Core.PG.NAcalls.Incoming.Public.Diverted
{
    class PublicOverflowInDomain
    {
        #region All Overflow calls
        public static void GetAllOverflowCalls(string groups, string MCRIDs, string agents, NpgsqlConnection conn, DataTable result, NpgsqlDataAdapter adapter, string basequery)
        {
            #region Overflow -> VM
            OverflowToVM(groups, conn, result, adapter, basequery);
            #endregion          
        }

        // Overflow -> VM //
        public static void OverflowToVM(string groups, NpgsqlConnection conn, DataTable result, NpgsqlDataAdapter adapter, string basequery)
        {
            // Rows need a public MonCrossID, a group in prevcallstatus, cdl exactly '591', a
            // redirectType below 20 or above 50, and no transfer.
            string queryOverflowToVM = "SELECT *,   '" + CallColorDescriptions.publicGroupOverflowedInDomainNA + "'" + basequery + "MonCrossID LIKE '1 49 %' AND " +
                "ARRAY[" + groups + "] && string_to_array(prevcallstatus, ','" +
                ") AND cdl ='591' AND (redirectType < 20 OR redirectType > 50) AND NOT calltransfered";
            adapter.SelectCommand = new NpgsqlCommand(queryOverflowToVM, conn);
            adapter.Fill(result);
        }
        #endregion
    }
}
