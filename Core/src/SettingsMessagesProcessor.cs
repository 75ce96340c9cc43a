/*
 * Applies the settings messages the server sends after login. Each command writes its part into
 * the core's settings or the shared static lists, such as user settings, rights, device lists,
 * speed dial, evaluations and IVR extensions. The EvtServerSentSettings event is raised once per
 * instance. It fires either when a FIELDS_MAP message arrives or, if no fields map has been stored
 * 1.5 seconds after a DEVICELIST, from a timer callback. Because of this, DEVICELIST and
 * FIELDS_MAP together decide when listeners learn that settings are ready.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using CSTAHandler.KmeSpecificPrivateData.KmeServices;
using CSTAHandler.KmeSpecificPrivateData.KmeSystemData;
using LaNet.Contact;
using LaNet.Serialization;
using LaNet.XmlUtils;

namespace Core {

	public class SettingsMessagesProcessor {
        /// <summary>
        /// One-shot timer started by DEVICELIST. It gives FIELDS_MAP 1.5 seconds to arrive before
        /// the event is raised anyway.
        /// </summary>
        private Timer waitFieldsMapTimer;
		/// <summary>
		/// Guards On_EvtServerSentSettings so that listeners get the event once, whichever path
		/// reaches it first.
		/// </summary>
		private bool settingsSent;
		private Core core;

		public byte[] empty = { 0x00, 0xFF, 0x00, 0xFF, 0x00 };

		public SettingsMessagesProcessor(Core core) {
			this.core = core;
		}

		public void Process(xmlParser MessReceived) {
			switch (MessReceived.command) {
				// The main login reply. It marks the server online and copies the user, extension,
				// database and PBX parameters into the core.
				case "EXT":
					core.server_status = "ONLINE";
					MessReceived.ParseSettings();
					core.userDbID = MessReceived.UserID;
					core.user_name = MessReceived.UserName;
					core.settings.myExt = MessReceived.MyExt;
					core.settings.exts = MessReceived.Exts;
					core.settings.groups = MessReceived.Groups;
					core.settings.allowedExts = MessReceived.AllowedExts;
					core.settings.allowedGroups = MessReceived.AllowedGroups;

					core.settings.db_path = MessReceived.FindNode("Settings", null, null, "db_path", null, null);
					core.settings.dbNetPath = MessReceived.FindNode("Settings", null, null, "dbNetpath", null, null);
					core.settings.mainDbName = MessReceived.FindNode("Settings", null, null, "mainDbName", null, null);
					core.settings.calllsDbName = MessReceived.FindNode("Settings", null, null, "callsDbName", null, null);

					core.settings.pg_ip = MessReceived.FindNode("Settings", null, null, "pgip", null, null);
					// A missing port converts to 0. A value outside the short range throws
					// OverflowException.
					core.settings.pg_port = Convert.ToInt16(MessReceived.FindNode("Settings", null, null, "pgport", null, null));
					core.settings.pg_login = MessReceived.FindNode("Settings", null, null, "pglogin", null, null);
					core.settings.pg_psw = MessReceived.FindNode("Settings", null, null, "pgpsw", null, null);

					core.settings.coAccess = MessReceived.FindNode("Settings", null, null, "co_access", null, null);

					Core.pgDateTimeFormat = MessReceived.FindNode("Settings", null, null, "pgDateTimeFormat", null, null);

					Core.ContactCenterID = MessReceived.FindNode("Settings", null, null, "pbxID", null, null);
					// Strips '.', ':' and '-' from the PBX id and appends the last login. For
					// example, "ab-c.d:1" with login "x" gives "abcd1x".
					Core.ContactCenterDssFileName = Core.ContactCenterID.Replace(".", "").Replace(":", "").Replace("-", "") + core.settings.lastLogin;
					Core.PbxModel = MessReceived.FindNode("Settings", null, null, "pbxModel", null, null);

					var serverCultureInfoStr = MessReceived.FindNode("Settings", null, null, "servercultureinfo", null, null);

					// Keeps only the major number: "5.2.1" gives 5. A missing serverVersion throws
					// a NullReferenceException here.
					core.settings.ServerVersion = Convert.ToInt16((MessReceived.FindNode("Settings", null, null, "serverVersion", null, null).Split(new char[] { '.' })[0]));

					// The culture is replaced only when the server sent one, so otherwise any
					// earlier value stays.
					if (!string.IsNullOrEmpty(serverCultureInfoStr)) {
						object tmpCultureInfo = new object();
						BinaryObjectSerialization.Deserialization(serverCultureInfoStr, ref tmpCultureInfo);
						Core.serverCultureInfo = (CultureInfo) tmpCultureInfo;
					}

					// Reads the user settings and then builds the rights table from the same
					// message.
					GetOtherSettings(MessReceived);

					GetUserRights(MessReceived);
					break;
				// Replaces the class-of-service list with the inner text of each child of ext_cos.
				case "EXTCoS":
					if (MessReceived.FindNode("InfoElement", null, null, "ext_cos", null, null) != null) {
						Core.myCosSetts.Clear();
						foreach (XmlElement _currentChild in MessReceived.clientMessage.SelectSingleNode("//InfoElement/ext_cos")) {
							Core.myCosSetts.Add(_currentChild.InnerText);
						}
					}
					break;
				// Rebuilds the device list from XML. Each device becomes a 10-element array with
				// index 0 left null and DN, category, state, name, usedForCLI, mcr, agent,
				// agentGroups and agentsInGroup at indexes 1 to 9.
				case "DEVICES_LIST":
					if (MessReceived.FindNode("InfoElement", null, null, "device_list", null, null) != null) {

						Core.pbx_dss_parms_list.Clear();

						foreach (XmlElement _currentChild in MessReceived.clientMessage.SelectSingleNode("//InfoElement/device_list")) {
							// A new array for each device keeps list entries from sharing one
							// array, because core.dss_parms is reused for every device.
							core.dss_parms = new string[10];

							core.dss_parms[1] = MessReceived.FindNode(_currentChild.Name, null, null, "DN", null, null);
							core.dss_parms[2] = MessReceived.FindNode(_currentChild.Name, null, null, "category", null, null);
							core.dss_parms[3] = MessReceived.FindNode(_currentChild.Name, null, null, "state", null, null);
							core.dss_parms[4] = MessReceived.FindNode(_currentChild.Name, null, null, "Name", null, null);
							core.dss_parms[5] = MessReceived.FindNode(_currentChild.Name, null, null, "usedForCLI", null, null);
							core.dss_parms[6] = MessReceived.FindNode(_currentChild.Name, null, null, "mcr", null, null);
							core.dss_parms[7] = MessReceived.FindNode(_currentChild.Name, null, null, "agent", null, null);
							core.dss_parms[8] = MessReceived.FindNode(_currentChild.Name, null, null, "agentGroups", null, null);
							core.dss_parms[9] = MessReceived.FindNode(_currentChild.Name, null, null, "agentsInGroup", null, null);

							Core.pbx_dss_parms_list.Add(core.dss_parms);
						}
					}
					break;
				// Replaces the device list with a binary-serialized List of string arrays. If the
				// object is of another type, the as cast yields null and AddRange throws
				// ArgumentNullException.
				case "DEVICELIST":

					object tmpDeviceList = new object();
					BinaryObjectSerialization.Deserialization(MessReceived.FindNode("InfoElement", null, null, "deviceList", null, null), ref tmpDeviceList);
					Core.pbx_dss_parms_list.Clear();
					Core.pbx_dss_parms_list.AddRange(tmpDeviceList as List<string[]>);

					// The port type is worked out from the list just loaded, so this call must
					// come after AddRange.
					SetMyPortType();
                    // Fires once after 1500 ms with no repeat. A FIELDS_MAP that stores a map
                    // first disposes it.
                    waitFieldsMapTimer = new Timer(WaitFieldsMapCallback, null, 1500, Timeout.Infinite);

                    break;

				case "SYSTEM_SPEED_DIALING":
					// Speed dial is rebuilt from scratch as SpeedDialContact copies of the decoded
					// contacts.
					Core.speedDial = new List<SpeedDialContact>();
					object tmpSystemSpeedDialing = new object();
					BinaryObjectSerialization.Deserialization(MessReceived.FindNode("InfoElement", null, null, "systemspeeddialing", null, null), ref tmpSystemSpeedDialing);
					List<SimplifiedContact> systemSpeedDialing = tmpSystemSpeedDialing as List<SimplifiedContact>;
					foreach (SimplifiedContact spc in systemSpeedDialing) {
						Core.speedDial.Add(new SpeedDialContact {
							ContactPhone = spc.ContactPhone,
							ContactName = spc.ContactName,
							SerialNumber = spc.SerialNumber
						});
					}
					systemSpeedDialing = null;
					break;

				case "SYSTEM_EVALUATIONS":
					object tmpObj = new object();
					// A decoding or cast failure is ignored and leaves the previous
					// Core.evaluations in place.
					try {
						BinaryObjectSerialization.Deserialization(MessReceived.FindNode("InfoElement", null, null, "evaluation_marks_datatable64", null, null), ref tmpObj);
						Core.evaluations = (DataTable) tmpObj;
					} catch { }
					if (Core.evaluations != null) {
						// Sorting the default view and copying it with ToTable stores the rows
						// ordered by id ascending. The sorted table then updates the resource
						// dictionary.
						Core.evaluations.DefaultView.Sort = "id asc";
						Core.evaluations = Core.evaluations.DefaultView.ToTable();
						new UpdateDictionaryForEvaluations(Core.evaluations);
					}
					break;

				case "SIP_IVR_EXTS":
					object tmpIvrExts = new object();
					// A decoding or cast failure is ignored and keeps the earlier IVR extension
					// list.
					try {
						BinaryObjectSerialization.Deserialization(MessReceived.FindNode("InfoElement", null, null, "sip_ivr_exts64", null, null), ref tmpIvrExts);
						core.settings.CustomerCardSetts.IvrExts = (List<string>) tmpIvrExts;
					} catch { }
					break;

				// Only .xml files are handled. A bare file name is placed in the application base
				// directory. Only a file named fieldsmap.xml, in any letter case, is saved and
				// parsed into core.fieldsMap.
				case "FIELDS_MAP":
					string fileName = MessReceived.FindNode("FILE_NAME", null, null, null, null, null);
					switch (Path.GetExtension(fileName).ToLower()) {
						case ".xml":
							if (string.IsNullOrEmpty(Path.GetDirectoryName(fileName))) {
								fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
							}

							if (Path.GetFileName(fileName).ToLower() == "fieldsmap.xml") {

								XmlDocument doc = new XmlDocument();
								// LoadXml rejects malformed content before anything is written, so
								// a bad map throws without saving.
								doc.LoadXml(MessReceived.FindNode("FILE_CONTENT", null, null, null, null, null));
								doc.Save(fileName);

								core.fieldsMap = XDocument.Parse(MessReceived.FindNode("FILE_CONTENT", null, null, null, null, null));
                                if (core.fieldsMap != null)
                                {
                                    // The map has arrived, so the fallback timer is stopped before
                                    // it can fire.
                                    waitFieldsMapTimer?.Dispose();
                                }
							}

							break;
					}
					// Raised for every FIELDS_MAP message whatever its extension. settingsSent
					// keeps repeats from reaching listeners.
					On_EvtServerSentSettings();
					break;
			}
		}

        /// <summary>
        /// Timer callback that runs once. It disposes the timer and raises the settings event only
        /// if no fields map was stored in the meantime.
        /// </summary>
        private void WaitFieldsMapCallback(object sender)
        {
            waitFieldsMapTimer.Dispose();
            if (core.fieldsMap == null)
            {
                On_EvtServerSentSettings();

            }
        }
		
		/// <summary>
		/// Returns early unless "UserSettings" appears anywhere in the message XML. A value that
		/// does not convert throws, except for the two display flags wrapped at the end.
		/// </summary>
		private void GetOtherSettings(xmlParser MessReceived) {
			if (!MessReceived.clientMessage.OuterXml.Contains("UserSettings"))
				return;
			core.settings.showTime = Convert.ToDecimal(MessReceived.FindNode("UserSettings", null, null, "showtime", null, null));
			core.settings.trnsy = Convert.ToDecimal(MessReceived.FindNode("UserSettings", null, null, "windowtrcy", null, null));
			core.settings.click = Convert.ToBoolean(MessReceived.FindNode("UserSettings", null, null, "closebyclick", null, null));
			core.settings.dbl_click = Convert.ToBoolean(MessReceived.FindNode("UserSettings", null, null, "closebydoubleclick", null, null));
			core.settings.sh_int_calls = Convert.ToBoolean(MessReceived.FindNode("UserSettings", null, null, "showinternal", null, null));
			core.settings.sh_inc_calls = Convert.ToBoolean(MessReceived.FindNode("UserSettings", null, null, "showinc", null, null));
			core.settings.sh_oug_calls = Convert.ToBoolean(MessReceived.FindNode("UserSettings", null, null, "showout", null, null));
			core.settings.use_log = Convert.ToBoolean(MessReceived.FindNode("UserSettings", null, null, "uselog", null, null));
			core.settings.log_path = MessReceived.FindNode("UserSettings", null, null, "logpath", null, null);
			core.settings.use_sound = Convert.ToBoolean(MessReceived.FindNode("UserSettings", null, null, "soundoncall", null, null));
			core.settings.sound_path = MessReceived.FindNode("UserSettings", null, null, "soundpath", null, null);
			core.settings.ext_app = Convert.ToBoolean(MessReceived.FindNode("UserSettings", null, null, "runextapp", null, null));
			core.settings.ext_app_path = MessReceived.FindNode("UserSettings", null, null, "extapppath", null, null);
			core.settings.ext_app_delay = Convert.ToDecimal(MessReceived.FindNode("UserSettings", null, null, "runningdelay", null, null));
			core.settings.ext_app_on_evt = Convert.ToInt16(MessReceived.FindNode("UserSettings", null, null, "onevent", null, null));

			// Flags for which values go to the external application, in the order caller, callee,
			// DDI, CO line and other.
			core.settings.ext_app_parms[0] = Convert.ToBoolean(MessReceived.FindNode("UserSettings", null, null, "caller", null, null));
			core.settings.ext_app_parms[1] = Convert.ToBoolean(MessReceived.FindNode("UserSettings", null, null, "callee", null, null));
			core.settings.ext_app_parms[2] = Convert.ToBoolean(MessReceived.FindNode("UserSettings", null, null, "ddi", null, null));
			core.settings.ext_app_parms[3] = Convert.ToBoolean(MessReceived.FindNode("UserSettings", null, null, "co", null, null));
			core.settings.ext_app_parms[4] = Convert.ToBoolean(MessReceived.FindNode("UserSettings", null, null, "other", null, null));

			core.settings.ext_app_other_param = MessReceived.FindNode("UserSettings", null, null, "otherparm", null, null);

			core.settings.KeepHidden = Convert.ToBoolean(MessReceived.FindNode("UserSettings", null, null, "keephidden", null, null));
			core.settings.logoutOnExit = Convert.ToBoolean(MessReceived.FindNode("UserSettings", null, null, "logoutonexit", null, null));
			try {
				core.settings.ShowNamesOnly = Convert.ToBoolean(MessReceived.FindNode("UserSettings", null, null, "shownamesonly", null, null));
				core.settings.ShowNumbersAndNames = Convert.ToBoolean(MessReceived.FindNode("UserSettings", null, null, "showphonesandnames", null, null));
			} catch { }
		}

		/// <summary>
		/// Builds a one-row rights table. Each child of UserRigths except id and levelname becomes
		/// a column holding its boolean value, so &lt;canCall&gt;true&lt;/canCall&gt; gives column
		/// canCall with True. AcceptChanges marks the row unchanged. settings.Rigths ends up
		/// referring to the same table instance as Core.rights.
		/// </summary>
		private void GetUserRights(xmlParser MessReceived) {
			Core.rights = new DataTable();
			Core.rights.TableName = "Rigths";
			DataRow row = Core.rights.NewRow();
			Core.rights.Rows.Add(row);
			foreach (XmlElement _currentChild in MessReceived.clientMessage.SelectSingleNode("//UserRigths")) {
				string _columnName = _currentChild.Name;
				if (!(_columnName == "id" || _columnName == "levelname")) {
					Core.rights.Columns.Add(_columnName);
					row[_columnName] = Convert.ToBoolean(_currentChild.InnerText);
				}
			}
			Core.rights.AcceptChanges();
			core.settings.Rigths = new DataTable();
			core.settings.Rigths.TableName = "Rigths";
			core.settings.Rigths = Core.rights;
		}

		/// <summary>
		/// Finds the first station row whose DN (index 1) is this user's extension. For PBX models
		/// starting with "NSX", index 0 holds the serialized container info and the port type comes
		/// from index 9 through GetFromDN. For other models, index 9 is read directly as the
		/// numeric port type.
		/// </summary>
		private void SetMyPortType() {
			foreach (string[] dssRow in Core.pbx_dss_parms_list) {
				if (dssRow[2] == "station" && dssRow[1] == core.settings.myExt) {
					if (!string.IsNullOrEmpty(Core.PbxModel) && Core.PbxModel.StartsWith("NSX"))
					{
						if (!string.IsNullOrEmpty(dssRow[0])) {
							object tmpObj = new object();
							BinaryObjectSerialization.Deserialization(dssRow[0], ref tmpObj);
							Core.MyContainerInfo = tmpObj as KmeContainerInfo;
							Core.MyPortType = (CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType)GetFromDN.GetDevicePortTypeInt(dssRow[9]);
						}
					}
					else
					{
						Core.MyPortType = (CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType)Convert.ToInt16(dssRow[9]);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Matches a station by either its mcr (index 6) or its DN (index 1) and returns its port
		/// type field at index 9. Returns null when no station matches.
		/// </summary>
		private string GetActiveDevicePortType(string activeDevice) {
			foreach (string[] dssRow in Core.pbx_dss_parms_list) {
				if (dssRow[2] == "station") {
					if (dssRow[6] == activeDevice || dssRow[1] == activeDevice) {
						return dssRow[9];
					}
				}
			}

			return null;
		}


		public event SettingsReceived EvtServerSentSettings;

		/// <summary>
		/// Raises the event at most once per instance, whether it is called from FIELDS_MAP or from
		/// the timer callback.
		/// </summary>
		protected virtual void On_EvtServerSentSettings() {
			if (settingsSent) return;
			settingsSent = true;
			EvtServerSentSettings?.Invoke();
		}
	}
}
