/*
 * Wraps a command unchanged in a CALL_SERVICE message named after its command type, adds the
 * serialized command as ReqCommand, and sends it as XML text.
 */
namespace Core
{
    internal class DssCmds
    {
        private static LaNet.XmlUtils.xmlBuilder MessToSend;
        private static byte[] empty = { 0, 255, 0, 255, 0 };

        public static void Command_Execute(LaNet.TCP.CarmonaAppsSyncClient tcpClient, string ClientID, ComState.CommandState Command)
        {
            MessToSend = new LaNet.XmlUtils.xmlBuilder();
            MessToSend.xmlBaseMess(ClientID, "CALL_SERVICE", Command.Command.ToString(), empty, empty, 0, "", -1);
            string c = LaNet.Serialization.BinaryObjectSerialization.Serialization(Command);
            MessToSend.AddNode("InfoElement", null, "ReqCommand", null, c);
            tcpClient.Send(MessToSend.message.OuterXml, false, false);
        }
    }
}
