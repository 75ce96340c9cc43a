/*
 * Asks the switch whether an agent is locked and blocks the constructor until the reply arrives.
 * The constructor subscribes to the acknowledgement event, sends the command, then waits up to 3.5
 * seconds; the handler fills isLocked and lockedBy, releases the wait and unsubscribes. If no
 * matching reply comes in time, the fields keep false and an empty string.
 */
using System;

namespace Core
{
   public class CheckSystemDataLocked
    {
        public bool isLocked = false;
        public string lockedBy = string.Empty;
        Core core;

        System.Threading.AutoResetEvent waitForReply = new System.Threading.AutoResetEvent(false);

        public CheckSystemDataLocked(ComState.CommandState command, Core core)
        {

            if (core != null)
            {
                this.core = core;
                // Subscribing before sending means an immediate acknowledgement is not missed.
                core.ackMessProcessor.AgentStateChangeDoneAckEvent += new CmdAckAgentStateReceivedHandler(AckMessProcessor_AgentStateChangeDoneAckEvent);
                core.cController.requestTransmitter.ProcessCommand(command);
            }
            // With a null core nothing is sent and the constructor simply waits out the full 3500
            // ms.
            waitForReply.WaitOne(3500);
        }
        void AckMessProcessor_AgentStateChangeDoneAckEvent(ComState.CommandState cmdAck)
        {
            if (cmdAck.Command == ComState.CommandsTypes.CmdsType.CmdIsAgentLocked)
            {
                // Other acknowledgements raised on the same event are ignored, so only the
                // CmdIsAgentLocked reply ends the wait.
                isLocked = Convert.ToBoolean(cmdAck.Arg01);
                lockedBy = cmdAck.Arg02 ?? string.Empty;
                waitForReply.Set();
                if (core != null)
                {
                    // Removal works with a new delegate because delegates compare equal by target
                    // and method.
                    core.ackMessProcessor.AgentStateChangeDoneAckEvent -= new CmdAckAgentStateReceivedHandler(AckMessProcessor_AgentStateChangeDoneAckEvent);
                }
            }
        }

    }
}
