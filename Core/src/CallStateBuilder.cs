/*
 * Builds the record for a new call. It claims the first free slot in the core's call table for the
 * call reference, then fills a CallState there from the status, the device numbers and InfoElement
 * fields of the received message. Build stores the core and its settings in static fields before
 * FreeRoomSearch runs, because the search reads them from those fields. A full table makes Build
 * return null and leaves the table as it was. Each record that is built also gets the next running
 * call number.
 */
namespace Core {
	using System;
	using System.Linq;
	using CIDLL;
	using LaNet.Utilits;

	public static class CallStateBuilder
	{
		/// <summary>
		/// Set again at the start of each Build call and shared by every caller of this static
		/// class.
		/// </summary>
		private static Settings settings;

		private static Core core;

		public static CIDLL.CallState Build(Core _core, string _status, string _dir_zone, string _called_dev, string _lastRedirDev, string _calling_dev, byte[] _call_ref, LaNet.XmlUtils.xmlParser _MessReceived) {
			core = _core;
			settings = core.settings;
			// Returns max_rows when no slot is free. For example, with max_rows 8 and all slots
			// taken, it returns 8 and Build takes the null branch.
			int _room = FreeRoomSearch(_call_ref);
			if (_room < settings.max_rows) {
				core.CallStArray[_room] = new CIDLL.CallState(_status, _room, _dir_zone, _calling_dev, _called_dev, _lastRedirDev, null, settings.myExt, settings.max_rows, _call_ref, _MessReceived, _MessReceived.FindNode("InfoElement", null, null, "CRM_Main_PropertyID", null, null));
				core.CallStArray[_room].strCurrentConnection = _MessReceived.FindNode("InfoElement", null, null, "current_connection", null, null);
				// Convert.ToBoolean turns a missing (null) field into false, and "True" or "False"
				// into the matching value. Any other text throws FormatException.
				core.CallStArray[_room].cliRouted = Convert.ToBoolean(_MessReceived.FindNode("InfoElement", null, null, "cliRouted", null, null));
				core.CallStArray[_room].monitorCorossRefID = _MessReceived.FindNode("InfoElement", null, null, "monitorCrossRefID", null, null);
				core.CallStArray[_room].ICD_mcr = _MessReceived.FindNode("InfoElement", null, null, "ICD_mcr", null, null);
				core.CallStArray[_room].ddi_number = _MessReceived.FindNode("InfoElement", null, null, "ddiNumber", null, null);
				// String concatenation treats a missing trunk as empty, so "12" plus null gives
				// "12".
				core.CallStArray[_room].co_line = _MessReceived.FindNode("InfoElement", null, null, "IncomingTrunk", null, null) + _MessReceived.FindNode("InfoElement", null, null, "OutgoingTrunk", null, null);
				// For a call that is ringing here, the subject is the called device. The start
				// time, the source event and the property id are also recorded.
				if (_status.StartsWith("alerting")) {
					core.CallStArray[_room].call_subj = _called_dev;
					core.CallStArray[_room].begin_time = DateConverter.ConvertFromHexString(_MessReceived.FindNode("InfoElement", null, null, "BeginTimestampHex", null, null)).ToString();
					core.CallStArray[_room].fromEvent = _MessReceived.FindNode("InfoElement", null, null, "fromEvent", null, null);
					core.CallStArray[_room].objProperty0id = _MessReceived.FindNode("InfoElement", null, null, "CRM_Main_PropertyID", null, null);
				}

				// For a call placed from here, the subject is the calling device.
				if (_status.StartsWith("originated")) {
					core.CallStArray[_room].call_subj = _calling_dev;
					core.CallStArray[_room].begin_time = DateConverter.ConvertFromHexString(_MessReceived.FindNode("InfoElement", null, null, "BeginTimestampHex", null, null)).ToString();
				}

				// local_state is read from the CallState just built, so it reflects what the
				// constructor set from this message.
				if (_status.StartsWith("established") && core.CallStArray[_room].local_state == "callPickupEstablished") {
					core.CallStArray[_room].call_subj = _calling_dev;
					core.CallStArray[_room].begin_time = DateConverter.ConvertFromHexString(_MessReceived.FindNode("InfoElement", null, null, "BeginTimestampHex", null, null)).ToString();
				}

                try
                { 
				// The single & evaluates both sides, so no_show is always converted. A bad value
				// throws and is swallowed by the outer catch. The sound plays only when sound is
				// enabled, the message is not flagged no_show and the status starts with "alert",
				// which covers "alerting".
				if (settings.use_sound & !Convert.ToBoolean(_MessReceived.FindNode("InfoElement", null, null, "no_show", null, null)) && _status.StartsWith("alert")) {
					try {
						// Any failure to load or play the configured sound is ignored, so building
						// the call state goes on.
						using (System.Media.SoundPlayer sp = new System.Media.SoundPlayer()) {
							sp.SoundLocation = settings.sound_path;
							sp.Play();
						}
					} catch { }
				}
            }
            catch
                { }
				// These two fields are overwritten only when the message carries a non-blank
				// value.
				if (!string.IsNullOrWhiteSpace(_MessReceived.FindNode("InfoElement", null, null, "usedCOmcr", null, null)))
					core.CallStArray[_room].usedCOmcr = _MessReceived.FindNode("InfoElement", null, null, "usedCOmcr", null, null);
				if (!string.IsNullOrWhiteSpace(_MessReceived.FindNode("InfoElement", null, null, "CallID", null, null)))
					core.CallStArray[_room].call_id = _MessReceived.FindNode("InfoElement", null, null, "CallID", null, null);
				
				// The counter is shared on the core and rises once per call record built, so each
				// record gets the next number.
				core.call_nr++;
				core.CallStArray[_room].call_number = core.call_nr;

				return core.CallStArray[_room];
			} else
				return null;
		}

		/// <summary>
		/// Scans the slots in order for the first one whose stored reference matches core.empty. It
		/// claims that slot by storing the call reference in it. It returns the slot index, or
		/// max_rows when the loop finds no free slot.
		/// </summary>
		private static int FreeRoomSearch(byte[] _call_ref) {
			int i = 0;
			for (; i < settings.max_rows; i++) {
				if (core.room[i].SequenceEqual(core.empty)) {
					core.room[i] = _call_ref;
					break;
				}
			}
			return i;
		}
	}
}
