// Stands in for the maker's ComState library: the command names and categories the windows and Core use.
namespace ComState
{
    public class CommandsTypes
    {
        public enum CmdsType
        {
            none,
            // call service (Core's CALL_SERVICE builders)
            Answer, Conference, Pickup, Pickup_direct, NullPickup, Releasecall, ConferenceCall, RedirectCall,
            ClearConnection, MakeCall, CallBack, Managed_Barge, NetCG, Call_Hold, Join, WebNumDiscover,
            DB_EDIT_REQ, START_MON_SERVICE, STOP_MON_SERVICE, START_AGENT_MON, STOP_AGENT_MON,
            START_SUPERVISOR_MON, STOP_SUPERVISOR_MON, START_QUEUE_MON, STOP_QUEUE_MON,
            MODIFY_EXT_SERVICE, MODIFY_EXT_QUEUES, CmdIsAgentLocked,
            // call view buttons and acks
            new_answer, call_pickup, new_GroupAnswer, OFF_HOOK, hangup, hangup_alert, called_hangup_alert,
            intrude, monitor, stop_monitor, new_hold, new_retrieve, new_unpark, open_dorr, show_failed_call,
            LIST_ASSIGN, inMON, inMIK, inALT, inConfAct, inHoldAct, AcceptTrafficAck,
            // dispositions between the windows
            dlrDialer, dlrClosing, dlrLogin, dlrLogoff, dlrDevActive,
            // dialer
            Dial_digit, Set_Mode, Transfer, Clear_Connection, New_Consult, Transfer_Conclude, Redirect,
            // DSS panel
            connect, phoneWork, phoneMakeCall, clearConnection, DataTransferDevicesListUpdated, Username,
            AgentCentral, CheckPassword
        }

        public enum CmdCategory
        {
            From_Buttons, Answer, Disp, ExternalCommand, NetSettings, ausfuehren, ClientCallOperations, ServerCMDS
        }
    }

    public class CmdSender
    {
        public enum CmdSenderCategory
        {
            Core, CallView, DLR, DialerWindow, DSS, DssWindow, SKT, LANserver, ExternalApp
        }
    }
}
