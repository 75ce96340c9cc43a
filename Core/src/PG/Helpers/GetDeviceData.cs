namespace Core.PG.Helpers
{
    /// <summary>
    /// Device lists of the settings turned into quoted SQL lists for ARRAY[...] and IN (...).
    /// </summary>
    public static class GetDeviceData
    {
        /// <summary>
        /// "201,202" gives "'201','202'"; empty items are left out, and a quote inside an item is
        /// doubled, so each item stays one SQL text literal.
        /// </summary>
        public static string GetQuotedGroups(string commaList)
        {
            string quoted = string.Empty;
            foreach (var device in commaList.Split(','))
            {
                if (!string.IsNullOrEmpty(device))
                    quoted += "'" + device.Replace("'", "''") + "',";
            }
            return quoted.TrimEnd(',');
        }

        /// <summary>
        /// The quoted MCRs of the given groups (quoted or not), as PG_Query builds them.
        /// </summary>
        public static string GetQuotedGroupMCRIDs(string groups)
        {
            return PG_Query.GetQuotedMCRIDs(groups);
        }
    }
}
