using System.Data;

namespace CallView.FORMS.TablesForm.V6
{
    /// <summary>
    /// The column "localstate" of a call lists the devices that rang, per group the call passed:
    /// "group:device,device;group:device", e.g. "601:201,202;602:301".
    /// </summary>
    public static class DT_Modifications
    {
        /// <summary>
        /// The devices that rang for the call in this group, comma separated; empty when none.
        /// </summary>
        public static string GetRingers(string localstate, string group)
        {
            if (string.IsNullOrEmpty(localstate))
                return string.Empty;
            foreach (string entry in localstate.Split(';'))
            {
                int colon = entry.IndexOf(':');
                if (colon > 0 && entry.Substring(0, colon) == group)
                    return entry.Substring(colon + 1);
            }
            return string.Empty;
        }

        /// <summary>
        /// Adds the column "activeringers" with the ringers of each call in this group.
        /// </summary>
        public static void SetActiveRingers(DataTable dt, string group)
        {
            if (!dt.Columns.Contains("activeringers"))
                dt.Columns.Add("activeringers");
            foreach (DataRow row in dt.Rows)
                row["activeringers"] = GetRingers(row["localstate"] as string, group);
            dt.AcceptChanges();
        }
    }
}
