using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace CallView.FORMS.TablesForm.V6
{
    public static class DT_Helpers
    {
        /// <summary>
        /// Copies the rows of source into target (a clone of it), numbers them in the column "Nr",
        /// reads the saved layout of the table ("TableName.cws") into colWidths and applies its sort.
        /// </summary>
        public static void FormatFillDataTable(List<string> colWidths, DataTable source, ref DataTable target)
        {
            int nr = 1;
            foreach (DataRow row in source.Rows)
            {
                target.ImportRow(row);
                DataRow added = target.Rows[target.Rows.Count - 1];
                added["Nr"] = nr++;
                // The evaluation column holds the mark's key; show its text as a freshly marked row does.
                if (target.Columns.Contains("subjectvecallresult") && Core.Core.evaluations != null
                    && Core.Core.evaluations.AsEnumerable().Any(e => e["name"].ToString() == added["subjectvecallresult"].ToString()))
                    added["subjectvecallresult"] = Application.Current.FindResource(added["subjectvecallresult"].ToString()).ToString();
            }
            target.AcceptChanges();
            ParametersHelpers.PopulateColumnsWidthList(target, colWidths);
            target.DefaultView.Sort = ParametersHelpers.GetSortDescription(colWidths);
        }
    }
}
