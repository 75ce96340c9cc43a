/*
 * Routes server notification messages by their COMMAND text. MOL_UPDATE messages are dispatched on
 * their updateKind. Each kind applies the change through UpdatePbxParameters, and for some kinds
 * the core is told through a NotificationArgument. Any other command passes through without
 * effect.
 */
using System;
using System.Xml;
using LaNet.Settings.Updates;
using LaNet.XmlUtils;

namespace Core {
	/// <summary>
	/// Carries the details of an applied update to the core's notification event. Only the
	/// properties relevant to the UpdateKind are filled.
	/// </summary>
	public class NotificationArgument {

		public UpdateKinds UpdateKind { get; set; }

		public string group { get; set; }

		public DeviceCategory pDeviceCategory { get; set; }

		public string groupMembers { get; set; }

		public string agent { get; set; }

		public string agentGroups { get; set; }

		public string NewName { get; set; }

		public string ActiveDeviceContainer { get; set; }

		public int ActiveDevice { get; set; }
	}

	public class NotificationProcessor {

		private Core core;
		private Settings settings;

		public NotificationProcessor(Core core) {
			this.core = core;
			settings = core.settings;
		}

		public void Process(xmlParser MessReceived) {
			if (MessReceived.clientID == core.socketID) {
			}
		}

		/// <summary>
		/// The same node name is looked up again for each field, so a field repeated in the message
		/// gives the same value each time.
		/// </summary>
		public void Process(XmlDocument doc) {
			switch (xmlParser.FindNode(doc, "COMMAND", null, null, null, null, null)) {
				case "MOL_UPDATE":
					// Enum.Parse throws ArgumentException when updateKind is missing or does not
					// name an UpdateKinds member.
					switch ((UpdateKinds) Enum.Parse(typeof (UpdateKinds), xmlParser.FindNode(doc, "updateKind", null, null, null, null, null))) {
						case UpdateKinds.SaveNamesSettingsForDevice: {
							// Group membership changes are applied without raising a notification.
							UpdatePbxParameters.UpdateGroupMembers(
								xmlParser.FindNode(doc, "agent", null, null, null, null, null),
								xmlParser.FindNode(doc, "agentGroups", null, null, null, null, null),
								xmlParser.FindNode(doc, "group", null, null, null, null, null),
								xmlParser.FindNode(doc, "memberList", null, null, null, null, null)
							);

							break;
						}
						case UpdateKinds.UpdateName: {
							UpdatePbxParameters.ChangeName(xmlParser.FindNode(doc, "agent", null, null, null, null, null), xmlParser.FindNode(doc, "newName", null, null, null, null, null));
							// The agent, new name and device category are read again from the
							// document to fill the argument passed to listeners.
							core.On_EvtNotificationReceived(new NotificationArgument {
								UpdateKind = UpdateKinds.UpdateName,
								agent = xmlParser.FindNode(doc, "agent", null, null, null, null, null),
								NewName = xmlParser.FindNode(doc, "newName", null, null, null, null, null),
								pDeviceCategory = UpdatePbxParameters.FindCategoryByString(xmlParser.FindNode(doc, "devCategory", null, null, null, null, null))
							});
							break;
						}
						case UpdateKinds.ChangeActiveDevice: {
							// A missing ActiveDevice converts to 0. Listeners are notified only
							// when ActiveDeviceChanged reports a change.
							if (UpdatePbxParameters.ActiveDeviceChanged(xmlParser.FindNode(doc, "ActiveDeviceContainer", null, null, null, null, null),
								Convert.ToInt16(xmlParser.FindNode(doc, "ActiveDevice", null, null, null, null, null)))) {
								core.On_EvtNotificationReceived(new NotificationArgument {
									UpdateKind = UpdateKinds.ChangeActiveDevice,
									ActiveDevice = Convert.ToInt16(xmlParser.FindNode(doc, "ActiveDevice", null, null, null, null, null))
								});
							}
							break;
						}
					}
					break;
				// These commands are accepted here with no action.
				case "LOGIN_APPROVED":
					break;
				case "CLIENT_LEFT_US":
					break;
			}
		}
	}
}
