/*
 * Holds the SMS events and connects them to the core when constructed. The constructor stores the
 * form and the controller, then SetupHandlers routes Send_SMS_CommandEvent to the core's send
 * method and the core's command-ack event to the controller. Each On_ method raises its event and
 * does nothing when no handler is attached.
 */
using System.Xml;

namespace CallView.FORMS.SMS
{
    public class Events
    {
        private CallViewForm callView;
        private SMS_Controller smsController;

        public event Send_SMS_Commands Send_SMS_CommandEvent;
        public void On_Send_SMS_CommandEvent(XmlDocument doc)
        {
            if (Send_SMS_CommandEvent != null)
                Send_SMS_CommandEvent(doc);
        }

        public event Server_SMS_Replies Server_SMS_ReplyEvent;
        public void On_Server_SMS_ReplyEvent(string status, CommonTypes.Sms sms, long dbID)
        {
            if (Server_SMS_ReplyEvent != null)
                Server_SMS_ReplyEvent(status, sms, dbID);
        }

        public Events(CallViewForm callView, SMS_Controller smsController)
        {
            this.callView = callView;
            this.smsController = smsController;
            SetupHandlers();
        }

        private void SetupHandlers()
        {
            // callView and smsController must already be assigned when this runs, because both are
            // dereferenced here.
            Send_SMS_CommandEvent += new Send_SMS_Commands(callView.core.SendSMSControlCommand);
            callView.core.SMS_CommandAckReceivedEvent += new Core.SMS_CommandAckReceived(smsController.CommandAck_Received);
        }

        private void RemoveHandlers()
        {
            Send_SMS_CommandEvent -= new Send_SMS_Commands(callView.core.SendSMSControlCommand);
        }
    }
}
