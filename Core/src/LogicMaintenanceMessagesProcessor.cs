using LaNet.XmlUtils;

namespace Core
{
    /// <summary>
    /// Agent logical states (group logon/logoff) and device service states (ins/ous) sent by the
    /// server; each one updates pbx_dss_parms_list through Core and is passed on to the UI.
    /// </summary>
    public class LogicMaintenanceMessagesProcessor
    {
        private Core core;

        public LogicMaintenanceMessagesProcessor(Core core)
        {
            this.core = core;
        }

        public void Process(xmlParser MessReceived)
        {
            switch (MessReceived.command)
            {
                case "deviceLogicalState":
                    core.On_EvtAgentStateReceived(new DeviceLogicalState
                    {
                        device = MessReceived.FindNode("InfoElement", null, null, "device", null, null),
                        deviceLogicalState = MessReceived.FindNode("InfoElement", null, null, "deviceLogicalState", null, null),
                        group = MessReceived.FindNode("InfoElement", null, null, "group", null, null)
                    });
                    break;
                case "deviceServiceState":
                    core.On_EvtDeviceServiceStateReceived(new DeviceServiceState
                    {
                        device = MessReceived.FindNode("InfoElement", null, null, "device", null, null),
                        deviceServiceState = MessReceived.FindNode("InfoElement", null, null, "deviceServiceState", null, null)
                    });
                    break;
            }
        }
    }
}
