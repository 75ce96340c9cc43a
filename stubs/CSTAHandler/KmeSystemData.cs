// Stands in for the maker's CSTAHandler library: the PBX port types and the phone property that the server
// sends in DEVICELIST slot 9 (as a number or a Base64 BinaryFormatter KmePhoneProperty).
using System;

namespace CSTAHandler.KmeSpecificPrivateData.KmeSystemData
{
    /// <summary>
    /// Numbers as the server sends them. 2 to 13 are terminals that may answer (except mkt);
    /// 14 and up are not answered through the call view.
    /// </summary>
    public enum PortType
    {
        none = 0,
        slt = 1,
        apt = 2,
        dptOld = 3,
        dpt = 4,
        mkt = 5,
        isdn = 8,
        wireless = 10,
        ip_pt = 12,
        ip_pt_P2P = 13,
        sip = 14,
        PhysLine = 15,
        CTIPort = 16,
        loudspeaker = 17,
        ipagent = 18,
        sip_UT = 20
    }

    [Serializable]
    public class KmePhoneProperty
    {
        public int portType;
    }
}
