/*
 * Keeps the call view's list of call rows in step with incoming call states. ListUpdate matches a
 * state to a row by its room number: "canceling" tears that row down, "failed" forwards a failure
 * notice to the dialer, and any other status refreshes the row. A state with no matching row
 * builds, styles and docks a new row, then may launch the customer card and an external popup.
 * Core and the form sit in static fields, so the constructor must run before ListUpdate, and each
 * ListUpdate sets the form that the click handler and helpers later use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

using ComState;
using LaNet;
using LaNet.Contact;
using Core.Interaction;

using DialerPanel;
using Core;
using CallPopup;

namespace CallView
{
    public class StatesUpdater
    {
        /// <summary>
        /// Shared by all instances; each construction replaces it.
        /// </summary>
        private static Core.Core core;

        /// <summary>
        /// Set on every ListUpdate call and read by the static handlers and helpers afterwards.
        /// </summary>
        private static CallViewForm callView;

        public StatesUpdater(Core.Core _core)
        {
            core = _core;
        }

        public static void ListUpdate(CallViewForm _callView, CIDLL.CallState CallSt)
        {
            callView = _callView;
            int yPos = -2;
            foreach (CallStateVisualizator a in callView.InfoRowsList)
            {
                // The status checks run per row inside the loop, so a canceling or failed state
                // only acts on the row whose roomNr matches.
                if (CallSt.CallStatus == "canceling")
                {
                    if (CallSt.CallStateNr == a.roomNr)
                    {
                        // A new delegate over the same target and method removes the matching
                        // subscription, so the closed row stops receiving acks.
                        callView.EvtCmdAckReceived -= new AckReceivedHandler(a.NewShortConnID);
                        callView.EvtCmdAckReceived -= new AckReceivedHandler(a.MonitorReply);
                        callView.EvtCmdAckReceived -= new AckReceivedHandler(a.RecordReply);
                        // The counts assume each panel holds at least that many children;
                        // RemoveRange throws if it holds fewer.
                        a.infoStPanel.Children.RemoveRange(0, 6);
                        a.btnStPanel.Children.RemoveRange(0, 2);
                        a.dkPanel.Children.RemoveRange(0, 3);
                        a.globStPanel.Children.RemoveRange(0, 2);
                        callView.mainPanel.Children.Remove(a.globStPanel);
                        a.yPosition = -2;
                        a.RefreshCallsInFront(CallSt.calls_in_front, CallSt);
                        a.miAddContactCalled.Click -= addToLocalSD_Click;
                        a.miAddContactCalling.Click -= addToLocalSD_Click;
                        a.miAddContactConnected.Click -= addToLocalSD_Click;
                        a.Close();
                        // Removing from InfoRowsList inside its own foreach only works because the
                        // method returns right after; continuing the loop would throw on the
                        // changed collection.
                        callView.InfoRowsList.Remove(a);
                        // Drops the customer card menu entry tied to this row; the break is needed
                        // because Items changed during its enumeration.
                        foreach (var cardMenuItem in callView.btnCard.ContextMenu.Items)
                        {
                            if (((MenuItem)cardMenuItem).Tag != null)
                            {
                                // Any tagged item is assumed to carry a CallState, as set in
                                // SetCustomerCardButtonMenu.
                                if (((CIDLL.CallState)((MenuItem)cardMenuItem).Tag).InforowID == a.CurrCallState.InforowID)
                                {
                                    callView.btnCard.ContextMenu.Items.Remove(cardMenuItem);
                                    break;
                                }
                            }
                        }
                        // A synthetic acknowledged command tells the open dialer that the called
                        // party hung up.
                        if (callView.dialer != null)
                        {
                            CommandState cState = new CommandState();
                            cState.sender = CmdSender.CmdSenderCategory.CallView;
                            cState.shortConnectionID = CallSt.shortConnectionID;
                            cState.Command = CommandsTypes.CmdsType.called_hangup_alert;
                            cState.Ack = true;
                            callView.AckRecieved(cState);
                        }
                        // Recomputed after removal so the queue banner no longer counts the closed
                        // row.
                        RefreshAllCallsInFront(callView);
                        return;
                    }
                }
                // A failed call keeps its row; the dialer gets show_failed_call with failState in
                // Arg03.
                if (CallSt.CallStatus == "failed")
                {
                    if (CallSt.CallStateNr == a.roomNr)
                    {
                        if (callView.dialer != null)
                        {
                            CommandState cState = new CommandState();
                            cState.sender = CmdSender.CmdSenderCategory.CallView;
                            cState.shortConnectionID = CallSt.shortConnectionID;
                            cState.Command = CommandsTypes.CmdsType.show_failed_call;
                            cState.Arg03 = CallSt.failState;
                            cState.Ack = true;
                            callView.AckRecieved(cState);
                        }
                        return;
                    }
                }
                if (CallSt.CallStateNr == a.roomNr)
                {
                    a.CurrCS(CallSt);
                    // The row's index in the list is passed to Stat_Check, and its result replaces
                    // the form's stored width.
                    yPos = callView.InfoRowsList.IndexOf(a);
                    callView.width = a.Stat_Check(yPos, (int)callView.Width);
                    RefreshAllCallsInFront(callView);
                    // On SIP and sip_UT ports a row without ringing leaves the panel's visibility
                    // as it was; other ports collapse it.
                    if (CallSt.ringerActivated)
                    {
                        a.globStPanel.Visibility = Visibility.Visible;
                    }
                    else if (Core.Core.MyPortType != CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.sip_UT && Core.Core.MyPortType != CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.sip)
                    {
                        a.globStPanel.Visibility = Visibility.Collapsed;
                    }
                    // Refresh Customer Card
                    if((CallEventsToRunCard)core.settings.CustomerCardSetts.RunCardOnEvt == CallEventsToRunCard.answeredCall)
                    { 
                        // On this path the card menu is only refreshed when the card is set to run
                        // on answer and the call is now established or a screened transfer.
                        if(CallSt.CallStatus == "established" || CallSt.CallStatus == "co_to_ext_screened_transferred")
                        {
                            SetCustomerCardButtonMenu(a);
                        }
                    }
                    // Refresh Customer Card
                    PopupView();
                    return;
                }
            }

            // No row matched, so this state starts a new row.
            CallStateVisualizator infoRowNew = new CallStateVisualizator(CallSt, callView.settings.myExt, callView);
            infoRowNew.infoStPanel.Orientation = Orientation.Horizontal;

            infoRowNew.infoStPanel.Background = Brushes.Transparent;
            infoRowNew.infoStPanel.Height = 30;

            infoRowNew.infoStPanel.Focusable = false;
            infoRowNew.infoStPanel.Margin = new Thickness(5, 1, 0, 1);
            infoRowNew.infoStPanel.HorizontalAlignment = HorizontalAlignment.Left;
            // Labels get a common font, with the "Indicator" label shrunk to 8 points in a 30 by
            // 12 box and "First"/"Second" at 12; other controls are added unstyled.
            foreach (UIElement ui in infoRowNew.controls_list)
            {
                if (ui is Label)
                {
                    Label l = (Label)ui;
                    l.FontFamily = new FontFamily("Franklin Gothic");
                    l.FontSize = 18;
                    l.FontStyle = FontStyles.Normal;
                    l.VerticalAlignment = VerticalAlignment.Center;
                    l.HorizontalAlignment = HorizontalAlignment.Center;
                    l.Focusable = false;
                    // Labels take no mouse hits, so clicks reach the row beneath them.
                    l.IsHitTestVisible = false;
                    if (l.Name == "Indicator")
                    {
                        l.FontSize = 8;
                        l.Width = 30;
                        l.Height = 12;
                    }
                    if(l.Name == "First" || l.Name == "Second")
                    {
                        l.FontSize = 12;
                    }
                }
                infoRowNew.infoStPanel.Children.Add(ui);
            }
            // Setup DockPanel
            infoRowNew.dkPanel.LastChildFill = false;
            // With LastChildFill off, the clock added last is not stretched; right-docked items
            // stack inward in add order: copy button, then card button, then clock.
            infoRowNew.dkPanel.MinWidth = 430;

            // Add items to DockPanel
            DockPanel.SetDock(infoRowNew.infoStPanel, Dock.Left);
            infoRowNew.dkPanel.Children.Add(infoRowNew.infoStPanel);
            infoRowNew.dkPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
            infoRowNew.dkPanel.VerticalAlignment = VerticalAlignment.Center;

            infoRowNew.infoStPanel.HorizontalAlignment = HorizontalAlignment.Left;

            // Add copy button
            DockPanel.SetDock(infoRowNew.btnCopyNumber, Dock.Right);
            infoRowNew.dkPanel.Children.Add(infoRowNew.btnCopyNumber); infoRowNew.btnCopyNumber.Margin = new Thickness(0, 0, 10, 0);

            // Add open db card button
            DockPanel.SetDock(infoRowNew.btnOpenDbCard, Dock.Right);
            // Hidden rather than Collapsed keeps the card button's space, so the clock does not
            // shift when it appears.
            infoRowNew.dkPanel.Children.Add(infoRowNew.btnOpenDbCard); infoRowNew.btnOpenDbCard.Visibility = Visibility.Hidden; infoRowNew.btnOpenDbCard.Margin = new Thickness(0, 0, 10, 0);


            // Add call timer
            DockPanel.SetDock(infoRowNew.lblClock, Dock.Right);
            infoRowNew.lblClock.FontFamily = callView.clockFont;
            infoRowNew.lblClock.Margin = new Thickness(20, 2, 10, 0);
            infoRowNew.dkPanel.VerticalAlignment = VerticalAlignment.Center;
            infoRowNew.dkPanel.Children.Add(infoRowNew.lblClock);


            // These subscriptions are undone in the canceling branch before the row is closed.
            infoRowNew.miAddContactCalled.Click += new RoutedEventHandler(addToLocalSD_Click);
            infoRowNew.miAddContactCalling.Click += new RoutedEventHandler(addToLocalSD_Click);
            infoRowNew.miAddContactConnected.Click += new RoutedEventHandler(addToLocalSD_Click);

            if (CallSt.ringerActivated)
            {
                infoRowNew.globStPanel.Visibility = Visibility.Visible;
            }
            else
            {
                // Unlike an update, a new row on a SIP or sip_UT port shows the panel even without
                // ringing.
                if(Core.Core.MyPortType == CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.sip_UT || Core.Core.MyPortType == CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.sip)
                    infoRowNew.globStPanel.Visibility = Visibility.Visible;
                else
                    infoRowNew.globStPanel.Visibility = Visibility.Collapsed;
            }

            // The row is added before taking its index, so yPos is the last index.
            callView.InfoRowsList.Add(infoRowNew);
            yPos = callView.InfoRowsList.IndexOf(infoRowNew);
            callView.width = infoRowNew.Stat_Check(yPos, (int)callView.Width);

            // Customer CARD
            SetCustomerCardButtonMenu(infoRowNew);
            // Customer CARD

            PopupView();
            // The external popup is only considered when a row is created, not on later updates.
            CheckCallPopup(callView, infoRowNew);
        }

        /// <summary>
        /// Adds a customer card menu entry for a row and launches the card. A LOCAL call goes ahead
        /// only when IVR launching is enabled and its caller is a listed IVR extension; the row's
        /// Calling_dev is then passed to the launcher as RunOnRemote.
        /// </summary>
        private static void SetCustomerCardButtonMenu(CallStateVisualizator infoRowNew)
        {
            string RunOnRemote = string.Empty;

            if (infoRowNew.CurrCallState.dir_zone.Contains("LOCAL"))
            {
                if (!core.settings.CustomerCardSetts.RunOnCallFromSipIVR)
                    return;
                if (!core.settings.CustomerCardSetts.IvrExts.Contains(infoRowNew.CurrCallState.calling_dev))
                    return;
                else
                {
                    RunOnRemote = infoRowNew.Calling_dev;
                }
            }

            MenuItem itemToAdd = new MenuItem();
            if (infoRowNew.CurrCallState.dir_zone.StartsWith("INC_"))
            {
                // An IVR call shows the caller the IVR passed on (RunOnRemote), any other incoming
                // call its caller. A direction that is neither INC_ nor OUT_ leaves the header unset.
                itemToAdd.Header = (!string.IsNullOrEmpty(RunOnRemote) ? RunOnRemote : infoRowNew.CurrCallState.calling_dev);
            }
            if (infoRowNew.CurrCallState.dir_zone.StartsWith("OUT_"))
            {
                itemToAdd.Header = infoRowNew.CurrCallState.called_dev;
            }
            // The Tag keeps the CallState so the canceling branch can find this entry by
            // InforowID.
            itemToAdd.Click += callView.MenuItemCustomerCard_Click;
            itemToAdd.Tag = infoRowNew.CurrCallState;
            CustomerCardLauncher.LaunchCard(core, infoRowNew.CurrCallState, RunOnRemote);
            
            // Checked after LaunchCard, so it sees the state as the launch left it; the entry is
            // only added when the card is open.
            if (infoRowNew.CurrCallState.IsCustomerCardOpen)
            {
                callView.btnCard.ContextMenu.Items.Add(itemToAdd);
            }
        }

        /// <summary>
        /// Opens the panel if any row is ringing, calling PanelShowHide once per ringing row.
        /// </summary>
        private static void PopupView()
        {
            foreach (CallStateVisualizator a in callView.InfoRowsList)
            {
                if (a.CurrCallState.ringerActivated == true)
                {
                    callView.PanelShowHide(true);
                }
            }
        }

        /// <summary>
        /// Opens the contact form prefilled from the menu item's Tag and saves the result to the
        /// local speed dial.
        /// </summary>
        private static void addToLocalSD_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem)
            {
                MenuItem mItem = (MenuItem)sender;
                string mSender = mItem.Tag.ToString();
                string num = string.Empty;
                string name = string.Empty;
                // A tag shaped like "Name <number>" yields both parts; anything else takes its
                // first space-separated token as the number and leaves the name empty.
                if (mSender.Contains("<") && mSender.Contains(">") && mSender.EndsWith(">"))
                {
                    num = InfoRow.ExtractNumberOnly(mSender);
                    name = InfoRow.ExtractNameOnly(mSender);
                }
                else
                {
                    mSender = mSender.Split(' ')[0];
                    num = mSender;
                }
                // The text after the header's first colon, with leading spaces trimmed, becomes
                // the form's mode string, so the header must contain a colon.
                string newOrEditStr = mItem.Header.ToString().Split(':')[1].TrimStart(' ');
                SpeedDialContact sDialContact = new SpeedDialContact();
                sDialContact.ContactPhone = num;
                sDialContact.ContactName = name;
                sDialContact.ContactCenterID = Core.Core.ContactCenterID;
                sDialContact.Users = UsersArray.Add(null, Convert.ToInt64(core.userDbID));

                ContactForm cf = new ContactForm(newOrEditStr, sDialContact, core.settings.coAccess, callView.Left, callView.Top, callView.Top);
                cf.ShowDialog();
                // An empty phone or an action of 0 discards the form without saving.
                if (String.IsNullOrEmpty(cf.Contact.ContactPhone) || cf.action == 0)
                {
                    cf.Close();
                    return;
                }
                else
                {
                    foreach (SpeedDialContact local in Core.Core.localSpeedDial)
                    {
                        // An existing contact with the same display string stops the add.
                        SpeedDialContact sdContact = DialerPanel.Dialer.FindContactByDisplayString(cf.Contact.DisplayString);
                        if (!String.IsNullOrEmpty(sdContact.ContactPhone))
                        {
                            cf.Close();
                            return;
                        }
                    }
                    // The contact is stored locally, reported to core, and the dialer's speed dial
                    // items are rebuilt if a dialer is open.
                    Core.Core.localSpeedDial.Add(cf.Contact);
                    callView.core.SpeedDialContactAdded(cf.Contact);
                    if (callView.dialer != null)
                    {
                        callView.dialer.SetServerSpeedDialItems();
                    }
                    cf.Close();
                }
            }
        }

        /// <summary>
        /// Sums the positive queue counts across rows and sizes the banner to match. Rows reading
        /// "3", "x" and "2" give 5, a 40-high banner and "CALLS IN QUEUE: 5"; a total of 0
        /// collapses it to height 0.
        /// </summary>
        private static void RefreshAllCallsInFront(CallViewForm callView)
        {
            callView.callsInFront = 0;
            int cInFront = 0;
            foreach (CallStateVisualizator i in callView.InfoRowsList)
            {
                if (i.CallsInFront != null)
                {
                    // TryParse sets cInFront to 0 on failure, so a value from the previous row is
                    // not counted again.
                    Int32.TryParse(i.CallsInFront, out cInFront);
                    if (cInFront > 0)
                    {
                        callView.callsInFront += cInFront;
                    }
                }
            }
            if (callView.callsInFront > 0)
            {
                callView.dpCallsInFront.Height = 40;
                callView.txbCallsInFront.Text = "  CALLS IN QUEUE: " + callView.callsInFront;
            }
            else { callView.dpCallsInFront.Height = 0; }
        }


        /// <summary>
        /// Runs only with an external app configured as "popup=N" while the view is kept hidden,
        /// and only for incoming calls that are alerting, redirected or in overflow.
        /// </summary>
        private static void CheckCallPopup(CallViewForm callView, CallStateVisualizator infoRowNew)
        {
            if (callView.core.settings.Ext_app && !String.IsNullOrEmpty(callView.core.settings.Ext_app_path) && callView.core.settings.Ext_app_path.StartsWith("popup=") && callView.settings.KeepHidden)
            {
                if (infoRowNew.CurrCallState.dir_zone.StartsWith("INC") && ((infoRowNew.CurrCallState.CallStatus.StartsWith("alerting") || infoRowNew.CurrCallState.CallStatus.StartsWith("redirected")) || infoRowNew.CurrCallState.CallStatus.StartsWith("overflow")))
                {
                    // N is in seconds, so "popup=7" gives 7000 ms. A value that is not a number
                    // keeps the 5000 ms default.
                    int showtime = 5000;   // 5s default   
                    // A path with more than one "=", such as "popup=7=1", splits into more than
                    // two parts and keeps the default.
                    if (callView.core.settings.Ext_app_path.Split('=').Length == 2)
                    {
                        if (Int32.TryParse(callView.core.settings.Ext_app_path.Split('=')[1], out int seconds))
                        {
                            showtime = seconds * 1000;
                        }
                    }

                    // The popup object is not kept; its thread and window carry on by themselves.
                    InternalCallPopup popup = new InternalCallPopup(new string[] { infoRowNew.Calling_dev }, callView, showtime);
                }
            }
        }
    }
}
