/*
 * Applies one parsed telephony event message to a shared call table. In that table, room holds one
 * call reference per row and core.CallStArray holds the matching call state at the same index.
 * Process first reads the message's InfoElement values into fields. Device-visualization messages
 * become a DeviceState event. For call events, a command-specific step usually finds the row whose
 * reference equals the message's call reference and renames it to NewCallRef; calls not yet in the
 * table go through CallStateBuilder and RunExternals. A shared update after the switch then finds
 * the row again by the current reference, refreshes its state, and raises the call-state event,
 * unless an early return skipped it.
 */
using LaNet.XmlUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    /// <summary>
    /// Keeps references to core, its settings and its room array, and holds the values of the
    /// message being processed in instance fields. Process overwrites these fields on every call,
    /// so one instance handles one message at a time.
    /// </summary>
    public class CallMessagesProcessor
    {
       
        Core core;
        Settings settings;
        /// <summary>
        /// Set in the constructor to the array core.room refers to, so row renames made here change
        /// the same table core reads. Row i of room lines up with core.CallStArray[i], and every
        /// write to a row here is done inside lock(room).
        /// </summary>
        public byte[][] room;
        string shortConnectionID;
        string called_dev;
        string calling_dev;
        /// <summary>
        /// Public and refreshed from the LastRedirDev element on every call-event message, so it
        /// always holds the value from the latest processed message.
        /// </summary>
        public string lastRedirDev;
        string dir_zone;
        string local_state;
        string ParkCell;
        string callsInFront;
        string objProperty0id;
        /// <summary>
        /// Copied from settings at the start of each Process call; every row scan covers indexes 0
        /// to max_rows - 1, so room and core.CallStArray need at least that many entries.
        /// </summary>
        int max_rows;

        #region Fields
        /// <summary>
        /// Per-message values: each Process call reassigns them, so the initial values only matter
        /// before the first message.
        /// </summary>
        private bool noShow = false;
        /// <summary>
        /// Current call reference for the message. Cases that rename a row also reassign this, so
        /// the shared lookup after the switch finds the row under its new reference.
        /// </summary>
        private byte[] call_ref = null;
        private string callUpdateState = "normal";
        bool cliRouted = false;
        /// <summary>
        /// Monitor cross-reference ID from the message; used only as device_mcr on device-state
        /// messages.
        /// </summary>
        string mcr = string.Empty;
        #endregion
        //--------------------------------------------------------
     
        public CallMessagesProcessor(Core core)
        {
            // Takes settings and the room array from core once, while max_rows is read again on
            // each message so later setting changes apply.
            this.core = core;
            settings = core.settings;
            room = core.room;
        }

        /// <summary>
        /// Entry point for one message. It either emits a device-state event or updates the call
        /// row matched by the call reference, then runs the shared update and raises the call-state
        /// event. The ringerState command and the direction filters return before that update.
        /// </summary>
        public void Process(xmlParser MessReceived)
        {
            // The message's call reference arrives as Base64 and is compared byte by byte with
            // room rows. Convert.FromBase64String throws FormatException on text that is not valid
            // Base64.
            call_ref = Convert.FromBase64String(MessReceived.call_reff);
            max_rows = settings.max_rows;
            // Will hold the reference the call row should carry after this message; it defaults to
            // call_ref below when no NewCallRef is sent.
            byte[] newb64_call_ref = null;

            // Cleared before the lookups so no value from the previous message survives; the
            // FindNode results below replace them anyway.
            dir_zone = calling_dev = called_dev = string.Empty;
            string connected_dev = string.Empty;

            //---------------------------------------
            calling_dev = MessReceived.FindNode("InfoElement", null, null, "calling_dev", null, null);
            called_dev = MessReceived.FindNode("InfoElement", null, null, "called_dev", null, null);
            lastRedirDev = MessReceived.FindNode("InfoElement", null, null, "LastRedirDev", null, null);
            dir_zone = MessReceived.FindNode("InfoElement", null, null, "dir_zone", null, null);
            local_state = MessReceived.FindNode("InfoElement", null, null, "local_state", null, null);
            ParkCell = MessReceived.FindNode("InfoElement", null, null, "park_cell", null, null);
            callsInFront = MessReceived.FindNode("InfoElement", null, null, "CallsInFront", null, null);
            connected_dev = MessReceived.FindNode("InfoElement", null, null, "connected_dev", null, null);
            //---------------------------------------
            string newCallRef = MessReceived.FindNode("InfoElement", null, null, "NewCallRef", null, null); //may be zero

            // Convert.ToBoolean on a string accepts "true" or "false" in any letter case, returns
            // false for null, and throws FormatException for any other text.
            noShow = Convert.ToBoolean(MessReceived.FindNode("InfoElement", null, null, "no_show", null, null));
            shortConnectionID = MessReceived.FindNode("InfoElement", null, null, "shortConnectionID", null, null);
            callUpdateState = MessReceived.FindNode("InfoElement", null, null, "callUpdateState", null, null);
            objProperty0id = MessReceived.FindNode("InfoElement", null, null, "CRM_Main_PropertyID", null, null);

            cliRouted = Convert.ToBoolean(MessReceived.FindNode("InfoElement", null, null, "cliRouted", null, null));
            mcr = MessReceived.FindNode("InfoElement", null, null, "monitorCrossRefID", null, null);

            

            // Device messages never touch the call table: they are turned into one DeviceState,
            // passed to core, and the method ends without the shared call update.
            if ((MessReceived.command == "dssVISUALIZATION") || (MessReceived.command == "serviceInitiated"))
            {
                string parentCallString = MessReceived.FindNode("InfoElement", null, null, "parentCall", null, null);
                // Stays -1 when the message has no parentCall element or it is empty; otherwise
                // Convert.ToInt64 parses it and throws on non-numeric text.
                long parentCall = -1;
                if (!string.IsNullOrEmpty(parentCallString)) parentCall = Convert.ToInt64(parentCallString);
                DeviceState device = new DeviceState(core)
                {
                    device = MessReceived.FindNode("InfoElement", null, null, "device", null, null),
                    device_mcr = mcr,
                    deviceCallState = MessReceived.FindNode("InfoElement", null, null, "deviceCallState", null, null),
                    callID = MessReceived.FindNode("InfoElement", null, null, "CallID", null, null),
                    newCallID = MessReceived.FindNode("InfoElement", null, null, "newCallID", null, null),
                    scID = MessReceived.FindNode("InfoElement", null, null, "ShortConnectionID", null, null),
                    trunk = MessReceived.FindNode("InfoElement", null, null, "trunk", null, null),
                    dirZone = MessReceived.FindNode("InfoElement", null, null, "dir_zone", null, null),
                    caller = MessReceived.FindNode("InfoElement", null, null, "caller", null, null),
                    callee = MessReceived.FindNode("InfoElement", null, null, "callee", null, null),
                    calledDev = MessReceived.FindNode("InfoElement", null, null, "calledDev", null, null),
                    parentCall = parentCall,
                    icdMcr = MessReceived.FindNode("InfoElement", null, null, "ICD_mcr", null, null)
                };
                // AllAlertingDevices is assigned only when the element has text, so an absent or
                // empty value leaves whatever DeviceState sets by default.
                string all_alerting_devices = MessReceived.FindNode("InfoElement", null, null, "all_alerting_devices", null, null);
                if (!string.IsNullOrEmpty(all_alerting_devices)) 
                {
                    device.AllAlertingDevices =all_alerting_devices;
                }
                core.On_EvtDeviceStateReceived(device);
                
            }
            else
            {
                // When internal calls are hidden, the first four characters of dir_zone are
                // dropped and the rest is tested for a leading "L". For example "OUT_LOCAL"
                // becomes "LOCAL" and the message is dropped, while "INC_PUBLIC" becomes "PUBLIC"
                // and is processed. Remove(0, 4) throws if dir_zone is shorter than four
                // characters.
                if (settings.sh_int_calls == false)
                {
                    if ((dir_zone != null) && dir_zone.Remove(0, 4).StartsWith("L")) return;
                }

                // Without a NewCallRef element the row keeps its reference, so every rename below
                // writes back the same bytes and the shared lookup still finds it.
                newb64_call_ref = call_ref;
                if (newCallRef != null)
                {
                    newb64_call_ref = Convert.FromBase64String(newCallRef);     //если сообщение сигнализирует о новом соединении
                }

                // Each case adjusts room and call_ref before the shared update below, which finds
                // the row by call_ref; a case that renames a row must also reassign call_ref or
                // that update will miss it.
                switch (MessReceived.command)
                {
                    // Flags the row whose reference equals the message's CallID as ringing and
                    // raises the ringer event for the first such row only.
                    case "ringerState":
                        for (int i = 0; i < max_rows; i++)
                        {
                            // CallID is decoded from Base64 again on every row checked; a missing
                            // or malformed CallID makes the decode throw.
                            if (room[i].SequenceEqual(Convert.FromBase64String(MessReceived.FindNode("InfoElement", null, null, "CallID", null, null))))
                            {
                                core.CallStArray[i].ringerActivated = true;
                                call_ref = Convert.FromBase64String(MessReceived.FindNode("InfoElement", null, null, "CallID", null, null));
                                core.On_EvtRingerStateReceived(core.CallStArray[i]);
                                break;
                            }
                        }
                        // Returns instead of breaking, so ringer messages never reach the shared
                        // call-state update and event.
                        return;


                    //INBOUND CALL

                    case "alerting": //нормальный входящий звонок
                    case "alerting_fwd": //forwarded to external number
                        #region
                        // With incoming calls hidden, any dir_zone starting with "INC" ends
                        // processing here, before the call table is touched.
                        if (settings.sh_inc_calls == false)
                        {
                            if (dir_zone.StartsWith("INC")) return;
                        }
                        // Three spellings of an unknown caller are replaced with the
                        // nine-character "xxxxxxxxx" string before the call state is built or
                        // updated; any other value passes unchanged.
                        if (calling_dev == "Unknown" || calling_dev == "nknown" || calling_dev == "notKnown") calling_dev = "xxxxxxxxx";
                        // An "update" message only refreshes the ringing-group list of an existing
                        // row; any other value builds a new call state and offers it to the
                        // external application check.
                        if (callUpdateState == "update")
                        {
                            CheckCallUpdate(MessReceived);
                        }
                        else
                        {
                            CIDLL.CallState _CSt;
                            // The state is built from the original call_ref, not from NewCallRef;
                            // the rename-handling cases below rename rows after Build if a
                            // matching row exists.
                            _CSt = CallStateBuilder.Build(core, MessReceived.command, dir_zone, called_dev, lastRedirDev, calling_dev, call_ref, MessReceived);
                            _CSt.ringerActivated = false;

                            RunExternals(_CSt);
                        }

                        break;
                        #endregion

                    case "alerting_ovf": //????
                    case "alerting_fwd_na": //forwarded not answered
                        #region
                        {
                            // If a row already holds this call, it is renamed to the new reference
                            // and the search stops at the first match. Only when no row holds it
                            // is the message handled as a new alerting call.
                            bool found = false;
                            for (int i = 0; i < max_rows; i++)
                            {
                                if (room[i].SequenceEqual(call_ref))
                                {
                                    lock (room)
                                    {
                                        room[i] = newb64_call_ref;
                                    }
                                    call_ref = newb64_call_ref;
                                    found = true;
                                    break;
                                }
                            }
                            // Not found means the call is new to this table, so the same direction
                            // filter and unknown-caller handling as plain alerting apply.
                            if (!found)
                            {
                                if (settings.sh_inc_calls == false)
                                {
                                    if (dir_zone.StartsWith("INC")) return;
                                }
                                if (calling_dev == "Unknown" || calling_dev == "nknown" || calling_dev == "notKnown") calling_dev = "xxxxxxxxx";
                                if (callUpdateState == "update")
                                {
                                    CheckCallUpdate(MessReceived);
                                }
                                else
                                {
                                    CIDLL.CallState _CSt;
                                    _CSt = CallStateBuilder.Build(core, MessReceived.command, dir_zone, called_dev, lastRedirDev, calling_dev, call_ref, MessReceived);
                                    _CSt.ringerActivated = false;

                                    RunExternals(_CSt);
                                    // After Build, any row now holding call_ref is renamed to the
                                    // new reference. This loop has no break, so every matching row
                                    // is renamed.
                                    for (int i = 0; i < max_rows; i++)
                                    {
                                        if (room[i].SequenceEqual(call_ref))
                                        {
                                            lock (room)
                                            {
                                                room[i] = newb64_call_ref;
                                            }
                                            call_ref = newb64_call_ref;
                                        }
                                    }
                                }
                            }
                        }

                        break;
                        #endregion

                    case "alerting_fwd_failed": //нормальный входящий звонок
                        #region
                        if (settings.sh_inc_calls == false)
                        {
                            if (dir_zone.StartsWith("INC")) return;
                        }
                        if (calling_dev == "Unknown" || calling_dev == "nknown" || calling_dev == "notKnown") calling_dev = "xxxxxxxxx";
                        // A failed forward renames the row to NewCallRef, and the shared update at
                        // the end finds it under that reference.
                        for (int i = 0; i < max_rows; i++)
                        {
                            if (room[i].SequenceEqual(call_ref))
                            {
                                lock (room)
                                {
                                    room[i] = newb64_call_ref;
                                }
                                call_ref = newb64_call_ref;
                            }
                        }
                       

                        break;
                        #endregion
                    // A redirected call keeps its row but moves it to the new reference; no new
                    // state is built, so a call not in the table stays absent.
                    case "redirected":
                        #region
                        if (settings.sh_inc_calls == false)
                        {
                            if (dir_zone.StartsWith("INC")) return;
                        }
                        if (calling_dev == "Unknown" || calling_dev == "nknown" || calling_dev == "notKnown") calling_dev = "xxxxxxxxx";

                        if (callUpdateState == "update")
                        {
                            CheckCallUpdate(MessReceived);
                        }
                        else
                        {
                            for (int i = 0; i < max_rows; i++)
                            {
                                if (room[i].SequenceEqual(call_ref))
                                {
                                    lock (room)
                                    {
                                        room[i] = newb64_call_ref;
                                    }
                                    call_ref = newb64_call_ref;
                                }
                            }
                        }
                        break;
                    #endregion
                    //OUTBOUND CALL
                    case "originated":
                        // Outgoing calls hidden by settings are dropped when dir_zone starts with
                        // "OUT".
                        if (settings.sh_oug_calls == false)
                        {
                            if (dir_zone.StartsWith("OUT")) return;
                        }
                        if (calling_dev == "Unknown" || calling_dev == "nknown" || calling_dev == "notKnown") calling_dev = "xxxxxxxxx";

                        CIDLL.CallState _CSt1;
                        // Every originated message builds a state and offers it to the external
                        // check, without first looking for an existing row.
                        _CSt1 = CallStateBuilder.Build(core, MessReceived.command, dir_zone, called_dev, lastRedirDev, calling_dev, call_ref, MessReceived);
                        RunExternals(_CSt1);

                        break;

                    // Same found-or-build pattern as forwarded alerting, but with the outgoing
                    // filter and without the ringer flag or the post-Build rename.
                    case "originated_fwd":
                        {
                            bool found = false;
                            for (int i = 0; i < max_rows; i++)
                            {
                                if (room[i].SequenceEqual(call_ref))
                                {
                                    lock (room)
                                    {
                                        room[i] = newb64_call_ref;
                                    }
                                    call_ref = newb64_call_ref;
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                if (settings.sh_oug_calls == false)
                                {
                                    if (dir_zone.StartsWith("OUT")) return;
                                }
                                if (calling_dev == "Unknown" || calling_dev == "nknown" || calling_dev == "notKnown") calling_dev = "xxxxxxxxx";

                                CIDLL.CallState _CSt;
                                _CSt = CallStateBuilder.Build(core, MessReceived.command, dir_zone, called_dev, lastRedirDev, calling_dev, call_ref, MessReceived);
                                RunExternals(_CSt);
                            }
                        }

                        break;

                    // Renames every row holding the call and sets its ringer flag; a call not
                    // already in the table is left alone.
                    case "overflowNQ":  //normal
                        #region
                        if (settings.sh_inc_calls == false)
                        {
                            if (dir_zone.StartsWith("INC")) return;
                        }

                        if (calling_dev == "Unknown" || calling_dev == "nknown" || calling_dev == "notKnown") calling_dev = "xxxxxxxxx";

                        if (callUpdateState == "update")
                        {
                            CheckCallUpdate(MessReceived);
                        }
                        else
                        {
                            for (int i = 0; i < max_rows; i++)
                            {
                                if (room[i].SequenceEqual(call_ref))
                                {
                                    lock (room)
                                    {
                                        room[i] = newb64_call_ref;
                                    }
                                    core.CallStArray[i].ringerActivated = true;
                                    call_ref = newb64_call_ref;
                                }
                            }
                        }

                        break;
                        #endregion
                    // Found-or-build like alerting_ovf, but each renamed row is also marked as
                    // ringing. The not-found path sets the flag only on rows that match call_ref
                    // after Build.
                    case "overflow":  //?????
                        #region
                        {
                            bool found = false;
                            for (int i = 0; i < max_rows; i++)
                            {
                                if (room[i].SequenceEqual(call_ref))
                                {
                                    lock (room)
                                    {
                                        room[i] = newb64_call_ref;
                                    }
                                    call_ref = newb64_call_ref;
                                    core.CallStArray[i].ringerActivated = true;
                                    found = true;
                                    break;
                                }
                            }

                            if (!found)
                            {
                                if (settings.sh_inc_calls == false)
                                {
                                    if (dir_zone.StartsWith("INC")) return;
                                }

                                if (calling_dev == "Unknown" || calling_dev == "nknown" || calling_dev == "notKnown") calling_dev = "xxxxxxxxx";

                                if (callUpdateState == "update")
                                {
                                    CheckCallUpdate(MessReceived);
                                }
                                else
                                {

                                    CIDLL.CallState _CSt;
                                    _CSt = CallStateBuilder.Build(core, MessReceived.command, dir_zone, called_dev, lastRedirDev, calling_dev, call_ref, MessReceived);
                                    RunExternals(_CSt);
                                    for (int i = 0; i < max_rows; i++)
                                    {
                                        if (room[i].SequenceEqual(call_ref))
                                        {
                                            lock (room)
                                            {
                                                room[i] = newb64_call_ref;
                                            }
                                            core.CallStArray[i].ringerActivated = true;
                                            call_ref = newb64_call_ref;
                                        }
                                    }
                                }
                            }
                        }

                      
                        break;
                        #endregion
                    //переправленный в группу
                    case "divertedBackToGroup":
                        // Like redirected: an existing row moves to the new reference and nothing
                        // is created when the call is unknown.
                        if (settings.sh_inc_calls == false)
                        {
                            if (dir_zone.StartsWith("INC")) return;
                        }

                        if (calling_dev == "Unknown" || calling_dev == "nknown" || calling_dev == "notKnown") calling_dev = "xxxxxxxxx";

                        if (callUpdateState == "update")
                        {
                            CheckCallUpdate(MessReceived);
                        }
                        else
                        {
                            for (int i = 0; i < max_rows; i++) if (room[i].SequenceEqual(call_ref))
                            {
                                lock (room)
                                {
                                    room[i] = newb64_call_ref;
                                }
                                call_ref = newb64_call_ref;
                            }
                        }
                       

                        break;

                    //RECALL
                    case "alerting_recall":
                        {
                            // For a recall, an existing row is renamed and its alerting device is
                            // refreshed from the message.
                            bool found = false;
                            for (int i = 0; i < max_rows; i++) if (room[i].SequenceEqual(call_ref))
                                {
                                    if (newb64_call_ref != null)
                                    {
                                        lock (room)
                                        {
                                            room[i] = newb64_call_ref;
                                        }
                                        call_ref = newb64_call_ref;
                                    }
                                    core.CallStArray[i].alerting_dev = MessReceived.FindNode("InfoElement", null, null, "alerting_dev", null, null);
                                    found = true;
                                    break;
                                }
                            // An unknown recalled call is built with the ringer flag cleared and
                            // the alerting device set. Unlike alerting, RunExternals is not called
                            // for it.
                            if (!found)
                            {
                                if (settings.sh_inc_calls == false)
                                {
                                    if (dir_zone.StartsWith("INC")) return;
                                }
                                if (calling_dev == "Unknown" || calling_dev == "nknown" || calling_dev == "notKnown") calling_dev = "xxxxxxxxx";

                                CIDLL.CallState _CSt;
                                _CSt = CallStateBuilder.Build(core, MessReceived.command, dir_zone, called_dev, lastRedirDev, calling_dev, call_ref, MessReceived);
                                _CSt.ringerActivated = false;
                                _CSt.alerting_dev = MessReceived.FindNode("InfoElement", null, null, "alerting_dev", null, null);
                            }
                        }
                        break;
                    // The built state is discarded here and RunExternals is not called; any row it
                    // ends up in is handled by the shared update below.
                    case "recall_ext":
                        #region
                        if (settings.sh_inc_calls == false)
                        {
                            if (dir_zone.StartsWith("INC")) return;
                        }
                        if (calling_dev == "Unknown" || calling_dev == "nknown" || calling_dev == "notKnown") calling_dev = "xxxxxxxxx";

                        CallStateBuilder.Build(core, MessReceived.command, dir_zone, called_dev, lastRedirDev, calling_dev, call_ref, MessReceived);
                        
                        break;
                        #endregion
                    // Moves the first matching row to the new reference and records queue details:
                    // calls in front, local state, park cell, and the ringer flag.
                    case "queued":
                        #region
                        for (int i = 0; i < max_rows; i++)
                        {
                            if (room[i].SequenceEqual(call_ref))
                            {
                                if (newb64_call_ref != null)                    //если сообщение сигнализирует о новом соединении
                                {
                                    lock (room)
                                    {
                                        room[i] = newb64_call_ref;
                                    }
                                    call_ref = newb64_call_ref;
                                }
                                // The establish time and establish extension are written only
                                // while still null, so the first message that sets them wins and
                                // later ones do not overwrite them.
                                if (core.CallStArray[i].establih_time == null)
                                {
                                    // EstablishedTimestampHex is converted from hex to a date and
                                    // stored as its string form.
                                    core.CallStArray[i].establih_time = LaNet.Utilits.DateConverter.ConvertFromHexString(MessReceived.FindNode("InfoElement", null, null, "EstablishedTimestampHex", null, null)).ToString();
                                }
                                if (core.CallStArray[i].establish_ext == null) core.CallStArray[i].establish_ext = MessReceived.FindNode("InfoElement", null, null, "connected_dev", null, null);
                                core.CallStArray[i].calls_in_front = MessReceived.FindNode("InfoElement", null, null, "CallsInFront", null, null);
                                core.CallStArray[i].local_state = local_state;
                                core.CallStArray[i].ParkCell = MessReceived.FindNode("InfoElement", null, null, "park_cell", null, null);
                                core.CallStArray[i].ringerActivated = true;
                                break;
                            }
                        }
                        break;
                    #endregion
                    // Stores the park cell on every row holding the call; this loop has no break,
                    // so duplicate rows are all renamed.
                    case "parked":
                        for (int i = 0; i < max_rows; i++)
                        {
                            if (room[i].SequenceEqual(call_ref))
                            {
                                if (newb64_call_ref != null)                    //если сообщение сигнализирует о новом соединении
                                {
                                    lock (room)
                                    {
                                        room[i] = newb64_call_ref;
                                    }
                                    call_ref = newb64_call_ref;
                                }
                                core.CallStArray[i].ParkCell = MessReceived.FindNode("InfoElement", null, null, "park_cell", null, null);
                            }
                        }
                        break;
                    // Only stores the park cell; the row keeps its reference, because this case
                    // never reads NewCallRef.
                    case "parker":
                        for (int i = 0; i < max_rows; i++)
                        {
                            if (room[i].SequenceEqual(call_ref))
                            {
                                core.CallStArray[i].ParkCell = MessReceived.FindNode("InfoElement", null, null, "park_cell", null, null);
                            }
                        }
                        break;

                    // Marks the call as connected: moves the row to the new reference, fills the
                    // establish fields once, and copies local_state.
                    case "established":
                        #region
                        {
                            bool found = false;
                            for (int i = 0; i < max_rows; i++)
                            {
                                if (room[i].SequenceEqual(call_ref))
                                {


                                    if (newb64_call_ref != null)                    //если сообщение сигнализирует о новом соединении
                                    {
                                        lock (room)
                                        {
                                            room[i] = newb64_call_ref;
                                        }
                                        call_ref = newb64_call_ref;
                                    }
                                    if (core.CallStArray[i].establih_time == null)
                                    {
                                        core.CallStArray[i].establih_time = LaNet.Utilits.DateConverter.ConvertFromHexString(MessReceived.FindNode("InfoElement", null, null, "EstablishedTimestampHex", null, null)).ToString();
                                    }
                                    if (core.CallStArray[i].establish_ext == null) core.CallStArray[i].establish_ext = MessReceived.FindNode("InfoElement", null, null, "connected_dev", null, null);
                                    core.CallStArray[i].local_state = MessReceived.FindNode("InfoElement", null, null, "local_state", null, null);
                                    found = true;
                                    break;
                                }
                            }

                            // A pickup can establish a call this table never saw; only that case
                            // builds a new state, and it uses the new reference so the shared
                            // lookup can find it.
                            if (!found && local_state == "callPickupEstablished")
                            {
                                call_ref = newb64_call_ref;

                                CallStateBuilder.Build(core, MessReceived.command, dir_zone, called_dev,
                                    lastRedirDev, calling_dev, call_ref, MessReceived);
                                
                            }
                        }

                        #endregion
                        break;
                    // Rebuilds the conference party list from scratch on each message.
                    case "conferenced":
                        #region
                        for (int i = 0; i < max_rows; i++) if (room[i].SequenceEqual(call_ref))
                            {
                                if (newb64_call_ref != null)
                                {
                                    lock (room)
                                    {
                                        room[i] = newb64_call_ref;
                                    }
                                    call_ref = newb64_call_ref;
                                }
                                core.CallStArray[i].local_state = MessReceived.FindNode("InfoElement", null, null, "local_state", null, null);
                                core.CallStArray[i].calls_in_conf = MessReceived.FindNode("InfoElement", null, null, "CallsInConf", null, null);
                                core.CallStArray[i].addedParty = MessReceived.FindNode("InfoElement", null, null, "AddedParty", null, null);
                                core.CallStArray[i].ConfParties.Clear();
                                // CallsInConf gives the count of parties to read. For "3", parties
                                // with Number "0", "1" and "2" are fetched in order; a null count
                                // converts to 0 and leaves the list empty.
                                int numberOfConnections = Convert.ToInt16(core.CallStArray[i].calls_in_conf);
                                int kc = 0;
                                for (kc = 0; kc < numberOfConnections; kc++)
                                {
                                    core.CallStArray[i].ConfParties.Add(MessReceived.FindNode("ConfParties", null, null, "Party", "Number", kc.ToString()));
                                }
                                break;
                            }
                        break;
                    #endregion
                    // A party leaving a conference is recorded, and the party list is rebuilt from
                    // the new CallsInConf count in the same way as for conferenced.
                    case "conf_minus":
                        #region
                        for (int i = 0; i < max_rows; i++) if (room[i].SequenceEqual(call_ref))
                            {
                                core.CallStArray[i].conf_leaving_dev = MessReceived.FindNode("InfoElement", null, null, "ConfLeavingDev", null, null);
                                core.CallStArray[i].calls_in_conf = MessReceived.FindNode("InfoElement", null, null, "CallsInConf", null, null);
                                core.CallStArray[i].ConfParties.Clear();
                                int numberOfConnections = Convert.ToInt16(core.CallStArray[i].calls_in_conf);
                                int kc = 0;
                                for (kc = 0; kc < numberOfConnections; kc++)
                                {
                                    core.CallStArray[i].ConfParties.Add(MessReceived.FindNode("ConfParties", null, null, "Party", "Number", kc.ToString()));
                                }
                                break;
                            }
                        break;
                    #endregion

                    // Renames the first matching row and records the new local state and
                    // conferencing device.
                    case "unconferenced":
                        #region
                        if (newb64_call_ref != null)
                        {
                            for (int i = 0; i < max_rows; i++) if (room[i].SequenceEqual(call_ref))
                                {
                                    lock (room)
                                    {
                                        room[i] = newb64_call_ref;
                                    }
                                    call_ref = newb64_call_ref;
                                    core.CallStArray[i].local_state = MessReceived.FindNode("InfoElement", null, null, "local_state", null, null);
                                    core.CallStArray[i].conferencingDev = MessReceived.FindNode("InfoElement", null, null, "ConferencingDev", null, null);
                                    break;
                                }
                        }
                        break;
                    #endregion

                    // Moves the picked-up call to its new reference and sets the establish time
                    // and extension if they are still empty.
                    case "callPickup":
                        #region
                        if (newb64_call_ref != null)
                        {
                            for (int i = 0; i < max_rows; i++) if (room[i].SequenceEqual(call_ref))
                                {
                                    lock (room)
                                    {
                                        room[i] = newb64_call_ref;
                                    }
                                    call_ref = newb64_call_ref;
                                    if (core.CallStArray[i].establih_time == null)
                                    {
                                        core.CallStArray[i].establih_time = LaNet.Utilits.DateConverter.ConvertFromHexString(MessReceived.FindNode("InfoElement", null, null, "EstablishedTimestampHex", null, null)).ToString();
                                    }
                                    if (core.CallStArray[i].establish_ext == null) core.CallStArray[i].establish_ext = MessReceived.FindNode("InfoElement", null, null, "connected_dev", null, null);
                                    break;
                                }
                        }
                        break;

                    #endregion
                    // Renames and updates an existing held call; if none matches, a new state is
                    // built under the unchanged call_ref.
                    case "held":
                        #region
                        if (newb64_call_ref != null)
                        {
                            bool found = false;
                            for (int i = 0; i < max_rows; i++) if (room[i].SequenceEqual(call_ref))
                                {
                                    lock (room)
                                    {
                                        room[i] = newb64_call_ref;
                                    }
                                    call_ref = newb64_call_ref;
                                    core.CallStArray[i].local_state = MessReceived.FindNode("InfoElement", null, null, "local_state", null, null);
                                    core.CallStArray[i].addedParty = MessReceived.FindNode("InfoElement", null, null, "AddedParty", null, null);
                                    core.CallStArray[i].conferencingDev = MessReceived.FindNode("InfoElement", null, null, "ConferencingDev", null, null);
                                    found = true;
                                    break;
                                }
                            if (!found)
                            {
                                CallStateBuilder.Build(core, MessReceived.command,dir_zone,called_dev,
                                    lastRedirDev,calling_dev, call_ref, MessReceived);
                                
                            }
                        }
                        break;
                    #endregion
                    // The hold fields are always refreshed. The row moves to the new reference
                    // only when the message is not marked no_show, so hidden hold messages leave
                    // it under the old reference.
                    case "hold":
                        #region
                        if (newb64_call_ref != null)
                        {
                            for (int i = 0; i < max_rows; i++) if (room[i].SequenceEqual(call_ref))
                                {

                                    core.CallStArray[i].local_state = MessReceived.FindNode("InfoElement", null, null, "local_state", null, null);
                                    core.CallStArray[i].addedParty = MessReceived.FindNode("InfoElement", null, null, "AddedParty", null, null);
                                    core.CallStArray[i].conferencingDev = MessReceived.FindNode("InfoElement", null, null, "ConferencingDev", null, null);
                                    if (noShow == false)                    //если сообщение сигнализирует о новом соединении
                                    {
                                        lock (room)
                                        {
                                            room[i] = newb64_call_ref;
                                        }
                                        call_ref = newb64_call_ref;
                                    }
                                    break;
                                }

                        }
                        break;
                    #endregion
                    // No case-specific work; the shared update below still runs with the unchanged
                    // call_ref.
                    case "retrieved":
                        #region
                        #endregion
                        break;

                    //BLIND TRANSFER
                    //extension to co
                    case "ext_to_C_blind_transferred":
                        // Each transfer case moves the rows holding the call to the new reference,
                        // so the transferred call keeps its row and state.
                        for (int i = 0; i < max_rows; i++) if (room[i].SequenceEqual(call_ref))
                            {
                                lock (room)
                                {
                                    room[i] = newb64_call_ref;
                                }
                                call_ref = newb64_call_ref;
                            }
                        break;
                    //extension to co screened
                    case "ext_to_C_screened_transferred":
                        for (int i = 0; i < max_rows; i++) if (room[i].SequenceEqual(call_ref))
                            {
                                lock (room)
                                {
                                    room[i] = newb64_call_ref;
                                }
                                call_ref = newb64_call_ref;
                            }
                        break;

                    //console extension to co
                    case "A_to_ext_blind_transferred":
                        for (int i = 0; i < max_rows; i++) if (room[i].SequenceEqual(call_ref))
                            {
                                lock (room)
                                {
                                    room[i] = newb64_call_ref;
                                }
                                call_ref = newb64_call_ref;
                            }
                        break;
                    //console extension to co screened
                    case "A_to_ext_screened_transferred":
                        for (int i = 0; i < max_rows; i++) if (room[i].SequenceEqual(call_ref))
                            {
                                lock (room)
                                {
                                    room[i] = newb64_call_ref;
                                }
                                call_ref = newb64_call_ref;
                            }
                        break;

                    //CO
                    case "co_to_ext_blind_transferred":
                        // Unlike the neighbouring transfer cases, this one stops after the first
                        // matching row.
                        for (int i = 0; i < max_rows; i++) if (room[i].SequenceEqual(call_ref))
                            {
                                lock (room)
                                {
                                    room[i] = newb64_call_ref;
                                }
                                call_ref = newb64_call_ref;
                                break;
                            }
                        break;

                    case "co_to_ext_screened_transferred":
                        for (int i = 0; i < max_rows; i++) if (room[i].SequenceEqual(call_ref))
                            {
                                lock (room)
                                {
                                    room[i] = newb64_call_ref;
                                }
                                call_ref = newb64_call_ref;
                            }
                        break;
                    //extension to console
                    case "ext_to_co_blind_transferred":
                        for (int i = 0; i < max_rows; i++) if (room[i].SequenceEqual(call_ref))
                            {
                                lock (room)
                                {
                                    room[i] = newb64_call_ref;
                                }
                                call_ref = newb64_call_ref;
                            }
                        break;
                    case "ext_to_co_screened_transferred":
                        for (int i = 0; i < max_rows; i++) if (room[i].SequenceEqual(call_ref))
                            {
                                lock (room)
                                {
                                    room[i] = newb64_call_ref;
                                }
                                call_ref = newb64_call_ref;
                            }
                        break;

                    // These four commands do no case-specific work, so only the shared update
                    // below applies to them.
                    case "INC_PUBLIC_to_CO_blind_transfer":

                        break;

                    case "OUT_PUBLIC_to_CO_blind_transfer":

                        break;

                    case "INC_LOCAL_to_CO_blind_transfer":

                        break;

                    case "OUT_LOCAL_to_CO_blind_transfer":

                        break;



                    // Records the failure cause and end time and raises the event here. The row
                    // keeps its reference, so the shared update below handles the same row again.
                    case "failed":
                        for (int i = 0; i < max_rows; i++) if (room[i].SequenceEqual(call_ref))
                            {

                                //если вызов был удален из-за слома маршрутизации, добавляем значение причины
                                core.CallStArray[i].failState = MessReceived.FindNode("InfoElement", null, null, "failCause", null, null);

                                core.CallStArray[i].CallStateSet(MessReceived.command, i, dir_zone, calling_dev, called_dev, lastRedirDev, connected_dev, settings.myExt, max_rows, call_ref, MessReceived, objProperty0id);
                                core.CallStArray[i].end_time = LaNet.Utilits.DateConverter.ConvertFromHexString(MessReceived.FindNode("InfoElement", null, null, "EndTimestampHex", null, null)).ToString();
                                core.On_Evt_CallStateReceived(core.CallStArray[i], i, core.user_name, "online");
                            }
                        break;
                    // Clears the row by storing core.empty and raises the final event here, since
                    // the shared lookup by call_ref will no longer find this row. The call state
                    // slot is set to null afterwards.
                    case "canceling":
                        for (int i = 0; i < max_rows; i++) if (room[i].SequenceEqual(call_ref))
                            {
                                lock (room)
                                {
                                    room[i] = core.empty;
                                }
                                core.CallStArray[i].CallStateSet(MessReceived.command, i, dir_zone, calling_dev, called_dev, lastRedirDev, connected_dev, settings.myExt, max_rows, call_ref, MessReceived, objProperty0id);
                                core.CallStArray[i].end_time = LaNet.Utilits.DateConverter.ConvertFromHexString(MessReceived.FindNode("InfoElement", null, null, "EndTimestampHex", null, null)).ToString();
                                core.On_Evt_CallStateReceived(core.CallStArray[i], i, core.user_name, "online");
                                core.CallStArray[i] = null;
                            }
                        break;

                    // Unlisted commands change no rows; they still reach the shared update if a
                    // row holds call_ref.
                    default:
                        break;
                }

                // Finds the first row holding the current call reference, which by now reflects
                // any rename done in the switch; -1 means the call is not in the table.
                int callStateRowNum = -1;
                for (int j = 0; j < max_rows; j++)
                {
                    if (room[j].SequenceEqual(call_ref))
                    {   
                        callStateRowNum = j;

                       break;
                    }
                }
                // The update runs only when a row was found. Both sides of the single & are
                // evaluated, which is harmless here because neither has side effects.
                if (callStateRowNum != -1 & callStateRowNum <= max_rows)
                {
                    // no_show, shortConnectionID and callUpdateState are stored before
                    // CallStateSet so that call sees this message's values on the row.
                    core.CallStArray[callStateRowNum].no_show = Convert.ToBoolean(MessReceived.FindNode("InfoElement", null, null, "no_show", null, null));
                    core.CallStArray[callStateRowNum].shortConnectionID = shortConnectionID;                    //базовый scID
                    core.CallStArray[callStateRowNum].callUpdateState = callUpdateState;


                    // Hands the row index, the device fields, this extension, max_rows and the
                    // full message to the row's own CallStateSet.
                    core.CallStArray[callStateRowNum].CallStateSet(
                    MessReceived.command
                   , callStateRowNum
                   , dir_zone
                   , calling_dev
                   , called_dev
                   , lastRedirDev
                   , connected_dev
                   , settings.myExt
                   , max_rows
                   , call_ref
                   , MessReceived
                   , objProperty0id);


                    core.CallStArray[callStateRowNum].cross_id = MessReceived.cross_id;
                    core.CallStArray[callStateRowNum].calls_in_front = callsInFront;
                    // CallID is read from the "message" node here, while the ringer case reads it
                    // from InfoElement.
                    core.CallStArray[callStateRowNum].call_id = MessReceived.FindNode("message", null, null, "CallID", null, null);
                    core.CallStArray[callStateRowNum].alerting_dev = MessReceived.FindNode("InfoElement", null, null, "alerting_dev", null, null);
                    // The ringer flag is only ever set here, never cleared, when the alerting
                    // device passes IsOneOfMyGroups.
                    if (GetFromDN.IsOneOfMyGroups(core.CallStArray[callStateRowNum].alerting_dev)) core.CallStArray[callStateRowNum].ringerActivated = true;
                    core.CallStArray[callStateRowNum].ddi_number = MessReceived.FindNode("InfoElement", null, null, "ddiNumber", null, null);
                    // Incoming and outgoing trunk are joined into one string; a missing part adds
                    // nothing, since C# string concatenation treats null as empty.
                    core.CallStArray[callStateRowNum].co_line = MessReceived.FindNode("InfoElement", null, null, "IncomingTrunk", null, null) + MessReceived.FindNode("InfoElement", null, null, "OutgoingTrunk", null, null);

                    // Each class-of-service list is replaced only when the message carries that
                    // element: the list is cleared and refilled with the InnerText of each child
                    // element.
                    if (MessReceived.FindNode("InfoElement", null, null, "calling_dev_cos", null, null) != null)
                    {
                        core.CallStArray[callStateRowNum].CallingDevCOS.Clear();
                        foreach (System.Xml.XmlElement xx in MessReceived.clientMessage.SelectSingleNode("//InfoElement/calling_dev_cos"))
                        {
                            core.CallStArray[callStateRowNum].CallingDevCOS.Add(xx.InnerText);
                        }
                    }
                    if (MessReceived.FindNode("InfoElement", null, null, "called_dev_cos", null, null) != null)
                    {
                        core.CallStArray[callStateRowNum].CalledDevCOS.Clear();
                        foreach (System.Xml.XmlElement xx in MessReceived.clientMessage.SelectSingleNode("//InfoElement/called_dev_cos"))
                        {
                            core.CallStArray[callStateRowNum].CalledDevCOS.Add(xx.InnerText);
                        }
                    }
                    if (MessReceived.FindNode("InfoElement", null, null, "connected_dev_cos", null, null) != null)
                    {
                        core.CallStArray[callStateRowNum].ConnectedDevCOS.Clear();
                        foreach (System.Xml.XmlElement xx in MessReceived.clientMessage.SelectSingleNode("//InfoElement/connected_dev_cos"))
                        {
                            core.CallStArray[callStateRowNum].ConnectedDevCOS.Add(xx.InnerText);
                        }
                    }


                    

                    // Visible calls always raise the event. A no_show call raises it only when the
                    // message's sid equals this client's MyExt; an empty sid raises nothing.
                    if (!core.CallStArray[callStateRowNum].no_show) 
                    { 
                        core.On_Evt_CallStateReceived(core.CallStArray[callStateRowNum], callStateRowNum, core.user_name, "online");
                    }
                    else
                    {
                        string sid = MessReceived.FindNode("InfoElement", null, null, "sid", null, null);
                        if (!string.IsNullOrEmpty(sid))
                        {
                            if (sid == settings.MyExt) core.On_Evt_CallStateReceived(core.CallStArray[callStateRowNum], callStateRowNum, core.user_name, "online");
                        }
                    }

                    // Established calls are offered to the external application check after the
                    // event, except when their local state is "unconferenced".
                    if (core.CallStArray[callStateRowNum].CallStatus == "established" && core.CallStArray[callStateRowNum].local_state != "unconferenced")
                    {
                        RunExternals(core.CallStArray[callStateRowNum]);
                    }

                }
            }
        }

        /// <summary>
        /// Passes one call state and the whole CallStArray to the external application check.
        /// Nothing happens when either the state or core.extApp is null.
        /// </summary>
        private void RunExternals(CIDLL.CallState CSt)
        {
            if (CSt != null && core.extApp != null)
            {
                core.extApp.RunExternalAppCheck(CSt, core.CallStArray);
            }
        }

        /// <summary>
        /// Used for "update" messages. It touches neither room nor call_ref; it only replaces the
        /// ringing-group connection IDs on rows holding the current reference.
        /// </summary>
        private void CheckCallUpdate(xmlParser MessReceived)
        {
            for (int i = 0; i < max_rows; i++)
            {
                if (room[i].SequenceEqual(call_ref))
                {
                    string ringingInGroupscIDSstr = MessReceived.FindNode("InfoElement", null, null, "ringingInGroupscID", null, null);
                    if (!string.IsNullOrEmpty(ringingInGroupscIDSstr))
                    {
                        core.CallStArray[i].ringingInGroupscID.Clear();
                        // The element is a dash-separated list: "12-34" becomes entries "12" and
                        // "34". An absent or empty element leaves the existing list unchanged.
                        foreach (string ringingInGroupscID in ringingInGroupscIDSstr.Split('-').ToList())
                            core.CallStArray[i].ringingInGroupscID.Add(ringingInGroupscID);
                    }
                }
            }
        }

        

        
    }
}
