using System;
using System.Xml;
using LaNet.Log;
using LaNet.PROTOCOL;
using LaNet.Serialization;
using LaNet.XmlUtils;

namespace Core
{
    /// <summary>
    /// Hands each message from the server to its processor by message/category (by the root
    /// element's name for a document without one, as the chat documents are). A message whose
    /// processing fails is logged to errorLog.txt and reported as specifiedError.
    /// </summary>
    public class MessageReceiver
    {
        private Core core;
        private ConnectionController controller;
        private GeneralData gd;

        public event LoginResultHandler LoginResultEvent;

        public MessageReceiver(Core core, ConnectionController controller, GeneralData gd)
        {
            this.core = core;
            this.controller = controller;
            this.gd = gd;
        }

        public void Receive(string message)
        {
            try
            {
                xmlParser messReceived = new xmlParser(message);
                XmlDocument doc = messReceived.clientMessage;
                switch (messReceived.category ?? doc.DocumentElement.Name)
                {
                    case "LOGIN":
                        switch (xmlParser.FindNode(doc, "COMMAND", null, null, null, null, null))
                        {
                            case "LOGIN_RESULT":
                                LoginResultReceived(xmlParser.FindNode(doc, "LOGIN_RESULT", null, null, "VALUE", null, null));
                                break;
                            case "CLOSE":
                                controller.ClosedByServer();
                                break;
                        }
                        break;
                    case "LICENSE": core.On_LicenseDataReceivedEvent(doc); break;
                    case "SETTINGS": core.settingsMessProcessor.Process(messReceived); break;
                    case "CALL_EVENT": core.callMessProcessor.Process(messReceived); break;
                    case "CALL_SERVICE_ACK": core.ackMessProcessor.Process(messReceived); break;
                    case "LOGIC": core.logicMaintenanceProcessor.Process(messReceived); break;
                    case "CDR": core.cdrProcessor.Process(messReceived); break;
                    case "NOTIFICATION": core.notificationProcessor.Process(doc); break;
                    case "HEARTBEAT": core.heartbeatProcessor.Process(doc); break;
                    case "SMS": core.smsProcessor.Process(doc); break;
                    case "CHAT": core.chatProcessor.Process(doc); break;
                }
            }
            catch (Exception ex)
            {
                LogUtils.WriteErrLog(ex, "message from the server not processed.", true, "errorLog.txt");
                controller.On_ConnectionStateChangedEvent(ConnectionStates.specifiedError);
            }
        }

        /// <summary>
        /// The server returns the login data with the result set; the result is copied into the
        /// controller's gd, which is core.gd, so the request fields stay as the client sent them.
        /// </summary>
        private void LoginResultReceived(string value)
        {
            object tmp = null;
            BinaryObjectSerialization.Deserialization(value, ref tmp);
            GeneralData result = (GeneralData)tmp;

            gd.startJob = result.startJob;
            gd.myConnectionName = result.myConnectionName;
            gd.localEndpoint = result.localEndpoint;
            gd.dbID = result.dbID;
            gd.clientNick = result.clientNick;
            gd.rejectCause = result.rejectCause;

            LoginResultEvent?.Invoke(gd);
        }
    }
}
