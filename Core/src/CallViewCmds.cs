/*
 * Turns call-view commands into CALL_SERVICE or DB_EDIT_REQ XML messages and sends them over the
 * given TCP client. Command_Execute stores the Core it receives and starts a fresh message in the
 * shared static builder. For client call operations it fills connection IDs or dial targets from
 * the call-state entry at CallStNr, sometimes changing the command type, then serializes the whole
 * command into a ReqCommand node. Server and button commands go through
 * LogicCommandMessageBuilder, and pickups through PickUp. TestCommand_Execute reads the Core
 * stored by the last Command_Execute call, so that call must come first.
 */
using System;
using System.Linq;

namespace Core
{
    internal class CallViewCmds
    {
        /// <summary>
        /// Shared by every method here and replaced by a new builder at the start of each execute
        /// call; LogicCommandMessageBuilder writes into whichever message is current.
        /// </summary>
        private static LaNet.XmlUtils.xmlBuilder MessToSend;
        /// <summary>
        /// Passed unchanged in both byte-array slots of every message header built here.
        /// </summary>
        private static byte[] empty = { 0, 255, 0, 255, 0 };
        /// <summary>
        /// Set only by Command_Execute; PickUp and TestCommand_Execute read call state through it.
        /// </summary>
        private static Core core;

        /// <summary>
        /// Sends a CALL_SERVICE message with the device as monitoring extension and display
        /// message, and the called device of entry CallArrNr as both monitored and display
        /// extension. It then saves a copy of the message to a file named from command and device;
        /// state and d_state are not read.
        /// </summary>
        public static void TestCommand_Execute(LaNet.TCP.CarmonaAppsSyncClient tcpClient, string ClientID, string command, string state, string device, string CallArrNr, bool d_state)
        {
            MessToSend = new LaNet.XmlUtils.xmlBuilder();
            MessToSend.xmlBaseMess(ClientID, "CALL_SERVICE", command, empty, empty, 0, "", -1);
            MessToSend.AddNode("InfoElement", null, "monitoring_ext", null, device);
            // CallArrNr is parsed with Convert.ToInt16, so non-numeric text throws FormatException
            // and values outside -32768..32767 throw OverflowException; for example "3" selects
            // CallStArray[3].
            MessToSend.AddNode("InfoElement", null, "monitored_ext", null, core.CallStArray[Convert.ToInt16(CallArrNr)].called_dev);
            MessToSend.AddNode("InfoElement", null, "display_ext", null, core.CallStArray[Convert.ToInt16(CallArrNr)].called_dev);
            MessToSend.AddNode("InfoElement", null, "display_message", null, device);
            tcpClient.Send(MessToSend.message.OuterXml, false, false);

            // Runs after the send, so a failure to write the file still leaves the message sent.
            MessToSend.message.Save("D:\\Data\\Flow\\" + command + device + ".xml");
        }

        public static void Command_Execute(Core _core, LaNet.TCP.CarmonaAppsSyncClient tcpClient, string ClientID, ComState.CommandState Command)
        {
            // Stored for PickUp and for later TestCommand_Execute calls, which take no Core
            // parameter.
            core = _core;
            MessToSend = new LaNet.XmlUtils.xmlBuilder();

            if (Command.CmdCat == ComState.CommandsTypes.CmdCategory.ClientCallOperations)
            {
                // The header takes the command name before the switch runs. Cases that change
                // Command.Command (ClearConnection, and Pickup_direct through PickUp) therefore
                // send a header naming the original command, while the serialized ReqCommand
                // carries the new one.
                MessToSend.xmlBaseMess(ClientID, "CALL_SERVICE", Command.Command.ToString(), empty, empty, 0, "", -1);

                switch (Command.Command)
                {
                    // Answer, Conference and Pickup all take the short connection ID of the
                    // selected call-state entry.
                    case ComState.CommandsTypes.CmdsType.Answer:
                        Command.ConnectionID = core.CallStArray[Command.CallStNr].shortConnectionID;
                        break;

                    case ComState.CommandsTypes.CmdsType.Conference:
                        Command.ConnectionID = core.CallStArray[Command.CallStNr].shortConnectionID;
                        break;

                    case ComState.CommandsTypes.CmdsType.Pickup:
                        Command.ConnectionID = core.CallStArray[Command.CallStNr].shortConnectionID;
                        break;

                    // PickUp may turn this into Answer; it also sets the connection ID in both
                    // outcomes.
                    case ComState.CommandsTypes.CmdsType.Pickup_direct: PickUp(Command); break;
                    // These cases, like the others that only break, pass the command on unchanged.
                    case ComState.CommandsTypes.CmdsType.NullPickup: break;
                    case ComState.CommandsTypes.CmdsType.Releasecall: break;
                    // The dial target defaults to the calling device. For calls whose dir_zone
                    // starts with "INC" it becomes answ_ext, or called_dev when answ_ext is null;
                    // if both are null the method returns and nothing is sent. Example: dir_zone
                    // "INC", answ_ext null and called_dev "201" give dialed "201". dir_zone must
                    // not be null, or StartsWith throws.
                    case ComState.CommandsTypes.CmdsType.ConferenceCall:
                        Command.dialed = core.CallStArray[Command.CallStNr].calling_dev;
                        if (core.CallStArray[Command.CallStNr].dir_zone.StartsWith("INC"))
                        {
                            if (core.CallStArray[Command.CallStNr].answ_ext == null)
                            {
                                if (core.CallStArray[Command.CallStNr].called_dev == null) return;
                                Command.dialed = core.CallStArray[Command.CallStNr].called_dev;
                            }
                            else Command.dialed = core.CallStArray[Command.CallStNr].answ_ext;
                        }
                        break;

                    // Same target choice as ConferenceCall, including the early return without
                    // sending.
                    case ComState.CommandsTypes.CmdsType.RedirectCall:
                        Command.dialed = core.CallStArray[Command.CallStNr].calling_dev;
                        if (core.CallStArray[Command.CallStNr].dir_zone.StartsWith("INC"))
                        {
                            if (core.CallStArray[Command.CallStNr].answ_ext == null)
                            {
                                if (core.CallStArray[Command.CallStNr].called_dev == null) return;
                                Command.dialed = core.CallStArray[Command.CallStNr].called_dev;
                            }
                            else Command.dialed = core.CallStArray[Command.CallStNr].answ_ext;
                        }
                        break;

                    // Copies the connection chosen for clearing into shortConnectionID and sends
                    // the request as Releasecall.
                    case ComState.CommandsTypes.CmdsType.ClearConnection:
                        Command.shortConnectionID = core.CallStArray[Command.CallStNr].ConnectionToClear;
                        Command.Command = ComState.CommandsTypes.CmdsType.Releasecall;
                        break;

                    case ComState.CommandsTypes.CmdsType.MakeCall: break;
                    case ComState.CommandsTypes.CmdsType.CallBack: break;
                    case ComState.CommandsTypes.CmdsType.Managed_Barge: break;
                    case ComState.CommandsTypes.CmdsType.NetCG: break;
                    case ComState.CommandsTypes.CmdsType.Call_Hold: break;
                    case ComState.CommandsTypes.CmdsType.Join: break;


                    default: break;
                }
                // The command object, after the changes above, travels serialized as the
                // ReqCommand text.
                string c = LaNet.Serialization.BinaryObjectSerialization.Serialization(Command);
                MessToSend.AddNode("InfoElement", null, "ReqCommand", null, c);
            }
            // For DB_EDIT_REQ the command fields are mapped onto CLI_* nodes instead of being
            // serialized. Each monitoring and modify command listed below goes through
            // LogicCommandMessageBuilder.
            if (Command.CmdCat == ComState.CommandsTypes.CmdCategory.ServerCMDS)
            {
                if (Command.Command == ComState.CommandsTypes.CmdsType.DB_EDIT_REQ)
                {
                    MessToSend.xmlBaseMess(ClientID, "DB_EDIT_REQ", Command.Command.ToString(), empty, empty, 0, "", -1);
                    MessToSend.AddNode("InfoElement", null, "CLI_Object", null, Command.Arg03);
                    MessToSend.AddNode("InfoElement", null, "CLI_Target", null, Command.dialed);
                    MessToSend.AddNode("InfoElement", null, "CLI_StartTime", null, Command.Arg01);
                    MessToSend.AddNode("InfoElement", null, "CLI_Duration", null, Command.Arg02);
                    // false.ToString() gives "False", so RouteIsMask always carries that text.
                    MessToSend.AddNode("InfoElement", null, "RouteIsMask", null, false.ToString());
                }
                if (Command.Command == ComState.CommandsTypes.CmdsType.START_MON_SERVICE) LogicCommandMessageBuilder(ClientID, Command);
                if (Command.Command == ComState.CommandsTypes.CmdsType.STOP_MON_SERVICE) LogicCommandMessageBuilder(ClientID, Command);
                if (Command.Command == ComState.CommandsTypes.CmdsType.START_AGENT_MON) LogicCommandMessageBuilder(ClientID, Command);
                if (Command.Command == ComState.CommandsTypes.CmdsType.STOP_AGENT_MON) LogicCommandMessageBuilder(ClientID, Command);
                if (Command.Command == ComState.CommandsTypes.CmdsType.START_SUPERVISOR_MON) LogicCommandMessageBuilder(ClientID, Command);
                if (Command.Command == ComState.CommandsTypes.CmdsType.STOP_SUPERVISOR_MON) LogicCommandMessageBuilder(ClientID, Command);
                if (Command.Command == ComState.CommandsTypes.CmdsType.START_QUEUE_MON) LogicCommandMessageBuilder(ClientID, Command);
                if (Command.Command == ComState.CommandsTypes.CmdsType.STOP_QUEUE_MON) LogicCommandMessageBuilder(ClientID, Command);
                if (Command.Command == ComState.CommandsTypes.CmdsType.MODIFY_EXT_SERVICE) LogicCommandMessageBuilder(ClientID, Command);
                if (Command.Command == ComState.CommandsTypes.CmdsType.MODIFY_EXT_QUEUES) LogicCommandMessageBuilder(ClientID, Command);
            }
            // Button commands are serialized as they are, whatever their command type.
            if (Command.CmdCat == ComState.CommandsTypes.CmdCategory.From_Buttons) LogicCommandMessageBuilder(ClientID, Command);
            // Reached on every path except the two early returns above.
            tcpClient.Send(MessToSend.message.OuterXml, false, false);
        }

        /// <summary>
        /// Serializes the command before writing the header, then adds it as ReqCommand, so the
        /// message holds the command exactly as passed in.
        /// </summary>
        private static void LogicCommandMessageBuilder (string ClientID, ComState.CommandState Command)
        {
            string c = LaNet.Serialization.BinaryObjectSerialization.Serialization(Command);
            MessToSend.xmlBaseMess(ClientID, "CALL_SERVICE", Command.Command.ToString(), empty, empty, 0, "", -1);
            MessToSend.AddNode("InfoElement", null, "ReqCommand", null, c);
        }

        /// <summary>
        /// Chooses between answering and a directed pickup. settings.groups is split on ':' and
        /// each entry is compared with the alerting device of the selected call. A match turns the
        /// command into Answer; otherwise it becomes Pickup_direct with Arg01 "*41" and the
        /// alerting device as the dial target. Example: groups "600:601" and alerting_dev "601"
        /// give Answer.
        /// </summary>
        private static void PickUp(ComState.CommandState Command)
        {
            var Alert = false;
            var Groups = core.settings.groups.Split(':').ToList();
            foreach (string G in Groups)
            {
                if (core.CallStArray[Command.CallStNr].alerting_dev == G)
                {
                    Alert = true;
                    // Stops at the first match; later entries cannot change the outcome.
                    break;
                }
             }
            if (Alert)
            {
                Command.Command = ComState.CommandsTypes.CmdsType.Answer;
            }
            else
            {
                Command.Command = ComState.CommandsTypes.CmdsType.Pickup_direct;
                Command.Arg01 = "*41";
                Command.dialed = core.CallStArray[Command.CallStNr].alerting_dev;
            }
            // Both outcomes take strCurrentConnection, not the short connection ID used by Answer
            // in Command_Execute.
            Command.ConnectionID = core.CallStArray[Command.CallStNr].strCurrentConnection;

        }
    }
}
