/*
 * Applies device events to the panel; the events can arrive off the UI thread. Both object-taking
 * entry points marshal onto the window's Dispatcher and call the string overload. That overload
 * handles three kinds of event: "SETTINGS" reruns CheckStates and repaints every button, "ins" or
 * "ous" updates one device's service state, and any other value is a call state tracked per call
 * ID in dcsList and summed into DevStates. DevStates drives btn_dss_Click and the blink timer, and
 * the hidden tooltip on each button carries the scID that command building reads back.
 */
namespace DSS_Panel
{
    public partial class DssPanel : System.Windows.Window
    {

        public void DeviceStateReceived(LaNet.Call.BaseDeviceState deviceState)
        {
            // Dispatcher.Invoke runs the handler on the window's thread and blocks the caller
            // until it finishes.
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                this.DeviceStateReceived(deviceState.device, deviceState.deviceCallState, deviceState.callID, deviceState.newCallID, deviceState.scID);
            }));
        }

        public void DeviceServiceStateReceived(Core.DeviceServiceState deviceState)
        {

            this.Dispatcher.Invoke(new System.Action(() =>
            {
                // Service-state events carry no call IDs, so null is passed for all three.
                this.DeviceStateReceived(deviceState.device, deviceState.deviceServiceState, null, null, null);
            }));
        }

        public void DeviceStateReceived(string device, string deviceCallState, string CallID, string newCallID, string scID)
        {
            if (deviceCallState == "SETTINGS")
            {
                System.Windows.Media.SolidColorBrush buttonBrush = null;
                // Refreshes field 3 from the PBX list before choosing brushes.
                CheckStates();

                foreach (string[] itemState in dss_parms_list)
                {
                    //statement for button brush
                    if (string.IsNullOrEmpty(itemState[2]) || itemState[2].ToUpper() == "NONE")
                        buttonBrush = colorSettings.noneBrush;
                    if (itemState[2] == "station")
                        buttonBrush = itemState[1] == myExt ? colorSettings.myExtIdleBrush : colorSettings.extIdleBrush;
                    if (itemState[2] == "networkInterface")
                        buttonBrush = colorSettings.coLineBrush;
                    if (itemState[2] == "group")
                        buttonBrush = colorSettings.groupBrush;
                    if (itemState[2] == "onetouch")
                        buttonBrush = colorSettings.oneTouchBrush;
                    if (itemState[2] == "feature")
                        buttonBrush = colorSettings.featureBrush;
                    if (itemState[3] == "ous")
                        buttonBrush = colorSettings.ousBrush;
                    if (itemState[3] == "notExists")
                        buttonBrush = colorSettings.notExistsBrush;

                    foreach (var itemChild in DSS_MainGrid.Children)
                    {
                        if (itemChild is System.Windows.Controls.Button)
                        {
                            System.Windows.Controls.Button child = (System.Windows.Controls.Button)itemChild;
                            if ((int)child.Tag == dss_parms_list.IndexOf(itemState))
                            {
                                child.Background = buttonBrush;
                            }
                        }
                    }
                }
            }
            else if (deviceCallState == "ins" || deviceCallState == "ous")
            {
                // When no slot has the device, nothing is repainted, though the PBX list entry is
                // still updated.
                int index = ChangeStates(device, deviceCallState);
                System.Windows.Media.SolidColorBrush BtnDssBackColor = null;

                if (index != -1)
                {
                    foreach (var itemChild in DSS_MainGrid.Children)
                    {
                        if (itemChild is System.Windows.Controls.Button)
                        {
                            System.Windows.Controls.Button child = (System.Windows.Controls.Button)itemChild;

                            if ((int)child.Tag == index)
                            {
                                if (dss_parms_list[index][2] == "" || dss_parms_list[index][2].ToUpper() == "NONE")
                                    BtnDssBackColor = colorSettings.noneBrush;
                                if (dss_parms_list[index][2] == "station")
                                    BtnDssBackColor = dss_parms_list[index][1] == myExt ? colorSettings.myExtIdleBrush : colorSettings.extIdleBrush;
                                if (dss_parms_list[index][2] == "networkInterface")
                                    BtnDssBackColor = colorSettings.coLineBrush;
                                if (dss_parms_list[index][2] == "group")
                                    BtnDssBackColor = colorSettings.groupBrush;
                                if (dss_parms_list[index][2] == "onetouch")
                                    BtnDssBackColor = colorSettings.oneTouchBrush;
                                if (dss_parms_list[index][2] == "feature")
                                    BtnDssBackColor = colorSettings.featureBrush;
                                // Here "ous" is checked after "notExists", so "ous" wins when both
                                // could apply; SetCategoryColors uses the reverse order.
                                if (dss_parms_list[index][3] == "notExists")
                                    BtnDssBackColor = colorSettings.notExistsBrush;
                                if (dss_parms_list[index][3] == "ous")
                                    BtnDssBackColor = colorSettings.ousBrush;

                                child.Background = BtnDssBackColor;
                            }
                        }
                    }
                }
            }
            else //..."делаем общий статус"
            {
                System.Windows.Media.SolidColorBrush BtnDssBackColor = null;
                foreach (string[] item in dss_parms_list)
                {
                    //visualization dss device panel
                    BtnDssBackColor = SetCategoryColors(BtnDssBackColor, item);

                    if (item[1] == device)
                    {
                        bool CallIDexists = false;
                        string[] devCallState = null;
                        int index = dss_parms_list.IndexOf(item);
                        // dcsList[index] holds [state, callID] pairs for this slot. The pair for
                        // this CallID is found, and its ID is renamed when a newCallID is
                        // supplied.
                        foreach (var idItem in dcsList[index].devCallStates)
                        {
                            if (idItem[1] == CallID)
                            {
                                if (!string.IsNullOrEmpty(newCallID))
                                    idItem[1] = newCallID;
                                CallIDexists = true;
                                devCallState = idItem;
                                break;
                            }
                        }
                        if (!CallIDexists)
                        {
                            // An unknown call reuses the single idle entry with a null ID;
                            // otherwise it is appended as a new pair.
                            if (dcsList[index].devCallStates.Count == 1 && dcsList[index].devCallStates[0][1] == null)
                            {
                                dcsList[index].devCallStates[0][1] = CallID;
                                if (newCallID != "" && newCallID != null) dcsList[index].devCallStates[0][1] = newCallID;
                                dcsList[index].device = device;
                                dcsList[index].devCallStates[0][0] = deviceCallState;
                                devCallState = dcsList[index].devCallStates[0];
                            }
                            else
                            {
                                dcsList[index].device = device;
                                dcsList[index].devCallStates.Add(new string[] { deviceCallState, CallID });
                                devCallState = dcsList[index].devCallStates[dcsList[index].devCallStates.Count - 1];
                            }
                        }
                        devCallState[0] = deviceCallState;

                        //The program is not abel to correct statuses by standart, so I wrote own mechanizm to do it right

                        bool canceling = false;
                        bool canceling_ = true;
                        bool alerting = false;
                        bool alerting_ = false;
                        bool connected = false;
                        bool connected_ = false;

                        //A special blok for the canceling order
                        foreach (var item2 in dcsList[index].devCallStates)
                        {
                            if (item2[0] == "canceling")
                            {
                                canceling = true;  //perform any order
                            }
                            else
                            {
                                canceling = false;
                            }
                            canceling_ &= canceling; //if at leat one status is not correct so canceling_ is set false.
                                                     //This canceling_ is probably to clear all incorrect states

                            if (item2[0].StartsWith("alerting") || item2[0].Contains("blind"))
                            {
                                alerting = true;
                            }
                            else
                            {
                                alerting = false;
                            }
                            alerting_ |= alerting;

                            if (item2[0] != "canceling" && !item2[0].StartsWith("alerting") && !item2[0].Contains("blind"))
                            {
                                connected = true;
                            }
                            else
                            {
                                connected = false;
                            }
                            connected_ |= connected; //at least one incorrect status support
                        }
                        // When every call has ended, the slot returns to idle and its list shrinks
                        // back to one pair with a null ID, ready for the next call.
                        if (!alerting_ && !connected_ && canceling_)
                        {
                            DevStates[dss_parms_list.IndexOf(item)] = "canceling";
                            dcsList[index].devCallStates[0][1] = null;
                            dcsList[index].devCallStates.RemoveRange(1, dcsList[index].devCallStates.Count - 1);
                        }

                        if (alerting_ && !connected_ && !canceling_)
                            DevStates[dss_parms_list.IndexOf(item)] = "alerting";
                        if (connected_)
                            DevStates[dss_parms_list.IndexOf(item)] = "other";

                        // Any non-idle slot shows the in-use brush, with the own-extension variant
                        // for myExt.
                        if (DevStates[dss_parms_list.IndexOf(item)] != "canceling")
                            BtnDssBackColor = item[1] == myExt ? colorSettings.myExtInUseBrush : colorSettings.inUseBrush;

                        foreach (var itemChild in DSS_MainGrid.Children)
                        {
                            if (itemChild is System.Windows.Controls.Button)
                            {
                                System.Windows.Controls.Button child = (System.Windows.Controls.Button)itemChild;
                                if ((int)child.Tag == dss_parms_list.IndexOf(item))
                                {
                                    // The collapsed tooltip is never shown; it stores scID for
                                    // btn_dss_Click, and it is set only while the first call pair
                                    // is not "canceling".
                                    child.ToolTip = null;
                                    child.Background = BtnDssBackColor;

                                    System.Windows.Controls.ToolTip tip = new System.Windows.Controls.ToolTip();
                                    tip.Visibility = System.Windows.Visibility.Collapsed;

                                    string menu = "";

                                    if (dcsList[index].devCallStates[0][0] != "canceling")
                                    {
                                        menu = scID;
                                        tip.Content = menu;
                                        child.ToolTip = tip;
                                    }
                                    else
                                    {
                                        child.ToolTip = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the incoming color unchanged when no rule matches. Later checks override earlier
        /// ones, so "notExists" beats every type.
        /// </summary>
        private System.Windows.Media.SolidColorBrush SetCategoryColors(System.Windows.Media.SolidColorBrush color, string[] item)
        {
            if (item[2] == "" || item[2].ToUpper() == "NONE")
                color = colorSettings.noneBrush;
            if (item[2] == "station")
                color = item[1] == myExt ? colorSettings.myExtIdleBrush : colorSettings.extIdleBrush;
            if (item[2] == "networkInterface")
                color = colorSettings.coLineBrush;
            if (item[2] == "group")
                color = colorSettings.groupBrush;
            if (item[2] == "onetouch")
                color = colorSettings.oneTouchBrush;
            if (item[2] == "feature")
                color = colorSettings.featureBrush;
            if (item[3] == "ous")
                color = colorSettings.ousBrush;
            if (item[3] == "notExists")
                color = colorSettings.notExistsBrush;

            return color;
        }

        /// <summary>
        /// When an acknowledgement reports a changed connection ID, the own-extension button's
        /// hidden tooltip is replaced with the new ID, or with the old ID if the new one is empty.
        /// </summary>
        public void AckReceived(ComState.CommandState cmdAck)
        {
            if (cmdAck.shortNewConnectionID != cmdAck.shortConnectionID)
            {
                foreach (var itemChild in DSS_MainGrid.Children)
                {
                    if (itemChild is System.Windows.Controls.Button)
                    {
                        System.Windows.Controls.Button tt = (System.Windows.Controls.Button)itemChild;
                        if ((int)tt.Tag == MyExt_btnTag)
                        {
                            tt.ToolTip = null;
                            System.Windows.Controls.ToolTip tip = new System.Windows.Controls.ToolTip();
                            tip.Visibility = System.Windows.Visibility.Collapsed;
                            tip.Content = !string.IsNullOrEmpty(cmdAck.shortNewConnectionID) ? cmdAck.shortNewConnectionID : cmdAck.shortConnectionID;
                            tt.ToolTip = tip;
                        }
                    }
                }
            }
        }

        public event CommandSendingHandler CommandSending;
        /// <summary>
        /// Raises CommandSending only when there are subscribers; otherwise the command is dropped.
        /// </summary>
        protected virtual void On_Command_Sending(ComState.CommandState dss_cmd)
        {
            CommandSending?.Invoke(dss_cmd);
        }
    }
}
