/*
 * Builds a CALL_SERVICE message for a dialer command and sends it at once, with the command
 * serialized into a ReqCommand node. The device is set to the user's own extension first. Only
 * Answer gets extra data; every other command passes through with its fields as received.
 */
namespace Core
{
    public static class DialerCmds
    {
        private static LaNet.XmlUtils.xmlBuilder MessToSend;
        private static byte[] empty = { 0, 255, 0, 255, 0 };

        public static void Command_Execute(Core core, LaNet.TCP.CarmonaAppsSyncClient tcpClient, string ClientID, ComState.CommandState Command)
        {
            MessToSend = new LaNet.XmlUtils.xmlBuilder();
            MessToSend.xmlBaseMess(ClientID, "CALL_SERVICE", Command.Command.ToString(), empty, empty, 0, "", -1);
            // Overwrites any device the caller set, including the default that ProcessCommand
            // fills in.
            Command.device = core.settings.myExt;
            switch (Command.Command)
            {
                case ComState.CommandsTypes.CmdsType.Answer:
                    // Unlike the call-view path, Answer here uses the entry's strCurrentConnection
                    // rather than its short connection ID.
                    Command.ConnectionID = core.CallStArray[Command.CallStNr].strCurrentConnection;
                    break;

                // Assigns the value the command already has, so the message is unchanged; NetCG
                // below does the same.
                case ComState.CommandsTypes.CmdsType.Managed_Barge:
                    Command.Command = ComState.CommandsTypes.CmdsType.Managed_Barge;
                    break;

                case ComState.CommandsTypes.CmdsType.NetCG:
                    Command.Command = ComState.CommandsTypes.CmdsType.NetCG;
                    break;

                case ComState.CommandsTypes.CmdsType.Conference: break;
                case ComState.CommandsTypes.CmdsType.Pickup: break;
                case ComState.CommandsTypes.CmdsType.Releasecall: break;
                case ComState.CommandsTypes.CmdsType.WebNumDiscover: break;
                case ComState.CommandsTypes.CmdsType.Call_Hold: break;
                case ComState.CommandsTypes.CmdsType.Join: break;
                case ComState.CommandsTypes.CmdsType.ConferenceCall: break;
                case ComState.CommandsTypes.CmdsType.RedirectCall: break;

            }
            string c = LaNet.Serialization.BinaryObjectSerialization.Serialization(Command);
            MessToSend.AddNode("InfoElement", null, "ReqCommand", null, c);
            tcpClient.Send(MessToSend.message.OuterXml, false, false);
        }
    }
}
