using ComState;
using LaNet.Serialization;
using LaNet.XmlUtils;

namespace Core
{
    /// <summary>
    /// Takes the server's reply to a command: the CommandState that was sent comes back with Ack
    /// and its arguments set, in InfoElement/ReqCommand as in the request.
    /// </summary>
    public class AckMessagesProcessor
    {
        private Core core;

        public AckMessagesProcessor(Core core)
        {
            this.core = core;
        }

        public void Process(xmlParser MessReceived)
        {
            object tmp = null;
            BinaryObjectSerialization.Deserialization(MessReceived.FindNode("InfoElement", null, null, "ReqCommand", null, null), ref tmp);
            CommandState cmdAck = (CommandState)tmp;

            // Group login/logout and the lock query are also told to the callers that wait for the
            // agent-state reply alone. They go first: such a caller may be blocking the UI thread
            // (CheckSystemDataLocked) that the general ack handlers invoke onto.
            if (cmdAck.Command == CommandsTypes.CmdsType.dlrLogin || cmdAck.Command == CommandsTypes.CmdsType.dlrLogoff
                || cmdAck.Command == CommandsTypes.CmdsType.CmdIsAgentLocked)
                On_AgentStateChangeDoneAckEvent(cmdAck);

            On_EvtCommandAckReceived(cmdAck);
        }

        public event CmdAckReceivedHandler EvtCommandAckReceived;
        protected virtual void On_EvtCommandAckReceived(CommandState cmdAck)
        {
            EvtCommandAckReceived?.Invoke(cmdAck);
        }

        public event CmdAckAgentStateReceivedHandler AgentStateChangeDoneAckEvent;
        protected virtual void On_AgentStateChangeDoneAckEvent(CommandState cmdAck)
        {
            AgentStateChangeDoneAckEvent?.Invoke(cmdAck);
        }
    }
}
