using System;
using System.Threading;
using System.Xml;
using LaNet.PROTOCOL;
using LaNet.Serialization;
using LaNet.TCP;
using LaNet.XmlUtils;

namespace Core
{
    /// <summary>
    /// Owns the connection to the telephony server at gd.serverIP:gd.serverPort. Connect raises
    /// connectionAccepted and then sends the login (LOGIN/COMMAND = LOGIN_REQUEST with
    /// LOGIN_REQUEST/VALUE = the serialised gd); the reply goes to messageReceiver. A heartbeat goes
    /// out every settings.HeartBeatingTime seconds. Until the UI sets stepsToDie to -1, each
    /// heartbeat counts it down, and at 0 the connection is closed, because the client never came up.
    /// </summary>
    public class ConnectionController
    {
        private Core core;
        private GeneralData gd;
        private CarmonaAppsSyncClient tcpClient;
        private Timer heartbeatTimer;

        public MessageReceiver messageReceiver;
        public RequestTransmitter requestTransmitter;
        public int stepsToDie = 10;

        public event ConnectionStateChangedHandler ConnectionStateChangedEvent;
        public void On_ConnectionStateChangedEvent(ConnectionStates status)
        {
            ConnectionStateChangedEvent?.Invoke(status);
        }

        public event ConnectionControllerDisposed ConnectionControllerDisposedEvent;

        public ConnectionController(Core core, GeneralData gd)
        {
            this.core = core;
            this.gd = gd;
            tcpClient = new CarmonaAppsSyncClient();
            messageReceiver = new MessageReceiver(core, this, gd);
            requestTransmitter = new RequestTransmitter(tcpClient, core);
            tcpClient.MessageReceived += messageReceiver.Receive;
            tcpClient.Disconnected += TcpClient_Disconnected;
        }

        /// <summary>
        /// A server that cannot be reached is reported to Core as a rejected connection, with the
        /// cause "ConnectionRefused" followed by the address on the next line.
        /// </summary>
        public bool Connect()
        {
            if (!tcpClient.Connect(gd.serverIP, Convert.ToInt32(gd.serverPort)))
            {
                core.On_ConnectionRejectedEvent("ConnectionRefused\r\n" + gd.serverIP + ":" + gd.serverPort);
                return false;
            }

            // Accepted is raised first, so the login result handler is attached before the reply.
            On_ConnectionStateChangedEvent(ConnectionStates.connectionAccepted);
            Send("LOGIN", "LOGIN_REQUEST", BinaryObjectSerialization.Serialization(gd));

            int period = core.settings.HeartBeatingTime * 1000;
            heartbeatTimer = new Timer(HeartbeatCallback, null, period, period);
            return true;
        }

        private void HeartbeatCallback(object state)
        {
            Send("HEARTBEAT", "HEARTBEAT", null);
            if (stepsToDie > 0 && --stepsToDie == 0) SayByeAndDisconnect();
        }

        /// <summary>
        /// A document of the form category/COMMAND = command, with command/VALUE = value when given.
        /// </summary>
        private void Send(string category, string command, string value)
        {
            XmlDocument doc = xmlBuilder.SetupBaseDoc(category);
            xmlBuilder.AddNode(doc, category, null, null, null, "COMMAND", null, null, command);
            if (value != null) xmlBuilder.AddNode(doc, command, null, null, null, "VALUE", null, null, value);
            tcpClient.Send(doc.OuterXml, false, true);
        }

        /// <summary>
        /// Tells the server this client is leaving (LOGOUT/COMMAND = BYE), then closes.
        /// </summary>
        public void SayByeAndDisconnect()
        {
            Send("LOGOUT", "BYE", null);
            Close();
        }

        public void Close()
        {
            heartbeatTimer?.Dispose();
            tcpClient.Close();
            On_ConnectionStateChangedEvent(ConnectionStates.disconnected);
            ConnectionControllerDisposedEvent?.Invoke();
        }

        /// <summary>
        /// The server ended this session (LOGIN/COMMAND = CLOSE); its socket close that follows is
        /// not reported again.
        /// </summary>
        public void ClosedByServer()
        {
            heartbeatTimer?.Dispose();
            tcpClient.Close();
            On_ConnectionStateChangedEvent(ConnectionStates.closedByServer);
        }

        private void TcpClient_Disconnected()
        {
            heartbeatTimer?.Dispose();
            On_ConnectionStateChangedEvent(ConnectionStates.serverClosed);
        }
    }
}
