// Stands in for the maker's LaNet library (namespace LaNet.Call), which no registry serves:
// written from its callers in this tree.
using System;

namespace LaNet.Call
{
    public enum DivertTypes
    {
        generalRedirection,
        fwdBusDoAnyway,
        oflwdBusDoAnyway,
        fwdBus,
        oflwBus,
        fwdBusDoNoAns,
        oflwBusDoNoAns,
        none,
        fwdDoAnyway,
        oflwdDoAnyway,
        fwdUncond,
        oflwUncond,
        fwdDoNoAns,
        oflwDoNoAns,
        fwdNoAns,
        oflwNoAns,
        pickup,
        redirection
    }

    /// <summary>The call state of one device, as a device event reports it.</summary>
    [Serializable]
    public class BaseDeviceState
    {
        public string device { get; set; }
        public string deviceCallState { get; set; }
        public string callID { get; set; }
        public string newCallID { get; set; }
        public string scID { get; set; }
    }
}
