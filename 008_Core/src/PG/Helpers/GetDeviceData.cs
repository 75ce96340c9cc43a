namespace Core.PG.Helpers
{
    /// <summary>
    /// Device lists of the settings turned into quoted SQL lists for ARRAY[...] and IN (...).
    /// </summary>
    public static class GetDeviceData
    {
        /// <summary>
        /// "201,202" gives "'201','202'"; empty items are left out.
        /// </summary>
        public static string GetQuotedGroups(string commaList)
        {
            string quoted = string.Empty;
            foreach (var device in commaList.Split(','))
            {
                if (!string.IsNullOrEmpty(device))
                    quoted += "'" + device + "',";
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
