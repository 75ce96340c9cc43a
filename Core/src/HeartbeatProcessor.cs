/*
 * Handles a heartbeat acknowledgement. It records how far the local clock is from the server time
 * in the message, then reports that server time to the core.
 */
using System;
using System.Xml;
using LaNet.Utilits;
using LaNet.XmlUtils;

namespace Core {
	public class HeartbeatProcessor {
		private Core core;
		private Settings settings;

		public HeartbeatProcessor(Core core) {
			this.core = core;
			settings = core.settings;
		}

		public void Process(XmlDocument messReceived) {
			var serverTimeHex = xmlParser.FindNode(messReceived, "HEARTBEAT_ACK", null, null, "SERVER_TIME_HEX", null, null);
			var serverTime = DateConverter.ConvertFromHexString(serverTimeHex);
			// A positive delta means the local clock is ahead. For example, local 10:00:05 against
			// server 10:00:00 gives 5 seconds.
			core.timeDelta = DateTime.Now - serverTime;
			// The default string form has no fractional seconds, so the round trip passes a server
			// time truncated to whole seconds.
			core.On_EvtHeartbeat(DateTime.Parse(serverTime.ToString()));
		}
	}
}
