using System;
using System.Xml;
using CommonTypes;
using LaNet.Serialization;
using LaNet.XmlUtils;

namespace CallView.FORMS.SMS
{
    /// <summary>
    /// Builds the SMS commands for the server and hands its acknowledgements to the SMS windows.
    /// A command goes out as SMS/COMMAND = SMS_COMMAND with SMS_COMMAND/VALUE = the serialised
    /// SMS_Command, the same form in which the server's acknowledgement comes back.
    /// </summary>
    public class SMS_Controller
    {
        public Events events;

        public SMS_Controller(CallViewForm callView)
        {
            events = new Events(callView, this);
        }

        /// <summary>
        /// One message typed in a window; the window's ID goes with it, so the reply finds that window.
        /// </summary>
        public void SetupSingleSMS(string phone, string text, Guid originator)
        {
            SetupSingleSMS(new Sms() { Phone = phone, Text = text, Originator = originator.ToString() });
        }

        public void SetupSingleSMS(Sms sms)
        {
            SMS_Command command = new SMS_Command() { Command = "SEND_SMS", sms = sms };
            XmlDocument doc = xmlBuilder.SetupBaseDoc("SMS");
            xmlBuilder.AddNode(doc, "SMS", null, null, null, "COMMAND", null, null, "SMS_COMMAND");
            xmlBuilder.AddNode(doc, "SMS_COMMAND", null, null, null, "VALUE", null, null, BinaryObjectSerialization.Serialization(command));
            events.On_Send_SMS_CommandEvent(doc);
        }

        /// <summary>
        /// The server's status is a resource key; the window shows its text.
        /// </summary>
        public void CommandAck_Received(SMS_Command smsCommandAck)
        {
            if (smsCommandAck.sms != null)
                smsCommandAck.sms.SmsCurrentState = smsCommandAck.Status;
            events.On_Server_SMS_ReplyEvent(smsCommandAck.Status, smsCommandAck.sms, smsCommandAck.dbID);
        }
    }
}
