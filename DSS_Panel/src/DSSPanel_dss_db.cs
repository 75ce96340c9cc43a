/*
 * Handles user actions on the panel: editing a slot name in place, clicking a state button to send
 * a call-control command, adding or deleting a block of ten slots, and reloading colors. A
 * double-click on a name box arms editing and subscribes a key handler; Return saves the name into
 * the slot list and the config file, and Escape restores the saved name. Button clicks read the
 * slot's DevStates entry and the connection ID kept in the button's hidden tooltip, then build a
 * CommandState and pass it to On_Command_Sending.
 */
namespace DSS_Panel
{
    public partial class DssPanel : System.Windows.Window
    {
        private void dss_nm_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (edit_now == true) return;
            edit_now = true;

            dss_nm_edit = (System.Windows.Controls.TextBox)sender;
            foreach (var el in DSS_MainGrid.Children)
            {
                if (el is System.Windows.Controls.TextBox)
                {
                    if (dss_nm_edit.Equals(el))
                    {
                        // The key handler is attached only while editing and is removed again on
                        // Return or Escape.
                        dss_nm_edit.KeyDown += new System.Windows.Input.KeyEventHandler(dss_nm_KeyDown);
                        dss_nm_edit.Background = System.Windows.Media.Brushes.LightSkyBlue;
                        dss_nm_edit.Focusable = true;
                        dss_nm_edit.Focus();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The name box's Tag still holds the last saved slot until Return copies the new text into
        /// it, which is why Escape can restore the old name from it.
        /// </summary>
        private void dss_nm_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            System.Windows.Controls.TextBox tb_dss = (System.Windows.Controls.TextBox)sender;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                edit_now = false;

                string[] cur_tag_ = (string[])tb_dss.Tag; 
                cur_tag_[4] = tb_dss.Text;
                System.Array.Copy(cur_tag_, (string[])tb_dss.Tag, 5);
                tb_dss.Clear();
                tb_dss.Text = cur_tag_[4];
                tb_dss.Background = System.Windows.Media.Brushes.Transparent;
                // A new delegate for the same method and target compares equal to the one added,
                // so this removes the subscription.
                tb_dss.KeyDown -= new System.Windows.Input.KeyEventHandler(dss_nm_KeyDown);
                tb_dss.Focusable = false;
                // Moving focus to the hidden rect button ends the edit visually, since the name
                // box is no longer focusable.
                System.Windows.Input.Keyboard.Focus(rect);

                // Finds the slot whose index string in field 0 matches, stores the name, and
                // copies the slot into the device label whose Tag has the same index, keeping that
                // label's copy current.
                for (int j = 0; j < dss_parms_list.Count; j++)
                {
                    if (dss_parms_list[j][0] == cur_tag_[0])
                    {
                        dss_parms_list[j][4] = cur_tag_[4];
                        System.Array.Copy(dss_parms_list[j], cur_tag_, 5);
                        foreach (var itemChild in DSS_MainGrid.Children)
                        {
                            if (itemChild is System.Windows.Controls.Label && (((System.Windows.Controls.Label)itemChild).Name) == "DssDN")
                            {
                                System.Windows.Controls.Label tt = (System.Windows.Controls.Label)itemChild;
                                if (((string[])tt.Tag)[0] == dss_parms_list.IndexOf(dss_parms_list[j]).ToString())
                                    System.Array.Copy(dss_parms_list[j], (string[])tt.Tag, 5);
                            }
                        }
                    }
                }
                
                dss_cfg.Save(dss_parms_list);
            }

            if (e.Key == System.Windows.Input.Key.Escape)
            {
                edit_now = false;
                tb_dss.Clear();
                string[] cur_tag_ = (string[])tb_dss.Tag;
                System.Array.Copy(cur_tag_, (string[])tb_dss.Tag, 5);
                tb_dss.Background = System.Windows.Media.Brushes.Transparent;
                tb_dss.KeyDown -= new System.Windows.Input.KeyEventHandler(dss_nm_KeyDown);
                tb_dss.Focusable = false;
                // The Tag was not changed while typing, so field 4 gives back the last saved name.
                tb_dss.Text = cur_tag_[4];
                System.Windows.Input.Keyboard.Focus(rect);
            }
        }

        /// <summary>
        /// Acts on the clicked slot's DevStates entry. An alerting slot is answered, or picked up
        /// when it is another device; an idle ("canceling") slot is called; a busy ("other") slot
        /// is cleared only when it is the user's own extension.
        /// </summary>
        private void btn_dss_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // No command is sent when the port type does not allow control.
            if (!Core.GetFromDN.CheckControlAbility(Core.Core.MyPortType))
                return;

            ComState.CommandState dss_cmd = new ComState.CommandState();
            dss_cmd.CmdCat = ComState.CommandsTypes.CmdCategory.ausfuehren;
            dss_cmd.sender = ComState.CmdSender.CmdSenderCategory.DSS;

            System.Windows.Controls.Button tb_dss = (System.Windows.Controls.Button)sender;
            // Brush references are compared, so buttons painted with the out-of-service or
            // not-exists brush do nothing.
            if (tb_dss.Background == colorSettings.ousBrush ||  tb_dss.Background == colorSettings.notExistsBrush)
                return;

            if (DevStates[(int)tb_dss.Tag].StartsWith("alerting") == true)
            {
                if (dss_parms_list[(int)tb_dss.Tag][1] == myExt)
                {
                    dss_cmd.Command = ComState.CommandsTypes.CmdsType.connect;
                    // ToolTip.ToString() gives the type name, a colon and a space, then the
                    // content; stripping that prefix leaves the ID stored by DeviceStateReceived
                    // or AckReceived.
                    dss_cmd.shortConnectionID = tb_dss.ToolTip.ToString().Replace("System.Windows.Controls.ToolTip: ", "");
                }
                else
                {
                    // For another ringing device, the second colon-separated field of its stored
                    // ID is compared with the same field from the own extension's button; when
                    // they are equal, the click sends nothing.
                    string myExtCallID = "";
                    foreach (var itemChild in DSS_MainGrid.Children)
                    {
                        if (itemChild is System.Windows.Controls.Button)
                        {
                            System.Windows.Controls.Button tt = (System.Windows.Controls.Button)itemChild;
                            if ((int)tt.Tag == MyExt_btnTag)
                            {
                                if (tt.ToolTip != null)
                                {
                                    myExtCallID = tt.ToolTip.ToString().Replace("System.Windows.Controls.ToolTip: ", "").Split(':')[1];
                                    break;
                                }
                            }
                        }
                    }
                    if (tb_dss.ToolTip.ToString().Replace("System.Windows.Controls.ToolTip: ", "").Split(':')[1] == myExtCallID)
                        return;
                    dss_cmd.Command = ComState.CommandsTypes.CmdsType.phoneWork;
                    dss_cmd.Arg01 = "*41";
                    dss_cmd.dialed = dss_parms_list[(int)tb_dss.Tag][1];
                    dss_cmd.shortConnectionID = tb_dss.ToolTip.ToString().Replace("System.Windows.Controls.ToolTip: ", "");
                }
                On_Command_Sending(dss_cmd);
            }
            if (DevStates[(int)tb_dss.Tag].StartsWith("canceling") == true)
            {
                // Slots with no type or type "none" do nothing when idle.
                if (dss_parms_list[(int)tb_dss.Tag][2] == "" || dss_parms_list[(int)tb_dss.Tag][2] == "none") return;

                dss_cmd.dialed = dss_parms_list[(int)tb_dss.Tag][1];
                // Trunk numbers get a prefix before dialing: "5" becomes "*37005", "12" becomes
                // "*37012".
                if (dss_parms_list[(int)tb_dss.Tag][2] == "networkInterface")
                    dss_cmd.dialed = (dss_parms_list[(int)tb_dss.Tag][1].Length > 1 ? "*370" : "*3700") + dss_parms_list[(int)tb_dss.Tag][1];
                // A slot whose number is "OT" dials the text in its name field instead.
                if (dss_parms_list[(int)tb_dss.Tag][1] == "OT")
                    dss_cmd.dialed = dss_parms_list[(int)tb_dss.Tag][4];
                dss_cmd.Command = ComState.CommandsTypes.CmdsType.phoneMakeCall;
                On_Command_Sending(dss_cmd);
            }
            if (DevStates[(int)tb_dss.Tag].StartsWith("other") == true)
            {
                if (dss_parms_list[(int)tb_dss.Tag][1] != myExt)
                    return;
                dss_cmd.Command = ComState.CommandsTypes.CmdsType.clearConnection;
                dss_cmd.shortConnectionID = tb_dss.ToolTip.ToString().Replace("System.Windows.Controls.ToolTip: ", "");
                On_Command_Sending(dss_cmd);
            }
        }

        /// <summary>
        /// Builds the block after the last one; from -1 this builds block 0.
        /// </summary>
        private void btnAddDssBlock_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DSS_block_ini(dss_block_nr + 1);
        }

        private void btnDeleteDssBlock_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DSS_MainGrid.ColumnDefinitions.Count == 0) return;

            System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show("Do you really want do delete last DSS Block?", "DSS Block Deleteing", System.Windows.MessageBoxButton.OKCancel);
            if (result == System.Windows.MessageBoxResult.Cancel)
                return;

            var forDel = new System.Collections.Generic.List<System.Windows.UIElement>();
            foreach (var itemChild in DSS_MainGrid.Children)
            {
                if (itemChild is System.Windows.Shapes.Rectangle)
                {
                    System.Windows.Shapes.Rectangle tt = (System.Windows.Shapes.Rectangle)itemChild;
                    // Removes the separator left of the last block, which carries the previous
                    // block number. Block 0 has none, so nothing matches there.
                    if ((int)tt.Tag == dss_block_nr - 1)
                    {
                        DSS_MainGrid.Children.Remove(tt);
                        break;
                    }
                }
            }
            // Children are collected first and removed afterwards, because the grid's children
            // cannot be removed while they are being enumerated.
            foreach (var itemChild in DSS_MainGrid.Children)
            {
                int colNr = System.Windows.Controls.Grid.GetColumn((System.Windows.UIElement)itemChild);
                if (colNr >= dss_block_nr * 5)
                {
                    forDel.Add((System.Windows.UIElement)itemChild);
                }
            }
            foreach (var itemChild in forDel)
            {
                DSS_MainGrid.Children.Remove(itemChild);
            }

            // Drops the block's five columns and its ten entries from each parallel list. For
            // example, with dss_block_nr 1, columns 5–9 and slots 10–19 go. When the count falls
            // to -1, the rows are cleared too.
            if (DSS_MainGrid.ColumnDefinitions.Count >= 5)
            {
                DSS_MainGrid.ColumnDefinitions.RemoveRange(dss_block_nr * 5, 5);
                dss_parms_list.RemoveRange(dss_block_nr * 10, 10);
                DevStates.RemoveRange(dss_block_nr * 10, 10);
                dcsList.RemoveRange(dss_block_nr * 10, 10);
                dss_block_nr--;
                if (dss_block_nr < 0) DSS_MainGrid.RowDefinitions.Clear();
                dss_cfg.Save(dss_parms_list);
            }
        }

        /// <summary>
        /// The dialog saves colors itself; they are read back from BaseDirectory + "dssColors" +
        /// fileName + ".xml", turned into brushes, and every button is repainted.
        /// </summary>
        private void btnColorSettings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DSS_Panel.ColorSettingsForm.ColorSetts form = new DSS_Panel.ColorSettingsForm.ColorSetts(colorSettings, fileName);
            form.ShowDialog();

            using (LaNet.Settings.CfgManager colorCfg = new LaNet.Settings.CfgManager(System.AppDomain.CurrentDomain.BaseDirectory + "dssColors" + fileName + ".xml", colorSettings))
            {
                colorCfg.DeserializeObjSettings();
                colorSettings = (ColorSettings)colorCfg.obj_settings;
                colorSettings.SetBrushes();
            }
            SetUpColors();
        }
    }
}
