using System.Collections.Generic;
using System.Data;

namespace CallView.FORMS.TablesForm.V6
{
    public static class DT_Helpers
    {
        /// <summary>
        /// Copies the rows of source into target (a clone of it), numbers them in the column "Nr",
        /// reads the saved layout of the table ("TableName.cws") into colWidthes and applies its sort.
        /// </summary>
        public static void FormatFillDataTable(List<string> colWidthes, DataTable source, ref DataTable target)
        {
            int nr = 1;
            foreach (DataRow row in source.Rows)
            {
                target.ImportRow(row);
                target.Rows[target.Rows.Count - 1]["Nr"] = nr++;
            }
            target.AcceptChanges();
            ParametersHelpers.PopulateColumnsWidthList(target, colWidthes);
            target.DefaultView.Sort = ParametersHelpers.GetSortDescription(colWidthes);
        }
    }
}
