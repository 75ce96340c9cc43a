/*
 * Decodes a chat command from the message's COMMAND/VALUE nodes by binary deserialization and
 * hands it to the core's chat event.
 */
using System.Xml;
using LaChat.Commands;
using LaNet.Serialization;
using LaNet.XmlUtils;

namespace Core {
	public class ChatProcessor {

		private Core core;

		public ChatProcessor(Core core) {
			this.core = core;
		}

		public void Process(XmlDocument doc) {
			var command = xmlParser.FindNode(doc, "COMMAND", null, null, null, null, null);
			var value = xmlParser.FindNode(doc, command, null, null, "VALUE", null, null);

			object tmp = null;
			// The VALUE text holds a binary-serialized ChatCommand. The cast throws if the decoded
			// object is of another type.
			BinaryObjectSerialization.Deserialization(value, ref tmp);
			core.On_ChatCommandReceivedEvent((ChatCommand) tmp);
		}
	}
}
