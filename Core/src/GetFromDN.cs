/*
 * Static lookups over Core.pbx_dss_parms_list, whose rows are string arrays matched by DN at index
 * 1 and category at index 2, where only the first matching row is used. The class also turns a
 * phone's port value into a number or an upper-case name, decides whether a port type can be
 * controlled, and reads a user right from the first row of Core.rights.
 */
using CSTAHandler.KmeSpecificPrivateData.KmeSystemData;
using LaNet.Serialization;
using System;
using System.Collections.Generic;

namespace Core
{
    public class GetFromDN
    {


        /// <summary>
        /// Returns index 4 of the first row matching both DN and category, or null when no row
        /// matches.
        /// </summary>
        public static string GetName(string deviceDN, string deviceCategory)
        {
            foreach (string[] item in Core.pbx_dss_parms_list)
            {
                if (item[2] == deviceCategory && item[1] == deviceDN)
                {
                    return item[4];
                   
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as GetName, returning index 6.
        /// </summary>
        public static string GetMCR(string deviceDN, string deviceCategory)
        {
            foreach (string[] item in Core.pbx_dss_parms_list)
            {
                if (item[2] == deviceCategory && item[1] == deviceDN)
                {
                    return item[6];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when no row matches, and an empty list when the matching row's index 9 has
        /// no members.
        /// </summary>
        public static System.Collections.Generic.List<string> GetGroupMembers(string deviceDN, string deviceCategory)
        {
           System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string>();

            foreach (string[] item in Core.pbx_dss_parms_list)
            {
                if (item[2] == deviceCategory && item[1] == deviceDN)
                {
                    // Empty pieces are dropped before Remove(0,1), so it never runs on an empty
                    // string; it strips each piece's first character, so ":a201:b202" gives "201"
                    // and "202".
                    foreach (string agent in item[9].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries))
                        result.Add(agent.Remove(0,1));
                    return result;
                }
            }
            return null;
        }

        public static bool IsOneOfMyGroups(string deviceDN)
        {
            foreach (string[] item in Core.pbx_dss_parms_list)
            {
                // The category is fixed to "group", so only DN is compared.
                if (item[2] == "group" && item[1] == deviceDN)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Strings longer than 15 characters are read as a serialized KmePhoneProperty, and shorter
        /// ones are parsed as a number, so "3" gives 3. A null string throws at Length.
        /// </summary>
        public static int GetDevicePortTypeInt(string serializedPhone)
        {
            if (serializedPhone.Length > 15)
            {
                object portProp = new object();
                BinaryObjectSerialization.Deserialization(serializedPhone, ref portProp);
                KmePhoneProperty kmePhone = (KmePhoneProperty)portProp;
                if (kmePhone != null)
                    return kmePhone.portType;
                else
                    return 0;
            }
            else
                return Convert.ToInt16(serializedPhone);
        }

        /// <summary>
        /// Uses the same 15-character rule as GetDevicePortTypeInt, but returns the PortType name
        /// in upper case, and NONE when deserialization yields null.
        /// </summary>
        public static string GetDevicePortTypeString(string serializedPhone)
        {
            if (serializedPhone.Length > 15)
            {
                object portProp = new object();
                BinaryObjectSerialization.Deserialization(serializedPhone, ref portProp);
                KmePhoneProperty kmePhone = (KmePhoneProperty)portProp;
                if (kmePhone != null)
                    return ((PortType)kmePhone.portType).ToString().ToUpper();
                else
                    return PortType.none.ToString().ToUpper();
            }
            else
                return ((PortType)Convert.ToInt32(serializedPhone)).ToString().ToUpper();
        }

        /// <summary>
        /// Loudspeakers are never controllable, ipagent ports are controllable only when PbxModel
        /// upper-cased is "NSSERIES", and every other type is controllable.
        /// </summary>
        public static bool CheckControlAbility(CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType portType)
        {
            if (portType == CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.loudspeaker)
            {
                return false;
            }
            if (portType == CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.ipagent)
            {
                if (Core.PbxModel.ToUpper() == "NSSERIES")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// The enum member's name is the column name, and only row 0 of Core.rights is read.
        /// </summary>
        public static bool CheckRights(UserRights rightName)
        {
            return Convert.ToBoolean(Core.rights.Rows[0][rightName.ToString()]);
        }


    }
}
