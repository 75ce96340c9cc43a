// Stands in for the maker's CSTAHandler library: the device container of an NSX station (DEVICELIST slot 0,
// Base64 BinaryFormatter), with its dialing number and the index of the active device.
using System;

namespace CSTAHandler.KmeSpecificPrivateData.KmeServices
{
    [Serializable]
    public class KmeDialingNumber
    {
        public string Number;

        public override string ToString()
        {
            return Number;
        }
    }

    [Serializable]
    public class KmeContainerInfo
    {
        public KmeDialingNumber dialingNumber = new KmeDialingNumber();
        public int activeDevice;
    }
}
