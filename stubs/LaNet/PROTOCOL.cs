// Stands in for the maker's LaNet library (namespace LaNet.PROTOCOL), which no registry serves:
// written from its callers in this tree.
using System;

namespace LaNet.PROTOCOL
{
    /// <summary>
    /// Login data: the client fills serverIP..clientType and sends it; the server answers with the
    /// same object carrying startJob, and myConnectionName, localEndpoint, dbID, clientNick or rejectCause.
    /// </summary>
    [Serializable]
    public class GeneralData
    {
        public string serverIP;
        public string serverPort;
        public string login;
        public string psw;
        public bool autoLogin;
        public string clientType;

        public bool startJob;
        public string myConnectionName;
        public string localEndpoint;
        public long dbID;
        public string clientNick;
        public string rejectCause;
    }
}
