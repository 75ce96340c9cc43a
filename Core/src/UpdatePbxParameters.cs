/*
 * Updates device data cached in Core from switch events. The row lists in Core.pbx_dss_parms_list
 * are changed in place, each row found by device number at index 1, and only the first matching
 * row is changed; with no match nothing changes.
 */
using CSTAHandler.KmeSpecificPrivateData.KmeSystemData;

namespace Core
{
    public class UpdatePbxParameters
    {
        public static void UpdateGroupMembers(string agent, string agentGroups, string group, string memberList)
        {
            foreach (string[] item in Core.pbx_dss_parms_list)
            {
                if (item[1] == group)
                {
                    // Column 9 of the group's row takes the new member list, and column 8 of the
                    // agent's row below takes the agent's groups.
                    item[9] = memberList;
                    break;
                }
            }

            foreach (string[] item in Core.pbx_dss_parms_list)
            {
                if (item[1] == agent)
                {
                    item[8] = agentGroups;
                    break;
                }
            }
        }

        public static void ChangeName(string device, string newName)
        {
            foreach (string[] item in Core.pbx_dss_parms_list)
            {
                if (item[1] == device)
                {
                    item[4] = newName;
                    break;
                }
            }
        }

       

        public static bool ActiveDeviceChanged(string containerID, int activeDevice)
        {
            // Only a change for this client's own container is stored, and the result tells the
            // caller whether it was.
            if (Core.MyContainerInfo.dialingNumber.Number == containerID)
            {
                Core.MyContainerInfo.activeDevice = activeDevice;
                return true;
            }
            return false;
        }

        public static DeviceCategory FindCategoryByString(string strCategory)
        {

            // The name comparison is case-sensitive and walks every value from acd up to, not
            // including, _null; no match returns _null.
            for (DeviceCategory i = DeviceCategory.acd; i < DeviceCategory._null; i++)
            {

                if (i.ToString() == strCategory)
                    return i;

            }
            return DeviceCategory._null;
        }

       
    }
}
