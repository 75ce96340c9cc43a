/*
 * Adds fixed untyped columns to result tables; calling either twice on one table throws
 * DuplicateNameException.
 */
using System.Data;

namespace Core.PG.V6
{
    class PG_Helpers
    {
        public static void AddNrColumn(DataTable result)
        {
            result.Columns.Add(new System.Data.DataColumn("Nr"));
        }

        public static void AddActiveRingers(DataTable result)
        {
            result.Columns.Add(new System.Data.DataColumn("activeringers"));
        }
    }
}
