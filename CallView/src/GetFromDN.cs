/*
 * Static lookups over Core.Core.pbx_dss_parms_list, where each entry's index 1 is the DN, 2 the
 * category, 4 the name, 6 the MCR and 9 a colon-separated member list. Each method scans linearly
 * and returns at the first matching entry. The string lookups return null when nothing matches.
 */
using Core;
using System.Collections.Generic;

namespace CallView
{
    public class GetFromDN
    {
        /// <summary>
        /// With duplicate DN and category pairs, the earlier entry's name wins.
        /// </summary>
        public static string GetName(string deviceDN, string deviceCategory)
        {

            foreach (string[] ext in Core.Core.pbx_dss_parms_list)
            {
                if (ext[2] == deviceCategory && ext[1] == deviceDN)   //2-category of device   1-DN
                {
                    return ext[4];
                }
            }
            return null;

        }

        public static string GetMCR(string deviceDN, string deviceCategory)
        {
            
            foreach (string[] ext in Core.Core.pbx_dss_parms_list)
            { 

                if (ext[2] == deviceCategory && ext[1] == deviceDN)   //2-category of device   1-DN
                {
                    return ext[6];
                }
            }
            return null;

        }

        /// <summary>
        /// Returns null when no entry matches but an empty list when the entry exists with an empty
        /// field 9, so callers can tell an unknown group from one with no members.
        /// </summary>
        public static List<string> GetGroupMembers(string deviceDN, string deviceCategory)
        {
            List<string> membersResult = new List<string>();

            foreach (string[] ext in Core.Core.pbx_dss_parms_list)
            {
                if (ext[2] == deviceCategory && ext[1] == deviceDN)   //2-category of device   1-DN
                {
                    // Drops the first character of each member, e.g. "a12:b34" gives "12" and
                    // "34"; an empty field 9 gives no members.
                    if (!string.IsNullOrEmpty(ext[9]))
                        foreach (string s in ext[9].Split(':'))
                            membersResult.Add(s.Remove(0, 1));
                    return membersResult;
                }
            }
            return null;

        }

        /// <summary>
        /// This is the reverse of GetMCR: category plus MCR gives the first matching DN.
        /// </summary>
        public static string GetDN_FromMCR(string mcr, string deviceCategory)
        {

            foreach (string[] ext in Core.Core.pbx_dss_parms_list)
            {
                if ((ext[2] == deviceCategory) && (ext[6]== mcr))   //2-category of device   1-DN   6-MCR
                {
                    return ext[1];
                }
            }
            return null;

        }

        /// <summary>
        /// Unlike GetGroupMembers, members are compared as stored, with their first character kept,
        /// so "a12" matches ext "a12" but not "12". Category is ignored, and every entry with this
        /// MCR is checked until one lists ext.
        /// </summary>
        public static bool CheckExtIsGroupMember(string ext, string groupMCR)
        {
            foreach (string[] s in Core.Core.pbx_dss_parms_list)
            {
                if ((s[6] == groupMCR) && (!string.IsNullOrEmpty(s[9])))
                {
                    foreach (string ss in s[9].Split(':'))
                        if (ss == ext)
                            return true;
                }
            }
            return false;

        }

    }




}
