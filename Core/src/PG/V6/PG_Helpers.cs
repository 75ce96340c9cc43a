using System.Data;

namespace Core.PG.V6
{
    class PG_Helpers
    {
        public static void AddNrColumn(DataTable result)
        {
            DataColumn col = new System.Data.DataColumn("Nr");
            result.Columns.Add(col);
        }

        public static void AddActiveRingers(DataTable result)
        {
            DataColumn col = new System.Data.DataColumn("activeringers");
            result.Columns.Add(col);
        }
    }
}
