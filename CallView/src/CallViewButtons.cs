/*
 * Turns a click on a call row's button into a call command for the telephony core. Button_Resolver
 * builds one CommandState from the clicked row's room and this extension, finds the row by room,
 * then picks an action from the button's name and its current caption. Most actions end in
 * cvf.On_CallCommandReceived, while redirect, transfer and dial open or reload the form's shared
 * dialer. Before sending commands whose acknowledgement a row or the dialer must see, the matching
 * handler is attached to cvf.EvtCmdAckReceived. CheckMyExtIsConnected scans the same rows to block
 * taking a second call while one is active.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

using ComState;
using LaNet;
using Core;
using DialerPanel;

namespace CallView
{
    /// <summary>
    /// Maps each row button, identified by its name and current caption, to a call command sent
    /// through the form.
    /// </summary>
    public class CallViewButtons
    {
        /// <summary>
        /// The owning form; every row, setting, dialer and command path used here is reached
        /// through it.
        /// </summary>
        CallViewForm cvf;
        /// <summary>
        /// Holds only the most recently opened assign box; each open replaces the reference.
        /// </summary>
        AssignBox Assigner;

        public CallViewButtons(CallViewForm cvf)
        {
            this.cvf = cvf;
        }
        /// <summary>
        /// room selects the row, btn supplies name and caption, callSt is used by the db-card and
        /// dial actions, and shortConnectionID is copied into most commands. The status argument is
        /// not read here.
        /// </summary>
        public void Button_Resolver(int room, string status, Button btn, CIDLL.CallState callSt, string shortConnectionID)
        {
            // Fields common to every action are filled once here; each case then sets its own
            // Command and connection IDs before sending.
            CommandState cState = new CommandState();
            cState.sender = CmdSender.CmdSenderCategory.CallView;
            cState.newCall = false;
            cState.CallStNr = room;
            // device is read from settings.myExt, while the connected check and unpark read
            // settings.MyExt.
            cState.device = cvf.settings.myExt;
            cState.CmdCat = CommandsTypes.CmdCategory.From_Buttons;
            // yPos stays -1 when no row has this room, and the cases that index InfoRowsList with
            // it would then throw.
            int yPos = -1;
            // The first row whose roomNr equals room wins.
            foreach (CallStateVisualizator a in cvf.InfoRowsList)
            {
                if (a.roomNr == room)
                {
                    yPos = cvf.InfoRowsList.IndexOf(a);
                    break;
                }
            }
            // Buttons are told apart first by Name, then by caption, so the same button sends
            // different commands as its Content changes. A caption not listed does nothing, and
            // Content must be a string for the cast to succeed.
            switch (btn.Name)
            {
                case "btnOpenDbCard":
                    // The card opens for the remote party: the caller when dir_zone starts with
                    // "INC", otherwise the called device.
                    Assigner = new AssignBox(callSt.dir_zone.StartsWith("INC") ? callSt.calling_dev : callSt.called_dev, cvf);
                    Assigner.Show();
                    break;
                case "btnCallAnswCancel":
                    switch ((string)btn.Content)
                    {
                        case "ANSWER":
                            // Only the first rights row is consulted. Users with door-open rights
                            // get an assign box when answering.
                            if (Convert.ToBoolean(Core.Core.rights.Rows[0][UserRights.DoorOpen.ToString()]) == true && !CheckMyExtIsConnected())
                            {
                                // Reached only when no call is connected, so the box opens just
                                // for an answer that goes on to be sent.
                                Assigner = new AssignBox(cvf.InfoRowsList[yPos].Calling_dev, cvf);
                                Assigner.Show();
                            }
                            // Answering, pickup, retrieve and similar actions are refused while
                            // this extension already has a connected call.
                            if(CheckMyExtIsConnected())
                            {
                                MessageBox.Show("Please HOLD current call before!");
                                return;
                            }
                            cState.Command = CommandsTypes.CmdsType.new_answer;
                            cState.shortConnectionID = shortConnectionID;
                            cvf.On_CallCommandReceived(cState);
                            break;
                        case "RETRIEVE":
                            if (CheckMyExtIsConnected())
                            {
                                MessageBox.Show("Please HOLD current call before!");
                                return;
                            }
                            // On this button RETRIEVE sends the same new_answer command as ANSWER;
                            // the btnRedirect caption of the same text sends new_retrieve.
                            cState.Command = CommandsTypes.CmdsType.new_answer;
                            cState.shortConnectionID = shortConnectionID;
                            cvf.On_CallCommandReceived(cState);
                            break;
                        case "PICKUP CALL":
                            if(CheckMyExtIsConnected())
                            {
                                MessageBox.Show("Please HOLD current call before!");
                                return;
                            }
                            // Removing the handler before adding it keeps exactly one
                            // subscription, so repeated clicks do not deliver the ack twice.
                            cvf.EvtCmdAckReceived -= cvf.InfoRowsList[yPos].NewShortConnID;
                            cvf.EvtCmdAckReceived += cvf.InfoRowsList[yPos].NewShortConnID;                            
                            cState.Command = CommandsTypes.CmdsType.call_pickup;
                            // The pickup targets the row's alerting device, with the "*41" string
                            // passed through unchanged as Arg01.
                            cState.Arg01 = "*41";
                            cState.dialed = cvf.InfoRowsList[yPos].alerting_dev;
                            cState.shortConnectionID = shortConnectionID;
                            cvf.On_CallCommandReceived(cState);
                            break;
                        case "PICKUP GROUP":

                            break;
                        case "ANSWER GROUP":
                            if(CheckMyExtIsConnected())
                            {
                                MessageBox.Show("Please HOLD current call before!");
                                return;
                            }
                            cvf.EvtCmdAckReceived -= cvf.InfoRowsList[yPos].NewShortConnID;
                            cvf.EvtCmdAckReceived += cvf.InfoRowsList[yPos].NewShortConnID;
                            cState.Command = CommandsTypes.CmdsType.new_GroupAnswer;
                            cState.shortConnectionID = shortConnectionID;
                            // The group is the part of the short connection ID before the first
                            // colon.
                            cState.group = shortConnectionID.Split(':')[0];
                            cvf.On_CallCommandReceived(cState);
                            break;
                        case "HANG UP":
                            // An off-hook started from the dialer, or via DSS, is ended through
                            // that path instead of hanging up the alerting call.
                            if (cvf.dialer != null)
                            {
                                if (cvf.dialer.lastCommand != null)
                                {
                                    if (cvf.dialer.lastCommand.Command == CommandsTypes.CmdsType.OFF_HOOK)
                                    {
                                        // The dialer's own off-hook button handler is reused to
                                        // end its call, and the return stops a second hangup from
                                        // being sent.
                                        cvf.dialer.OffHookBtn_Click(null, null);
                                        return;
                                    }
                                }
                            }
                            if (cvf.dialerLastCommand != null)
                            {
                                if (cvf.dialerLastCommand.Command == CommandsTypes.CmdsType.OFF_HOOK)    // if the call is off hook through DSS, hangup it
                                {
                                    // A DSS off-hook call is hung up using the IDs the form kept
                                    // from the dialer, not the clicked row's ID.
                                    cState.shortConnectionID = cvf.dialerLastShortID;
                                    cState.shortNewConnectionID = cvf.dialerLastNewShortID;
                                    cState.Command = CommandsTypes.CmdsType.hangup;
                                    cvf.On_CallCommandReceived(cState);
                                    return;
                                }
                            }
                            cState.shortConnectionID = shortConnectionID;
                            // Only when neither off-hook case applies is the row's own call ended
                            // as an alerting call.
                            cState.Command = CommandsTypes.CmdsType.hangup_alert;
                            cvf.On_CallCommandReceived(cState);
                            break;
                        case "INTRUDE":
                            // The row's NewShortConnID handler is subscribed once, before the
                            // intrude command goes out, so it is attached before any ack arrives.
                            cvf.EvtCmdAckReceived -= cvf.InfoRowsList[yPos].NewShortConnID;
                            cvf.EvtCmdAckReceived += cvf.InfoRowsList[yPos].NewShortConnID;
                            cState.shortConnectionID = shortConnectionID;
                            cState.Command = CommandsTypes.CmdsType.intrude;
                            cvf.On_CallCommandReceived(cState);
                            break;
                        case "STOP MONITOR":
                            cState.Command = CommandsTypes.CmdsType.stop_monitor;
                            cvf.On_CallCommandReceived(cState);
                            break;
                        case "STOP RECORD":
                            // Recording is stopped with the same stop_monitor command used for
                            // monitoring. The room's display text, set to a warning by RECORD, is
                            // then replaced with an empty one.
                            cState.Command = CommandsTypes.CmdsType.stop_monitor;
                            cvf.On_CallCommandReceived(cState);
                            cvf.On_TestCallCommandReceived("SET DISPLAY", "TEST", "", cState.CallStNr.ToString(), false);
                            break;
                    }
                    break;
                case "btnRedirect":
                    switch ((string)btn.Content)
                    {
                        case "HOLD":
                            // As with pickup and intrude, the row's NewShortConnID is subscribed
                            // once before the hold command is sent.
                            cvf.EvtCmdAckReceived -= cvf.InfoRowsList[yPos].NewShortConnID;
                            cvf.EvtCmdAckReceived += cvf.InfoRowsList[yPos].NewShortConnID;
                            cState.shortConnectionID = shortConnectionID;
                            cState.Command = CommandsTypes.CmdsType.new_hold;
                            cvf.On_CallCommandReceived(cState);
                            break;
                        case "RETRIEVE":
                            if (CheckMyExtIsConnected())
                            {
                                MessageBox.Show("Please HOLD current call before!");
                                return;
                            }
                            cState.Command = CommandsTypes.CmdsType.new_retrieve;
                            cState.shortConnectionID = shortConnectionID;
                            cvf.On_CallCommandReceived(cState);
                            break;
                        case "UNPARK":
                            if (CheckMyExtIsConnected())
                            {
                                MessageBox.Show("Please HOLD current call before!");
                                return;
                            }
                            cState.Command = CommandsTypes.CmdsType.new_unpark;
                            // The unpark is directed to this extension, with the part of the ID
                            // before the first colon as Arg01; for "305:12" Arg01 is "305".
                            cState.dialed = cvf.settings.MyExt;
                            cState.Arg01 = shortConnectionID.Split(':')[0];
                            cState.shortConnectionID = shortConnectionID;
                            cvf.On_CallCommandReceived(cState);
                            break;
                        case "REDIRECT":
                            if (cvf.dialer != null)
                            {
                                cvf.dialer.WindowState = WindowState.Normal;
                                // An existing dialer is restored and switched to redirect mode for
                                // this call; the method returns without wiring handlers again.
                                cvf.dialer.Reload(cvf.core, shortConnectionID, "redirect");
                                return;
                            }
                            else
                            {
                                // A dialer is created only once. Later uses reload the existing
                                // window instead of opening a new one.
                                cvf.dialer = new Dialer(cvf.core, shortConnectionID, "redirect", cvf.Left, cvf.Top, cvf.Top+cvf.Height);
                                // Commands issued from the dialer are routed back through the
                                // form's Translate_Command.
                                cvf.dialer.CommandSending += cvf.Translate_Command;
                                cvf.dialer.EventStartSMS_Request += cvf.Dialer_EventStartSMS_Request;
                                // The dialer receives acks for its own commands, and the row's
                                // CommandAckReceived is subscribed too. Removing each handler
                                // first keeps one subscription apiece.
                                cvf.EvtCmdAckReceived -= cvf.dialer.AckReceived;
                                cvf.EvtCmdAckReceived += cvf.dialer.AckReceived;
                                cvf.EvtCmdAckReceived -= cvf.InfoRowsList[yPos].CommandAckReceived;
                                cvf.EvtCmdAckReceived += cvf.InfoRowsList[yPos].CommandAckReceived;
                                cvf.dialer.Show();
                            }
                            break;

                        case "MONITOR":
                            cState.shortConnectionID = shortConnectionID;
                            cState.Command = CommandsTypes.CmdsType.monitor;
                            // MonitorReply is attached before the monitor command goes out, so the
                            // row is listening when the reply comes.
                            cvf.EvtCmdAckReceived -= cvf.InfoRowsList[yPos].MonitorReply;
                            cvf.EvtCmdAckReceived += cvf.InfoRowsList[yPos].MonitorReply;
                            cvf.On_CallCommandReceived(cState);
                            break;
                    }
                    break;
                case "btnAction":
                    switch ((string)btn.Content)
                    {
                        case "OPEN DOOR":
                            if (CheckMyExtIsConnected())
                            {
                                MessageBox.Show("Please HOLD current call before!");
                                return;
                            }
                            cState.shortConnectionID = shortConnectionID;
                            // The part of the ID before the first colon is sent as the group, the
                            // same split ANSWER GROUP uses.
                            cState.group = shortConnectionID.Split(':')[0];
                            cState.Command = CommandsTypes.CmdsType.open_dorr;
                            cvf.On_CallCommandReceived(cState);
                            break;
                        case "TRANSFER":                         
                            if (cvf.dialer != null)
                            {
                                // Unlike REDIRECT, this reuse path also brings the dialer into
                                // view and shows it again.
                                cvf.dialer.WindowState = WindowState.Normal;
                                cvf.dialer.Reload(cvf.core, shortConnectionID, "transfer");
                                cvf.dialer.BringIntoView();
                                cvf.dialer.Show();
                                return;
                            }
                            else
                            {
                                cvf.dialer = new Dialer(cvf.core, shortConnectionID, "transfer",cvf.Left, cvf.Top, cvf.Top + cvf.Height);
                                cvf.dialer.CommandSending += cvf.Translate_Command;
                                cvf.dialer.EventStartSMS_Request += cvf.Dialer_EventStartSMS_Request;
                                cvf.EvtCmdAckReceived += cvf.dialer.AckReceived;
                                cvf.dialer.Show();
                            }
                            break;
                        case "DIAL":
                            if (cvf.dialer != null)
                            {
                                cvf.dialer.WindowState = WindowState.Normal;
                                // DIAL opens the dialer in hold mode on callSt.heldInitiatedScID
                                // rather than on the clicked row's short connection ID.
                                cvf.dialer.Reload(cvf.core, callSt.heldInitiatedScID, "hold");
                                cvf.dialer.BringIntoView();
                                cvf.dialer.Show();
                                return;
                            }
                            else
                            {
                                cvf.dialer = new Dialer(cvf.core, callSt.heldInitiatedScID, "hold", cvf.Left, cvf.Top, cvf.Top + cvf.Height);
                                cvf.dialer.CommandSending += cvf.Translate_Command;
                                cvf.dialer.EventStartSMS_Request += cvf.Dialer_EventStartSMS_Request;
                                cvf.EvtCmdAckReceived += cvf.dialer.AckReceived;
                                cvf.dialer.Show();
                            }
                            break;
                        case "RECORD":
                            cvf.EvtCmdAckReceived -= cvf.InfoRowsList[yPos].RecordReply;
                            cvf.EvtCmdAckReceived += cvf.InfoRowsList[yPos].RecordReply;
                            cState.shortConnectionID = shortConnectionID;
                            // Recording is started by the monitor command. The row's RecordReply
                            // handles the reply, and the room's display is set to a recording
                            // warning.
                            cState.Command = CommandsTypes.CmdsType.monitor;
                            cvf.On_CallCommandReceived(cState);
                            cvf.On_TestCallCommandReceived("SET DISPLAY", "TEST", "Warning! Recording.", cState.CallStNr.ToString(), false);
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// "Connected" means the call's short ID begins with this extension and its status is one
        /// of the active talk states.
        /// </summary>
        private bool CheckMyExtIsConnected()
        {
            // Every row is checked, so a connected call in any room blocks the action, not just
            // one in the clicked room.
            foreach (CallStateVisualizator a in cvf.InfoRowsList)
            {
                // Only calls whose ID prefix before the first colon equals MyExt count; for MyExt
                // "201", ID "201:7" matches and "2015:7" does not.
                if (a.CurrCallState.shortConnectionID != null && a.CurrCallState.shortConnectionID.Split(':')[0] == cvf.settings.MyExt)
                {
                    // Any status containing "screened_transferred", such as
                    // "co_to_ext_screened_transferred", counts as connected, whereas the other
                    // states must match exactly.
                    if (a.CurrCallState.CallStatus == "established" || a.CurrCallState.CallStatus == "conferenced" || a.CurrCallState.CallStatus == "conf_minus" || a.CurrCallState.CallStatus == "retrieved" || a.CurrCallState.CallStatus.Contains("screened_transferred"))
                        return true;
                }
            }
            // Reached when no row on this extension is in an active talk state, which includes an
            // empty row list.
            return false;
        }
    }
}
