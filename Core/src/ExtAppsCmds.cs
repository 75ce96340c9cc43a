/*
 * Sends an external application's command unchanged: a CALL_SERVICE message named after the
 * command and holding the serialized command as ReqCommand. It is passed to the client's xmlSend
 * as an XmlDocument rather than as text.
 */
using LaNet.Serialization;
using LaNet.TCP;
using LaNet.XmlUtils;
using ComState;

namespace Core
{
    internal class ExtAppsCmds
    {
        private static xmlBuilder MessToSend;
        private static byte[] empty = { 0, 255, 0, 255, 0 };

        public static void Command_Execute(CarmonaAppsSyncClient tcpClient, string ClientID, CommandState Command)
        {
            MessToSend = new xmlBuilder();
            MessToSend.xmlBaseMess(ClientID, "CALL_SERVICE", Command.Command.ToString(), empty, empty, 0, "", -1);
            string c = BinaryObjectSerialization.Serialization(Command);
            MessToSend.AddNode("InfoElement", null, "ReqCommand", null, c);

            tcpClient.xmlSend(MessToSend.message);
        }
    }
}
