/*
 * Builds one LIST_ASSIGN command for the calling device and raises it through CommandSending,
 * which the constructor wires to the owning form's Translate_Command. The three list buttons set
 * mode to "operator", "BL" or "IL" and show the period editor. Only the operator mode also fills
 * extList from the station entries in Core.Core.pbx_dss_parms_list. Apply fills the shared
 * cli_command from the mode, the period editor and the chosen list item, raises the event, and
 * then closes the window whether or not anything was sent.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using DSS_Panel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Core;

namespace CallView
{
    /// <summary>
    /// Interaction logic for AssignBox.xaml
    /// </summary>
    public partial class AssignBox : Window
    {
        /// <summary>
        /// The same instance is reused for every Apply: each branch overwrites its fields, and that
        /// same object is passed to the handlers every time.
        /// </summary>
        public ComState.CommandState cli_command = new ComState.CommandState() { ArgList = new List<string>() };
        public event CommandSendingHandler CommandSending;

        CallViewForm cvf;
        List<string> choosedDN;
        List<string[]> choosed_parms_list;
        string calling_device;
        /// <summary>
        /// Starts as "operator" while extList is collapsed and empty, so pressing Apply before any
        /// mode button finds SelectedIndex at -1, sends nothing and just closes.
        /// </summary>
        string mode = "operator";
        TimeSpan zero_ts = new TimeSpan(0, 0, 0, 0);

        public AssignBox(string _calling_dev, CallViewForm callViewForm)
        {
            InitializeComponent();
            cvf = callViewForm;
            calling_device = _calling_dev;
            this.txbNumber.Text = calling_device;
            this.lblFor_Period.Visibility = Visibility.Collapsed;
            this.tsEditor.Visibility = Visibility.Collapsed;
            this.extList.Visibility = Visibility.Collapsed;
            this.lblToOperators.Visibility = Visibility.Hidden;
            choosedDN = new List<string>();
            choosed_parms_list = new List<string[]>();
            tsEditor.Value = DateTime.Now;
            // Because of this subscription, every command built here reaches the form's
            // Translate_Command synchronously through On_Command_Sending.
            CommandSending += cvf.Translate_Command;

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A form lower than 380 gets the box 360 pixels above its top, e.g. form Top 500 gives
            // Top 140; otherwise the box goes 20 pixels below the form's bottom edge.
            if (cvf.Top > 380)
                this.Top = cvf.Top - (560 - 200);
            else
            {
                this.Top = cvf.Top + cvf.Height + 20;
            }

            this.Left = cvf.Left + 250;
            this.Topmost = true;
        }

        private void rectWE_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void BlackList_Click(object sender, RoutedEventArgs e)
        {
            this.lblFor_Period.Visibility = Visibility.Visible;
            this.tsEditor.Visibility = Visibility.Visible;
            this.extList.Visibility = Visibility.Collapsed;
            this.lblToOperators.Visibility = Visibility.Hidden;
            // Dropping the source discards the station list that ToOperator_Click built, so only
            // that handler refills it.
            extList.ItemsSource = null;
            mode = "BL";
        }

        private void IgnoreList_Click(object sender, RoutedEventArgs e)
        {
            this.lblFor_Period.Visibility = Visibility.Visible;
            this.tsEditor.Visibility = Visibility.Visible;
            this.extList.Visibility = Visibility.Collapsed;
            this.lblToOperators.Visibility = Visibility.Hidden;
            extList.ItemsSource = null;
            mode = "IL";
        }

        private void ToOperator_Click(object sender, RoutedEventArgs e)
        {
            this.lblFor_Period.Visibility = Visibility.Visible;
            this.tsEditor.Visibility = Visibility.Visible;
            this.extList.Visibility = Visibility.Visible;
            this.lblToOperators.Visibility = Visibility.Visible; ;
            this.extList.MaxHeight = 160;
            this.extList.Height = this.extList.MaxHeight;
            this.extList.VerticalContentAlignment = VerticalAlignment.Stretch;

            // Clearing both lists first keeps repeated clicks from piling up duplicate entries.
            choosed_parms_list.Clear();
            choosedDN.Clear();

            foreach (var ext in Core.Core.pbx_dss_parms_list)
            {
                // Index 2 holds the device category, index 1 the DN and index 4 the name, so each
                // station shows as "DN: name", e.g. "201: A".
                if (ext[2] == "station")
                {
                    choosed_parms_list.Add(ext);
                    choosedDN.Add(ext[1] + ": " + ext[4]);
                }
            }

            // This entry is not a station; at Apply its text before any colon, trimmed, becomes
            // "Clear assigns" and is sent as dialed.
            choosedDN.Insert(0, " Clear assigns");
            extList.ItemsSource = choosedDN;
            // An empty property name sorts the items by their own string value, but only in the
            // view, and choosedDN keeps its order, which is why Apply reads SelectedItem rather
            // than an index into the list.
            extList.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("", System.ComponentModel.ListSortDirection.Ascending));
            mode = "operator";
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            if (mode == "operator")
            {
                if (extList.SelectedIndex != -1)
                {
                    // Arg01 is always now, and Arg02 is also now unless the editor holds a time
                    // after today's midnight. At noon, an editor value of today 08:00 or of
                    // tomorrow 10:00 is sent as Arg02, while yesterday's date falls back to now.
                    // Both use the server culture format.
                    cli_command.Arg01 = DateTime.Now.ToString(Core.Core.serverCultureInfo);
                    cli_command.Arg02 = DateTime.Now.ToString(Core.Core.serverCultureInfo);
                    if (tsEditor.Value.HasValue && tsEditor.Value.Value > DateTime.Now.Date)
                        cli_command.Arg02 = tsEditor.Value.Value.ToString(Core.Core.serverCultureInfo);
                    cli_command.Arg03 = calling_device;
                    // "201: A" yields "201".
                    string operatorNumber = this.extList.SelectedItem.ToString().Split(':')[0].Trim(' ');
                    cli_command.CmdCat = ComState.CommandsTypes.CmdCategory.ExternalCommand;
                    cli_command.Command = ComState.CommandsTypes.CmdsType.LIST_ASSIGN;
                    cli_command.sender = ComState.CmdSender.CmdSenderCategory.LANserver;
                    cli_command.dialed = operatorNumber;
                    On_Command_Sending(cli_command);
                }
            }

            if (mode == "BL")
            {
                cli_command.Arg01 = DateTime.Now.ToString(Core.Core.serverCultureInfo);
                cli_command.Arg02 = DateTime.Now.ToString(Core.Core.serverCultureInfo);
                if (tsEditor.Value.HasValue && tsEditor.Value.Value > DateTime.Now.Date)
                    cli_command.Arg02 = tsEditor.Value.Value.ToString(Core.Core.serverCultureInfo);
                cli_command.Arg03 = calling_device;
                // Here dialed carries the mode code instead of an operator number, and no list
                // selection is needed.
                cli_command.dialed = "BL";
                cli_command.CmdCat = ComState.CommandsTypes.CmdCategory.ExternalCommand;
                cli_command.Command = ComState.CommandsTypes.CmdsType.LIST_ASSIGN;
                cli_command.sender = ComState.CmdSender.CmdSenderCategory.LANserver;

                On_Command_Sending(cli_command);
            }

            if (mode == "IL")
            {
                cli_command.Arg01 = DateTime.Now.ToString(Core.Core.serverCultureInfo);
                cli_command.Arg02 = DateTime.Now.ToString(Core.Core.serverCultureInfo);
                if (tsEditor.Value.HasValue && tsEditor.Value.Value > DateTime.Now.Date)
                    cli_command.Arg02 = tsEditor.Value.Value.ToString(Core.Core.serverCultureInfo);
                cli_command.Arg03 = calling_device;
                cli_command.dialed = "IL";
                cli_command.CmdCat = ComState.CommandsTypes.CmdCategory.ExternalCommand;
                cli_command.Command = ComState.CommandsTypes.CmdsType.LIST_ASSIGN;
                cli_command.sender = ComState.CmdSender.CmdSenderCategory.LANserver;
                On_Command_Sending(cli_command);
            }

            // Runs in every mode, including when the operator branch sent nothing.
            Close();
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The null check lets the box work with no subscribers.
        /// </summary>
        protected virtual void On_Command_Sending(ComState.CommandState cli_command)
        {
            if (CommandSending != null)
            {
                CommandSending.Invoke(cli_command);
            }
        }
    }
}
