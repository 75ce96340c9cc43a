/*
 * Appends public calls overflowed out of the domain to one table in two passes, first those never
 * transferred and then those transferred to an agent. Each pass tags its rows with its own
 * description column, and because Fill appends, both sets end up in result. The SQL is built by
 * concatenation, so basequery must end where a condition can follow and groups must be a list of
 * SQL literals.
 */
using System.Data;
using Npgsql;

namespace Core.PG.NAcalls.Incoming.Public.Diverted
{
    class PublicOverflowOutDomain
    {
        #region All Overflow calls

        public static void GetAllOverflowCalls(string groups, string MCRIDs, string agents, NpgsqlConnection conn, DataTable result, NpgsqlDataAdapter adapter, string basequery)
        {
            #region Overflow NOT Transfered to Agent
            NotTransfered(groups, conn, result, adapter, basequery);
            #endregion

            #region Overflow Transfered to Agent
            Transfered(groups, conn, result, adapter, basequery);
            #endregion
        }

        // Not Transfered calls //
        public static void NotTransfered(string groups, NpgsqlConnection conn, DataTable result, NpgsqlDataAdapter adapter, string basequery)
        {
            string queryNotTransfered = "SELECT *,   '" + CallColorDescriptions.publicGroupOverflowedOutDomainNA + "'" + basequery + "MonCrossID LIKE '1 49 %' AND " +
                "ARRAY[" + groups + "] && string_to_array(prevcallstatus, ','" +
                ") AND cdl IS NULL AND(redirectType >= 20 AND redirectType < 50) AND NOT calltransfered";
            adapter.SelectCommand = new NpgsqlCommand(queryNotTransfered, conn);
            adapter.Fill(result);
        }

        // Transfered calls //
        public static void Transfered(string groups, NpgsqlConnection conn, DataTable result, NpgsqlDataAdapter adapter, string basequery)
        {
            string queryTransfered = "SELECT *,   '" + CallColorDescriptions.publicGroupTransferedNA + "'" + basequery + "MonCrossID LIKE '1 49 %' AND " +
                "ARRAY[" + groups + "] && string_to_array(prevcallstatus, ','" +
                ") AND(redirectType >= 20 AND redirectType < 50) AND calltransfered AND callee != (string_to_array(cdl, ','))[array_upper(string_to_array(cdl, ','), 1)]";
            adapter.SelectCommand = new NpgsqlCommand(queryTransfered, conn);
            adapter.Fill(result);
        }

        #endregion
    }
}
