/*
 * Handles an SMS acknowledgement. The name stored in the COMMAND node selects the tag whose VALUE
 * holds a serialized SMS_Command, which is deserialized and passed to Core's acknowledgement
 * handler.
 */
using CommonTypes;
using LaNet.Serialization;
using LaNet.XmlUtils;
using System.Xml;

namespace Core
{
    public class SMS_Processor
    {
        private Core core;
        public SMS_Processor(Core core)
        {
            this.core = core;
        }

        public void Process(XmlDocument doc)
        {
            string TagName = xmlParser.FindNode(doc, "COMMAND", null, null, null, null, null);
            string sCommand = xmlParser.FindNode(doc, TagName, null, null, "VALUE", null, null);
            object tmp = null;
            BinaryObjectSerialization.Deserialization(sCommand, ref tmp);
            core.On_SMS_CommandAckReceivedEvent((SMS_Command)tmp);
        }
    }
}
