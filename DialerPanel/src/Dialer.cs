/*
 * Builds call-control commands from the keypad, hook and transfer buttons of a WPF dialer window
 * and hands them to CommandSending subscribers; replies come back through AckReceived. Two string
 * fields drive the window: mode holds the call phase and state holds the reply status of the last
 * command. The one-shot ack_wait timer drops a wait that got no positive reply. Dialed numbers are
 * kept newest first in a recent list backed by a semicolon-separated text file in the application
 * folder. Three shared contact lists on Core.Core (local, PBX and station) feed one combo box,
 * whose Tag names the list shown and gates search, editing, deletion and SMS.
 */
using Core;
using Core.Utilits;
using LaNet.Contact;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using static ComState.CommandsTypes;

namespace DialerPanel
{
    /// <summary>
    /// Subscribers receive each command the dialer builds: dial digit, set mode, clear, consult,
    /// transfer conclude, redirect and the close notice. The window only raises them.
    /// </summary>
    public delegate void CommandSendingHandler(ComState.CommandState cmd);
    /// <summary>
    /// Raised with a contact found by number or built from the typed fields; the window only passes
    /// the contact on.
    /// </summary>
    public delegate void StartSMS_Request(SpeedDialContact contact);

    public partial class Dialer : Window, IDisposable
    {
        Core.Core core;
        /// <summary>
        /// Holds the last search result over the list named by cmbxSpeedDial.Tag; it is shown only
        /// when the search text is not empty.
        /// </summary>
        private List<SpeedDialContact> foundItems;
        /// <summary>
        /// Call phase as a plain string. The code compares it against off_hook, connected,
        /// digit_dialed, transfer, cons_hold, redirect, deflecting and hold, and null means no
        /// phase. It must be set before ConnectionID so that the setter picks the right button
        /// label.
        /// </summary>
        public string mode;
        /// <summary>
        /// Id of the consult call taken from an acknowledgement. Transfer_Conclude sends it beside
        /// ConnectionID, and its acknowledgement then makes it the ConnectionID.
        /// </summary>
        public string newConnectionID;
        public string holdingConnection;
        /// <summary>
        /// Copy of the latest command sent from the hook or transfer buttons; Dial_digit commands
        /// are not stored here.
        /// </summary>
        public ComState.CommandState lastCommand;

        private string connectionID;
        /// <summary>
        /// Setting the id relabels TransferBtn from the current mode. An empty id blanks the label,
        /// redirect or deflecting shows Redirect, hold leaves the label unchanged, and any other
        /// mode with a non-empty id shows Transfer.
        /// </summary>
        public string ConnectionID
        {
            get => connectionID;

            set
            {
                connectionID = value;

                if (string.IsNullOrEmpty(connectionID))
                {
                    TransferBtn.Content = "";
                }
                else if (mode != "redirect" && mode != "deflecting"
                        && mode != "hold")
                {
                    TransferBtn.Content = "Transfer";
                }
                else if (mode == "redirect" || mode == "deflecting")
                {
                    TransferBtn.Content = "Redirect";
                }
                else if (mode == "hold")
                {

                }
            }
        }

        /// <summary>
        /// LoadRecentContacts replaces this with the full path built from BaseDirectory and
        /// ContactCenterDssFileName before the file is read.
        /// </summary>
        private string lastDialedFile = "lastDialed.txt";

        /// <summary>
        /// The text box that last got focus. Keypad digits and the clear button go to the prefix
        /// only when this is txbxPrefix, and to the phone box otherwise, including when nothing has
        /// had focus yet.
        /// </summary>
        private TextBox lastFocused;
        /// <summary>
        /// Decides whether the hook button starts a call or ends one, and whether keypad digits are
        /// sent as Dial_digit or only typed.
        /// </summary>
        public bool on_hook = true;
        /// <summary>
        /// Set when a reply confirms the call or consult; ack_wait_Elapsed switches the hook image
        /// to hang-up only while this is true.
        /// </summary>
        public bool dial_ack = false;
        public bool connection_cleared_ack = false;
        public bool localSpeedDial = false;
        /// <summary>
        /// Reply status: WAIT_ACK after a command is sent, GOT_ACK when AckReceived accepts a
        /// positive reply, PREDIAL once the call is shown off hook, and null when idle or after a
        /// timeout.
        /// </summary>
        public string state = null;
        private Image OffHookBtnImage;
        /// <summary>
        /// Recent numbers, newest first. It is created once and cleared on reload, so the same
        /// instance stays bound to LCD_Screen.
        /// </summary>
        private ObservableCollection<SpeedDialContact> recentContactList;
        /// <summary>
        /// One-shot 1500 ms timer started after call commands; if it fires while state is still
        /// WAIT_ACK, the wait is abandoned.
        /// </summary>
        private System.Timers.Timer ack_wait = null;
        /// <summary>
        /// Auto-repeat timer for a held clear button; its interval shortens from 500 to 300 to 200
        /// ms while the button stays down.
        /// </summary>
        private System.Timers.Timer clearButtonPressedTimer = null;

        /// <summary>
        /// Places the window by the parent window or a saved position, loads the recent list, and
        /// runs Reload to apply the connection id and mode.
        /// </summary>
        public Dialer(Core.Core core, string _shortConnectionID, string _mode, double parentLeft,
                                                                  double parentTop, double parentBottom)
        {
            this.core = core;

            // The collection must exist before InitializeComponent so that LCD_Screen can be
            // pointed at it straight away.
            LoadRecentContacts();

            InitializeComponent();
            // Items are cleared before ItemsSource is set, because WPF rejects ItemsSource on a
            // control that still holds directly added items.
            LCD_Screen.Items.Clear();
            LCD_Screen.ItemsSource = null;
            LCD_Screen.ItemsSource = recentContactList;

            SetDialerPosition(parentLeft, parentTop, parentBottom);

            OffHookBtnImage = new Image();

            OffHookBtnImage.Source = new BitmapImage(new Uri
                   ("Resources/go_off_hook.png", UriKind.RelativeOrAbsolute));

            OffHookBut.Content = OffHookBtnImage;

            // Created before Reload, which sets ack_wait.Enabled and attaches the Elapsed handler
            // and would fail on a null timer.
            ack_wait = new System.Timers.Timer(1500);

            Reload(core, _shortConnectionID, _mode);

            // Until the licence reply has come, or when this licence entry's value is zero, SMS cannot be
            // started from the button.
            if (core.lcns == null || core.lcns.Item3[8].value == 0)
            {
                btnSendSMS.IsEnabled = false;
            }

            // False means the clear button is not held; ClearButtonPressedTimer_Elapsed deletes
            // only while Tag is true.
            btnClear.Tag = false;

            clearButtonPressedTimer = new System.Timers.Timer(500);
            clearButtonPressedTimer.Elapsed += ClearButtonPressedTimer_Elapsed;

            new LaNet.FORMS.TopmostSetter(this);
        }
        /// <summary>
        /// Resets the window for a connection id and mode; the constructor calls it, and so does
        /// Transfer_Button_Click with mode transfer. An id without a colon is looked up as a phone
        /// number and shown. An id containing a colon sets on_hook false and dial_ack true, and
        /// then lets mode choose the labels and whether the fields are cleared.
        /// </summary>
        public void Reload(Core.Core core, string connectionID, string _mode)
        {
            LoadRecentContacts();

            LCD_Screen.ItemsSource = null;
            LCD_Screen.ItemsSource = recentContactList;
            lblState.Content = string.Empty;

            // Stops any acknowledgement wait left from the previous use of the window.
            ack_wait.Enabled = false;

            mode = _mode;

            cmbxSpeedDial.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("ContactName",
                                                     System.ComponentModel.ListSortDirection.Ascending));

            // OrderOfParameters picks which contact string property the combo shows.
            if (core.settings.OrderOfParameters)
            {
                cmbxSpeedDial.DisplayMemberPath = "DisplayString";
            }
            else { cmbxSpeedDial.DisplayMemberPath = "ReverseDisplayString"; }

            // Assigned after mode so that the setter labels TransferBtn for the new mode.
            ConnectionID = connectionID;

            if (!string.IsNullOrEmpty(connectionID) && !connectionID.Contains(":"))
            {
                // When no list holds the number, a contact is made from the id with
                // core.settings.coAccess as prefix, so an unknown number still shows with that
                // prefix.
                SpeedDialContact contact = FindContactByPhone(connectionID);

                if (string.IsNullOrEmpty(contact.ContactPhone))
                {
                    contact = new SpeedDialContact
                    {
                        ContactPhone = connectionID,
                        Prefix = core.settings.coAccess
                    };
                }

                // Prefix is shown as "[p] " and a postfix as " [x]" after the phone; the dial
                // commands strip brackets and spaces again, so "[9] " and "5551234 [12]" dial as
                // "9555123412". The name is set last because txbxPhone_TextChanged clears
                // txblName.
                txbxPhone.Text = contact.ContactPhone + (string.IsNullOrEmpty(contact.Postfix) ? "" : " [" + contact.Postfix + "]");
                txbxPrefix.Text = string.IsNullOrEmpty(contact.Prefix) ? "" : "[" + contact.Prefix + "] ";
                txblName.Text = contact.ContactName;
                LCD_Screen.Tag = contact;
            }

            if (connectionID != null && connectionID.Contains(":"))
            {
                on_hook = false;
                dial_ack = true;

                this.Dispatcher.Invoke(() =>
                {
                    OffHookBtnImage.Source = new BitmapImage(new Uri
                                           ("Resources/go_off_hook.png", UriKind.RelativeOrAbsolute));

                    // Transfer and redirect clear the fields so that the target number can be
                    // typed. Connected shows the hang-up image, hold changes nothing, and any
                    // other mode keeps the off-hook image set just above.
                    switch (mode)
                    {

                        case "redirect":
                            TransferBtn.Content = "Redirect";
                            txbxPrefix.Text = string.Empty;
                            txbxPhone.Text = string.Empty;
                            break;
                        case "transfer":
                            TransferBtn.Content = "Transfer";
                            txbxPrefix.Text = string.Empty;
                            txbxPhone.Text = string.Empty;
                            break;
                        case "hold":
                            break;
                        case "connected":
                            TransferBtn.Content = "Transfer";
                            OffHookBtnImage.Source = new BitmapImage(new Uri
                                           ("Resources/go_on_hook.png", UriKind.RelativeOrAbsolute));
                            break;

                    }
                }
                );
            }

            // Reload runs again on each transfer, redirect, hold or picked number, so the handler is
            // removed before it is added, leaving one subscription.
            ack_wait.Elapsed -= ack_wait_Elapsed;
            ack_wait.Elapsed += ack_wait_Elapsed;

        }

        /// <summary>
        /// Rebuilds recentContactList from the file lastDialed plus ContactCenterDssFileName plus
        /// .txt in the application folder, creating an empty file first if none exists. Each line
        /// must hold at least five ';'-separated fields in the order SaveDialedList writes them:
        /// prefix, phone, name, postfix, time. Every line is inserted at index 0, so the last line
        /// written appears first.
        /// </summary>
        private void LoadRecentContacts()
        {
            if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "lastDialed" + Core.Core.ContactCenterDssFileName + ".txt"))
            {
                using (StreamWriter sw = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory
                                                        + "lastDialed" + Core.Core.ContactCenterDssFileName + ".txt")) { };
            }

            lastDialedFile = AppDomain.CurrentDomain.BaseDirectory + "lastDialed" + Core.Core.ContactCenterDssFileName + ".txt";

            if (recentContactList == null)
            {
                recentContactList = new ObservableCollection<SpeedDialContact>();
            }
            else { recentContactList.Clear(); }

            if (File.Exists(lastDialedFile))
            {
                using (StreamReader reader = new StreamReader(lastDialedFile, System.Text.Encoding.UTF8))
                {
                    while (!reader.EndOfStream)
                    {
                        // The line is split without quoting, so a ';' inside a field shifts the
                        // later fields. For example, "9;5551234;Ann;;t" gives prefix 9, phone
                        // 5551234, name Ann, an empty postfix and time t.
                        string item = reader.ReadLine();

                        SpeedDialContact contact = new SpeedDialContact
                        {
                            Prefix = item.Split(';')[0],
                            ContactPhone = item.Split(';')[1],
                            ContactName = item.Split(';')[2],
                            Postfix = item.Split(';')[3],
                            LastDialedTime = item.Split(';')[4]
                        };
                        recentContactList.Insert(0, contact);
                    }
                }
            }
        }

        public event CommandSendingHandler CommandSending;
        /// <summary>
        /// Raises CommandSending only when someone has subscribed; with no subscriber the command
        /// goes nowhere.
        /// </summary>
        protected virtual void On_Command_Sending(ComState.CommandState dialer_cmd)
        {
            if (CommandSending != null)
                CommandSending(dialer_cmd);
        }

        public event StartSMS_Request EventStartSMS_Request;
        /// <summary>
        /// Raises the SMS request only when a handler is attached; otherwise the contact is
        /// dropped.
        /// </summary>
        protected virtual void On_EventStartSMS_Request(SpeedDialContact contact)
        {
            if (EventStartSMS_Request != null)
            {
                { EventStartSMS_Request(contact); }
            }
        }

        /// <summary>
        /// The key handler is attached on activation and detached on deactivation. This keeps one
        /// subscription at a time and limits Backspace to the focused dialer.
        /// </summary>
        private void Dialer_Activated(object sender, EventArgs e)
        {
            this.KeyDown += Dialer_KeyDown;
        }

        private void Dialer_Deactivated(object sender, EventArgs e)
        {
            this.KeyDown -= Dialer_KeyDown;
        }

        /// <summary>
        /// Runs on a timer thread when ack_wait fires, and also directly from AckReceived with null
        /// arguments after a Set_Mode or Dial_digit reply; UI changes go through Dispatcher.Invoke.
        /// Only GOT_ACK and WAIT_ACK do anything.
        /// </summary>
        private void ack_wait_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            switch (state)
            {
                case null:
                    break;

                case "PREDIAL":
                    break;

                // With a connection and dial_ack true, the hook image becomes hang-up, on_hook
                // becomes false, state moves to PREDIAL and the timer stops. Without a connection,
                // or with dial_ack false, the timer stops and state returns to null.
                case "GOT_ACK":
                    if (ConnectionID != null)
                    {
                        if (dial_ack)
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                OffHookBtnImage.Source = new BitmapImage(new Uri
                                                                  ("Resources/go_on_hook.png", UriKind.RelativeOrAbsolute));
                                on_hook = false;
                            }
                            );
                            state = "PREDIAL";
                            ack_wait.Stop();
                            break;
                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() => ack_wait.Stop());
                        state = null;
                        break;
                    }
                    // Reached only when ConnectionID is set and dial_ack is false, since the other
                    // two paths break out earlier.
                    if (!dial_ack)
                    {
                        this.Dispatcher.Invoke(() => ack_wait.Stop());
                        state = null;
                    }
                    break;

                // The timer ran out without a positive reply, so the wait is dropped; the fields
                // and mode stay as they were.
                case "WAIT_ACK":
                    this.Dispatcher.Invoke(() => ack_wait.Stop());
                    state = null;
                    break;

            }
        }
        /// <summary>
        /// Each keypad button carries its digit in Tag. Off hook in any non-null mode other than
        /// transfer or redirect, the digit is shown and sent at once as Dial_digit on the current
        /// connection. In transfer or redirect it is only collected for the target number, and off
        /// hook with mode null it is dropped. On hook it goes to the field that last had focus.
        /// </summary>
        private void PadButton_Click(object sender, RoutedEventArgs e)
        {
            Button numButton = (Button)sender;

            if (on_hook == false)
            {
                if (mode != null && mode != "transfer" && mode != "redirect")
                {
                    txbxPhone.Text += numButton.Tag;
                    ComState.CommandState dial_cmd = new ComState.CommandState()
                    {
                        Command = CmdsType.Dial_digit,
                        sender = ComState.CmdSender.CmdSenderCategory.DLR,
                        newCall = false,
                        shortConnectionID = ConnectionID,
                        CmdCat = ComState.CommandsTypes.CmdCategory.Answer,
                        dialed = numButton.Tag.ToString()
                    };

                    On_Command_Sending(dial_cmd);
                }

                if (mode != null && (mode == "transfer" || mode == "redirect"))
                {
                    txbxPhone.Text += numButton.Tag;
                }
            }
            else
            {
                if (lastFocused != null && lastFocused.Name == "txbxPrefix")
                {
                    txbxPrefix.Text += numButton.Tag;
                }
                else
                {
                    txbxPhone.Text += numButton.Tag;

                    // A number longer than five characters gets core.settings.coAccess as prefix
                    // when none is typed; five or fewer clear the prefix. Typing the sixth digit
                    // of 123456 into an empty prefix fills it, and deleting back to 12345 empties
                    // it.
                    if (txbxPhone.Text.Length > 5)
                    {
                        if (string.IsNullOrEmpty(txbxPrefix.Text))
                        {
                            txbxPrefix.Text = core.settings.coAccess;
                        }
                    }
                    else { txbxPrefix.Text = string.Empty; }
                }
            }
        }

        /// <summary>
        /// Only acknowledgements from the DLR or Core senders are handled. A negative
        /// acknowledgement is ignored entirely, so state stays WAIT_ACK until ack_wait expires. An
        /// acknowledgement without shortConnectionID only sets state to GOT_ACK.
        /// </summary>
        public void AckReceived(ComState.CommandState cmdAck)
        {
            if (cmdAck.sender == ComState.CmdSender.CmdSenderCategory.DLR
                || cmdAck.sender == ComState.CmdSender.CmdSenderCategory.Core)
            {
                if (cmdAck.Ack)
                {
                    // Set before the command switch so that the direct ack_wait_Elapsed calls
                    // below see GOT_ACK.
                    state = "GOT_ACK";

                    if (!string.IsNullOrEmpty(cmdAck.shortConnectionID))
                    {
                        // Goes through the setter, so TransferBtn is relabelled from the mode held
                        // before this reply is handled.
                        ConnectionID = cmdAck.shortConnectionID;

                        if (!string.IsNullOrEmpty(cmdAck.shortNewConnectionID))
                        {
                            newConnectionID = cmdAck.shortNewConnectionID;
                        }

                        switch (cmdAck.Command)
                        {
                            // Mode becomes connected. The direct ack_wait_Elapsed call then sees
                            // GOT_ACK with dial_ack true, so it shows the hang-up image, moves
                            // state to PREDIAL and stops the timer without waiting for it to fire.
                            case CmdsType.Set_Mode:
                                dial_ack = true;
                                on_hook = false;
                                mode = "connected";
                                ack_wait_Elapsed(null, null);
                                this.Dispatcher.Invoke(() =>
                                {
                                    LCD_Screen.Text = cmdAck.dialed;
                                }
                                );
                                break;
                            // Handled like Set_Mode. Transfer_Button_Click accepts digit_dialed
                            // like connected.
                            case CmdsType.Dial_digit:
                                dial_ack = true;
                                on_hook = false;
                                mode = "digit_dialed";
                                ack_wait_Elapsed(null, null);
                                break;
                            case CmdsType.Transfer:
                                // Only busy and destoutoforder, in any letter case, change
                                // lblState: busy shows BUSY and destoutoforder shows UNREACHABLE,
                                // while other results leave the label. This branch and
                                // Clear_Connection write lblState directly, which WPF allows only
                                // on the window's thread.
                                switch (cmdAck.Arg03.ToLower())
                                {
                                    case "busy":
                                        lblState.Content = cmdAck.Arg03.ToUpper();
                                        break;
                                    case "destoutoforder":
                                        lblState.Content = "UNREACHABLE";
                                        break;
                                }
                                break;
                            // The call ended: the dialer is back on hook with mode null, and
                            // setting ConnectionID to null blanks TransferBtn through the setter.
                            case CmdsType.Clear_Connection:
                                connection_cleared_ack = true;
                                on_hook = true;
                                dial_ack = false;
                                mode = null;

                                this.Dispatcher.Invoke(() =>
                                {
                                    OffHookBtnImage.Source = new BitmapImage(new Uri
                                                    ("Resources/go_off_hook.png", UriKind.RelativeOrAbsolute));
                                }
                                );
                                lblState.Content = string.Empty;
                                ConnectionID = null;

                                break;
                            // The consult counts as dialed only when the reply carries the new
                            // connection id. No direct ack_wait_Elapsed call is made here, so the
                            // image changes when the running timer fires.
                            case CmdsType.New_Consult:
                                dial_ack = false;
                                if (!string.IsNullOrEmpty(cmdAck.shortNewConnectionID))
                                {
                                    dial_ack = true;
                                }
                                break;
                            // The consult call becomes the current connection before the window
                            // closes; Window_Closed then sends the close notice and saves the
                            // position.
                            case CmdsType.Transfer_Conclude:
                                ConnectionID = newConnectionID;
                                connection_cleared_ack = true;
                                on_hook = true;
                                this.Dispatcher.Invoke(() =>
                                {
                                    Close();
                                }
                                );
                                break;
                            // The call was passed on, so the window closes.
                            case CmdsType.Redirect:
                                connection_cleared_ack = true;
                                on_hook = true;
                                this.Dispatcher.Invoke(() => { Close(); });
                                break;
                        }
                    }
                }
            }
        }

        //Закрытие диалера по нажатию Крестика. Здесь происходит высвобождение ресурсов диалера.
        private void Window_Closed(object sender, EventArgs e)
        {
            // Detached before Close so that no late tick runs ack_wait_Elapsed against a closed
            // window.
            ack_wait.Elapsed -= ack_wait_Elapsed;
            ack_wait.Close();

            ComState.CommandState closeDialer = new ComState.CommandState()
            {
                CmdCat = ComState.CommandsTypes.CmdCategory.Disp,
                sender = ComState.CmdSender.CmdSenderCategory.DLR,
                Command = CmdsType.dlrDialer
            };

            // Tells subscribers through a Disp-category dlrDialer command that the dialer has
            // closed.
            On_Command_Sending(closeDialer);

            // Сохранение позиции окна диалера перед закрытием.
            LaNet.FORMS.FormPosition positionSettings = new LaNet.FORMS.FormPosition
            {
                X_position = this.Left,
                Y_position = this.Top
            };

            // Written to dialer_xy.xml relative to the working directory, which is the same path
            // SetDialerPosition reads on the next open.
            LaNet.Serialization.ObjectToXmlSerialization.SerializeObjSettings("dialer_xy.xml", positionSettings);
        }

        /// <summary>
        /// Backspace acts as the hook button, both to start a call and to hang up.
        /// </summary>
        private void Dialer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back) OffHookBtn_Click(sender, e);
        }

        /// <summary>
        /// Does nothing unless CheckControlAbility allows control for this port type. On hook it
        /// sends Set_Mode for a new call with the typed prefix and phone, records the number as
        /// recent and starts the acknowledgement wait. Off hook it ends the call, or in cons_hold
        /// it concludes the transfer.
        /// </summary>
        public void OffHookBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Core.GetFromDN.CheckControlAbility(Core.Core.MyPortType))
            {
                if (on_hook)
                {
                    lblState.Content = string.Empty;

                    ComState.CommandState new_connection_cmd = new ComState.CommandState()
                    {
                        shortConnectionID = ConnectionID,
                        Command = CmdsType.Set_Mode,
                        sender = ComState.CmdSender.CmdSenderCategory.DLR,
                        newCall = true,
                        CmdCat = ComState.CommandsTypes.CmdCategory.Answer,
                        dialed = (txbxPrefix.Text + txbxPhone.Text).Replace("[", "").Replace("]", "").Replace(" ", "")
                    };

                    // When LCD_Screen.Tag is empty or not marked IsFromList, the typed fields
                    // become a new recent entry. When Tag holds a contact picked from a speed-dial
                    // list, which is already at the top of recents, only its time is updated.
                    // Either way one line is appended to the file.
                    if (LCD_Screen.Tag == null || !((SpeedDialContact)LCD_Screen.Tag).IsFromList)
                    {
                        // Phone and prefix are stored as shown, brackets included.
                        SpeedDialContact newDialedContact = new SpeedDialContact()
                        {
                            ContactPhone = txbxPhone.Text,
                            Prefix = txbxPrefix.Text,
                            ContactName = txblName.Text,
                            LastDialedTime = DateTime.Now.ToString()
                        };

                        recentContactList.Insert(0, newDialedContact);
                        SaveDialedList(newDialedContact);
                    }
                    else
                    {
                        ((SpeedDialContact)LCD_Screen.Tag).LastDialedTime = DateTime.Now.ToString();
                        SaveDialedList((SpeedDialContact)LCD_Screen.Tag);
                    }

                    lastCommand = new_connection_cmd;
                    On_Command_Sending(new_connection_cmd);
                    // The timer is made one-shot before Start: after 1500 ms with no positive
                    // reply, WAIT_ACK returns to null. A reply that arrives first is handled
                    // through AckReceived.
                    state = "WAIT_ACK";
                    mode = "off_hook";
                    ack_wait.Enabled = true;
                    ack_wait.AutoReset = false;
                    ack_wait.Start();
                }
                else
                {
                    ComState.CommandState cmdClear = new ComState.CommandState();
                    // Cons_hold means New_Consult has set up a consult call, so hanging up
                    // completes the transfer instead of clearing the call.
                    if (mode == "cons_hold")
                    {
                        cmdClear = new ComState.CommandState()
                        {
                            Command = CmdsType.Transfer_Conclude,
                            sender = ComState.CmdSender.CmdSenderCategory.DLR,
                            shortConnectionID = ConnectionID,
                            shortNewConnectionID = newConnectionID,
                            CmdCat = ComState.CommandsTypes.CmdCategory.Answer
                        };
                    }
                    else
                    {
                        cmdClear = new ComState.CommandState()
                        {
                            shortConnectionID = ConnectionID,
                            CmdCat = ComState.CommandsTypes.CmdCategory.Answer,
                            Command = CmdsType.Clear_Connection,
                            sender = ComState.CmdSender.CmdSenderCategory.DLR
                        };
                    }
                    // State, on_hook and ConnectionID change at once, before any reply, and no
                    // timer starts here. The command already holds the old id, so nulling
                    // ConnectionID does not change what was sent; it only blanks TransferBtn.
                    lastCommand = cmdClear;
                    On_Command_Sending(cmdClear);
                    state = "WAIT_ACK";
                    on_hook = true;
                    ConnectionID = null;
                }
            }
        }

        private void HoldBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Works as a two-step flow. In connected or digit_dialed, a click only reloads the window
        /// in transfer mode so that the target can be typed. The next click sends New_Consult with
        /// consultOption 2 and moves to cons_hold, after which the hook button concludes the
        /// transfer. In redirect, a click sends Redirect and moves to deflecting.
        /// </summary>
        private void Transfer_Button_Click(object sender, RoutedEventArgs e)
        {
            if (Core.GetFromDN.CheckControlAbility(Core.Core.MyPortType))
            {
                ComState.CommandState transfer_cmd = new ComState.CommandState();

                if (mode == "connected" || mode == "digit_dialed")
                {
                    Reload(core, ConnectionID, "transfer");
                }
                else
                {
                    // With the checks in this order, the mode set to cons_hold cannot match the
                    // redirect test below, so each click sends at most one command.
                    if (mode == "transfer")
                    {
                        transfer_cmd = new ComState.CommandState
                        {
                            shortConnectionID = ConnectionID,
                            consultOption = 2,
                            Command = CmdsType.New_Consult,
                            sender = ComState.CmdSender.CmdSenderCategory.DLR,
                            newCall = true,
                            CmdCat = ComState.CommandsTypes.CmdCategory.Answer,
                            dialed = (txbxPrefix.Text + txbxPhone.Text).Replace("[", "").Replace("]", "").Replace(" ", "")
                        };
                        mode = "cons_hold";

                        lastCommand = transfer_cmd;
                        On_Command_Sending(transfer_cmd);
                        state = "WAIT_ACK";
                    }

                    if (mode == "redirect")
                    {
                        transfer_cmd = new ComState.CommandState()
                        {
                            shortConnectionID = ConnectionID,
                            Command = CmdsType.Redirect,
                            sender = ComState.CmdSender.CmdSenderCategory.DLR,
                            newCall = true,
                            CmdCat = ComState.CommandsTypes.CmdCategory.Answer,
                            dialed = (txbxPrefix.Text + txbxPhone.Text).Replace("[", "").Replace("]", "").Replace(" ", "")
                        };
                        mode = "deflecting";

                        lastCommand = transfer_cmd;
                        On_Command_Sending(transfer_cmd);
                        state = "WAIT_ACK";

                    }

                    // The wait starts on every click that gets here, including modes such as
                    // cons_hold or deflecting where no command is sent; in those cases state keeps
                    // its earlier value.
                    ack_wait.Enabled = true;
                    ack_wait.AutoReset = false;
                    ack_wait.Start();
                }
            }
        }

        /// <summary>
        /// Appends one line to the recent file in the five-field order that LoadRecentContacts
        /// reads, and skips contacts without a phone. The time written is DateTime.Now, not the
        /// contact's LastDialedTime. Lines are never removed here, so the file grows with each
        /// call.
        /// </summary>
        private void SaveDialedList(SpeedDialContact dialedContact)
        {
            if (!string.IsNullOrEmpty(dialedContact.ContactPhone))
            {
                using (StreamWriter sw = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory
                                                        + "lastDialed" + Core.Core.ContactCenterDssFileName + ".txt", true, System.Text.Encoding.UTF8))
                {
                    sw.WriteLine(
                        dialedContact.Prefix + ";" +
                        dialedContact.ContactPhone + ";" +
                        dialedContact.ContactName + ";" +
                        dialedContact.Postfix + ";" +
                        DateTime.Now.ToString()
                        );
                }
            }

        }

        /// <summary>
        /// Opens the recent list. SelectedIndex is reset to -1 so that choosing any entry, even the
        /// last one chosen, raises SelectionChanged.
        /// </summary>
        private void btnRecent_Click(object sender, RoutedEventArgs e)
        {
            if (!LCD_Screen.IsDropDownOpen)
            {
                LCD_Screen.Visibility = Visibility.Visible;
                LCD_Screen.IsDropDownOpen = true;

                LCD_Screen.SelectedIndex = -1;
            }
        }

        private void btnCustomer_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Works only for numbers of seven or more characters. When no list holds the number, the
        /// returned empty contact is filled from the fields, the contact center id and the current
        /// user before being passed on.
        /// </summary>
        private void btnSendSMS_Click(object sender, RoutedEventArgs e)
        {
            if (txbxPhone.Text.Length > 6)
            {
                SpeedDialContact contact = FindContactByPhone(txbxPhone.Text);

                if (string.IsNullOrEmpty(contact.ContactPhone))
                {
                    contact.ContactPhone = txbxPhone.Text;
                    contact.ContactCenterID = Core.Core.ContactCenterID;
                    contact.Prefix = txbxPrefix.Text;
                    contact.Users = UsersArray.Add(contact.Users, Convert.ToInt64(core.userDbID));
                }


                On_EventStartSMS_Request(contact);
            }
        }

        /// <summary>
        /// The recent list is visible only while open; losing focus or closing the drop-down hides
        /// it again.
        /// </summary>
        private void LCD_Screen_LostFocus(object sender, RoutedEventArgs e)
        {
            LCD_Screen.Visibility = Visibility.Hidden;
            LCD_Screen.IsDropDownOpen = false;
        }

        private void LCD_Screen_DropDownClosed(object sender, EventArgs e)
        {
            LCD_Screen.Visibility = Visibility.Hidden;
            LCD_Screen.IsDropDownOpen = false;
        }

        /// <summary>
        /// Removes the last character of the field that last had focus, and leaves empty fields as
        /// they are; editing the phone also clears the shown name.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            if (lastFocused != null && lastFocused.Name == "txbxPrefix")
            {
                if (txbxPrefix.Text.Length != 0) txbxPrefix.Text = txbxPrefix.Text.Remove(txbxPrefix.Text.Length - 1);
            }
            else
            {
                txblName.Text = string.Empty;
                if (txbxPhone.Text.Length != 0) txbxPhone.Text = txbxPhone.Text.Remove(txbxPhone.Text.Length - 1);
            }
        }

        /// <summary>
        /// Fires on a timer thread, so the deletion runs through the dispatcher. Tag is read on the
        /// UI thread, so a tick queued just before release deletes nothing once MouseLeftButtonUp
        /// has set Tag false.
        /// </summary>
        private void ClearButtonPressedTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (Convert.ToBoolean(btnClear.Tag))
                {
                    if (lastFocused != null && lastFocused.Name == "txbxPrefix")
                    {
                        if (txbxPrefix.Text.Length != 0) txbxPrefix.Text = txbxPrefix.Text.Remove(txbxPrefix.Text.Length - 1);
                    }
                    else
                    {
                        txblName.Text = string.Empty;
                        if (txbxPhone.Text.Length != 0) txbxPhone.Text = txbxPhone.Text.Remove(txbxPhone.Text.Length - 1);
                    }
                }
            });

            // Repeat speeds up: first tick after 500 ms, second after a further 300 ms, then every
            // 200 ms until release resets the interval to 500.
            if (clearButtonPressedTimer.Interval == 500)
            {
                clearButtonPressedTimer.Interval = 300;
            }
            else if (clearButtonPressedTimer.Interval == 300)
            {
                clearButtonPressedTimer.Interval = 200;
            }
        }

        /// <summary>
        /// Holding starts the repeat; the timer's default AutoReset keeps it firing until the
        /// button is released.
        /// </summary>
        private void btnClear_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            btnClear.Tag = true;
            clearButtonPressedTimer.Start();
        }

        private void btnClear_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            btnClear.Tag = false;
            clearButtonPressedTimer.Stop();
            clearButtonPressedTimer.Interval = 500;
        }

        private void txbxPrefix_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Any change to the phone text clears the name, which is why callers set txblName after
        /// txbxPhone.Text. While on hook, the same five-character prefix rule as PadButton_Click
        /// applies, so typing or pasting also fills or clears the prefix.
        /// </summary>
        private void txbxPhone_TextChanged(object sender, TextChangedEventArgs e)
        {
            txblName.Text = string.Empty;

            if (on_hook)
            {
                if (txbxPhone.Text.Length > 5)
                {
                    if (string.IsNullOrEmpty(txbxPrefix.Text))
                    {
                        txbxPrefix.Text = core.settings.coAccess;
                    }
                }
                else { txbxPrefix.Text = string.Empty; }
            }
        }

        /// <summary>
        /// This handler and the prefix one below record which box the keypad and clear button act
        /// on.
        /// </summary>
        private void txbxPhone_GotFocus(object sender, RoutedEventArgs e)
        {
            lastFocused = (TextBox)sender;
        }

        private void txbxPrefix_GotFocus(object sender, RoutedEventArgs e)
        {
            lastFocused = (TextBox)sender;
        }

        /// <summary>
        /// Copies the chosen recent entry into the fields. Unlike Reload, the prefix is shown
        /// without brackets, and LCD_Screen.Tag is not changed.
        /// </summary>
        private void LCD_Screen_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (LCD_Screen.SelectedIndex != -1)
            {
                SpeedDialContact contact = (SpeedDialContact)LCD_Screen.SelectedItem;

                txbxPhone.Text = contact.ContactPhone + (string.IsNullOrEmpty(contact.Postfix)
                                                                            ? "" : " [" + contact.Postfix + "]");
                txbxPrefix.Text = string.IsNullOrEmpty(contact.Prefix) ? "" : contact.Prefix;
                txblName.Text = contact.ContactName;
            }
        }

        /// <summary>
        /// If the number exists, Yes edits the stored contact as is, No first overwrites its prefix
        /// with the field, and Cancel aborts. A local contact Equal to it is saved as edited;
        /// otherwise the new contact is added.
        /// </summary>
        private void LCD_ScreenRightMouse_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult dialogResult = MessageBoxResult.No;
            SpeedDialContact contact = null;
            string displayName = string.Empty;

            contact = FindContactByPhone(txbxPhone.Text);
            // A number of the PBX or station list is not edited there but copied into a new contact of one's own.
            if (!string.IsNullOrEmpty(contact.ContactPhone) && !Core.Core.localSpeedDial.Contains(contact))
            {
                // The copy also gets the current contact center id and user, and the list entry it
                // came from is left untouched.
                contact = new SpeedDialContact { ContactPhone = contact.ContactPhone, ContactName = contact.ContactName, Prefix = contact.Prefix, Postfix = contact.Postfix, IsMobile = contact.IsMobile, IsPublic = contact.IsPublic };
                contact.ContactCenterID = Core.Core.ContactCenterID;
                contact.Users = UsersArray.Add(contact.Users, Convert.ToInt64(core.userDbID));
            }

            if (!string.IsNullOrEmpty(contact.ContactPhone))
            {
                dialogResult = MessageBox.Show(Application.Current.FindResource("addNumberExists").ToString(),
                                         Application.Current.FindResource("Contact").ToString(),
                                         MessageBoxButton.YesNoCancel);

                if (dialogResult == MessageBoxResult.Cancel)
                {
                    return;
                }
                if (dialogResult == MessageBoxResult.No)
                {
                    contact.Prefix = txbxPrefix.Text;
                }
            }
            else
            {
                // No list knows the number, so the returned empty contact is started from the
                // typed phone and prefix.
                contact.ContactPhone = txbxPhone.Text;
                contact.ContactCenterID = Core.Core.ContactCenterID;
                contact.Prefix = txbxPrefix.Text;
                contact.Users = UsersArray.Add(contact.Users, Convert.ToInt64(core.userDbID));
            }

            // DisplayName is passed as an empty string.
            ContactForm form = new ContactForm(displayName, contact, core.settings.coAccess, Left, Top, Top);

            form.ShowDialog();

            // An empty phone or action 0 means the form was left without saving.
            if (string.IsNullOrEmpty(form.Contact.ContactPhone) || form.action == 0)
            {
                form.Close();
            }
            else
            {
                // Matching uses SpeedDialContact.Equals, and the first equal local contact is
                // saved as an edit.
                foreach (SpeedDialContact localDialContact in Core.Core.localSpeedDial)
                {
                    if (localDialContact.Equals(form.Contact))
                    {
                        core.SpeedDialContactEdited(form.Contact.id, form.Contact);
                        SetServerSpeedDialItems();
                        form.Close();
                        return;
                    }
                }

                Core.Core.localSpeedDial.Add(form.Contact);
                core.SpeedDialContactAdded(form.Contact);
                SetServerSpeedDialItems();
                form.Close();
            }
        }

        /// <summary>
        /// The "&gt;" or "&lt;" text on each list button doubles as its open state. "&gt;" opens
        /// the shared combo on this list at auto width with a 160 minimum, and "&lt;" collapses it
        /// to zero width and empties the search box. Tag is set first so that search and selection
        /// know which list is shown.
        /// </summary>
        private void btnPbxSpeedDial_Click(object sender, RoutedEventArgs e)
        {
            cmbxSpeedDial.Tag = SD_ListIdentifier.pbx;
            if (_SbtnSpeedDial.Content.ToString() == ">")
            {
                this._SbtnSpeedDial.Content = "<";
                this._PbtnServerSpeedDial.Content = ">";

                SetPbxSpeedDialItems();

                cmbxSpeedDial.MinWidth = 160;
                cmbxSpeedDial.Width = Double.NaN;
                txbSearch.MinWidth = 160;
                txbSearch.Width = Double.NaN;
            }
            else if (_SbtnSpeedDial.Content.ToString() == "<")
            {
                this._SbtnSpeedDial.Content = ">";

                cmbxSpeedDial.MinWidth = 0;
                cmbxSpeedDial.Width = 0;
                txbSearch.MinWidth = 0;
                txbSearch.Width = 0;
                txbSearch.Text = string.Empty;

            }
        }

        /// <summary>
        /// Same toggle for the local list; opening it also marks the PBX button closed.
        /// </summary>
        private void btnServerSpeedDial_Click(object sender, RoutedEventArgs e)
        {
            cmbxSpeedDial.Tag = SD_ListIdentifier.server;

            if (_PbtnServerSpeedDial.Content.ToString() == ">")
            {
                this._PbtnServerSpeedDial.Content = "<";
                this._SbtnSpeedDial.Content = ">";

                SetServerSpeedDialItems();

                cmbxSpeedDial.MinWidth = 160;
                cmbxSpeedDial.Width = Double.NaN;
                txbSearch.MinWidth = 160;
                txbSearch.Width = Double.NaN;
            }
            else if (_PbtnServerSpeedDial.Content.ToString() == "<")
            {
                this._PbtnServerSpeedDial.Content = ">";

                cmbxSpeedDial.MinWidth = 0;
                cmbxSpeedDial.Width = 0;
                txbSearch.MinWidth = 0;
                txbSearch.Width = 0;
                txbSearch.Text = string.Empty;
            }
        }

        /// <summary>
        /// Same toggle for station contacts; opening it marks both other list buttons closed.
        /// </summary>
        private void btnLocalStations_Click(object sender, RoutedEventArgs e)
        {
            cmbxSpeedDial.Tag = SD_ListIdentifier.stations;

            if (_IbtnServerSpeedDial.Content.ToString() == ">")
            {
                this._IbtnServerSpeedDial.Content = "<";
                this._PbtnServerSpeedDial.Content = ">";
                this._SbtnSpeedDial.Content = ">";

                SetStationItems();

                txbSearch.MinWidth = 160;
                cmbxSpeedDial.MinWidth = 160;
                txbSearch.Width = Double.NaN;
                cmbxSpeedDial.Width = Double.NaN;
            }
            else if (_IbtnServerSpeedDial.Content.ToString() == "<")
            {
                this._IbtnServerSpeedDial.Content = ">";

                cmbxSpeedDial.MinWidth = 0;
                cmbxSpeedDial.Width = 0;
                txbSearch.MinWidth = 0;
                txbSearch.Width = 0;
                txbSearch.Text = string.Empty;
            }
        }

        /// <summary>
        /// Called from a command binding; the search runs only while the search box has focus.
        /// </summary>
        private void EnterKeyOnSearchTextbox(object sender, ExecutedRoutedEventArgs e)
        {
            if (txbSearch.IsKeyboardFocused || txbSearch.IsFocused)
            {
                Search_Contact(sender, e);
            }
        }

        /// <summary>
        /// Filters the list named by cmbxSpeedDial.Tag by case-insensitive substring match on
        /// PhoneNameString, and an empty search shows the whole list. For example, "ann" matches a
        /// contact whose PhoneNameString contains "Anna". Tag must already hold an
        /// SD_ListIdentifier, which the list buttons set. ItemsSource is cleared first so that the
        /// combo rebinds even to the same list object.
        /// </summary>
        private void Search_Contact(object sender, RoutedEventArgs e)
        {
            cmbxSpeedDial.ItemsSource = null;

            if ((SD_ListIdentifier)cmbxSpeedDial.Tag == SD_ListIdentifier.pbx)
            {
                foundItems = Core.Core.speedDial.Where(t => new[] { t.PhoneNameString.ToLower() }
                            .Any(s => s.Contains(txbSearch.Text.ToLower()))).ToList();
                if (string.IsNullOrEmpty(txbSearch.Text))
                {
                    cmbxSpeedDial.ItemsSource = Core.Core.speedDial;
                }
                else { cmbxSpeedDial.ItemsSource = foundItems; }
            }

            if ((SD_ListIdentifier)cmbxSpeedDial.Tag == SD_ListIdentifier.stations)
            {
                foundItems = Core.Core.stationContacts.Where(t => new[] { t.PhoneNameString.ToLower() }
                             .Any(s => s.Contains(txbSearch.Text.ToLower()))).ToList();
                if (string.IsNullOrEmpty(txbSearch.Text))
                {
                    cmbxSpeedDial.ItemsSource = Core.Core.stationContacts;
                }
                else { cmbxSpeedDial.ItemsSource = foundItems; }
            }

            if ((SD_ListIdentifier)cmbxSpeedDial.Tag == SD_ListIdentifier.server)
            {
                foundItems = Core.Core.localSpeedDial.Where(t => new[] { t.PhoneNameString.ToLower() }
                            .Any(s => s.Contains(txbSearch.Text.ToLower()))).ToList();
                if (string.IsNullOrEmpty(txbSearch.Text))
                {
                    cmbxSpeedDial.ItemsSource = Core.Core.localSpeedDial;
                }
                else { cmbxSpeedDial.ItemsSource = foundItems; }
            }
        }

        /// <summary>
        /// Searches on every change of the text; Enter does the same through
        /// EnterKeyOnSearchTextbox.
        /// </summary>
        private void TxbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            Search_Contact(sender, null);
        }

        /// <summary>
        /// Resets the arrows so that only the shown list's button reads "&lt;". It marks the
        /// contact IsFromList so that OffHookBtn_Click only updates its time, then fills the fields
        /// and puts the contact at the top of recents. A null selection, as after ItemsSource is
        /// reset, is ignored.
        /// </summary>
        private void cmbxSpeedDial_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbxSpeedDial.SelectedItem != null)
            {
                switch ((SD_ListIdentifier)cmbxSpeedDial.Tag)
                {
                    case SD_ListIdentifier.pbx:
                        _SbtnSpeedDial.Content = "<";
                        _PbtnServerSpeedDial.Content = ">";
                        _IbtnServerSpeedDial.Content = ">";
                        break;
                    case SD_ListIdentifier.server:
                        _SbtnSpeedDial.Content = ">";
                        _PbtnServerSpeedDial.Content = "<";
                        _IbtnServerSpeedDial.Content = ">";
                        break;
                    case SD_ListIdentifier.stations:
                        _PbtnServerSpeedDial.Content = ">";
                        _SbtnSpeedDial.Content = ">";
                        _IbtnServerSpeedDial.Content = "<";
                        break;
                }

                SpeedDialContact selectedContact = (SpeedDialContact)cmbxSpeedDial.SelectedItem;
                selectedContact.IsFromList = true;
                txbxPhone.Text = selectedContact.ContactPhone + (string.IsNullOrEmpty(selectedContact.Postfix)
                                                                           ? "" : " [" + selectedContact.Postfix + "]");
                txbxPrefix.Text = string.IsNullOrEmpty(selectedContact.Prefix) ? "" : selectedContact.Prefix;
                txblName.Text = selectedContact.ContactName;
                // The insert is in memory only; the file line is written when the number is
                // dialed.
                recentContactList.Insert(0, selectedContact);

                LCD_Screen.Tag = selectedContact;
                // Selecting index 0 raises LCD_Screen_SelectionChanged, which fills the fields
                // again from this same contact.
                LCD_Screen.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// This and the two methods below set ItemsSource to null first, so the combo rebinds to a
        /// list object it may already show and picks up added or removed contacts.
        /// </summary>
        private void SetPbxSpeedDialItems()
        {
            cmbxSpeedDial.ItemsSource = null;
            cmbxSpeedDial.ItemsSource = Core.Core.speedDial;
        }

        public void SetServerSpeedDialItems()
        {
            cmbxSpeedDial.ItemsSource = null;
            cmbxSpeedDial.ItemsSource = Core.Core.localSpeedDial;
        }

        public void SetStationItems()
        {
            cmbxSpeedDial.ItemsSource = null;
            cmbxSpeedDial.ItemsSource = Core.Core.stationContacts;
        }

        /// <summary>
        /// A saved position wins. Otherwise, if parentTop is over 380, Top = parentTop − 350 (900
        /// gives 550); if not, Top = parentBottom + 20. Left is always parentLeft + 20.
        /// </summary>
        private void SetDialerPosition(double parentLeft, double parentTop, double parentBottom)
        {
            // The file is read relative to the working directory, which is the same path
            // Window_Closed writes.
            if (System.IO.File.Exists("dialer_xy.xml"))
            {
                LaNet.FORMS.FormPosition loadPos = (LaNet.FORMS.FormPosition)LaNet.Serialization.
                                     ObjectToXmlSerialization.DeserializeObjSettings("dialer_xy.xml", typeof(LaNet.FORMS.FormPosition));
                // Only a non-null result is used; otherwise placement falls back to the parent
                // window.
                if (loadPos != null)
                {
                    Left = loadPos.X_position;
                    Top = loadPos.Y_position;
                    return;
                }
            }

            if (parentTop > 380)
            {
                Top = parentTop - 350;
            }
            else { Top = parentBottom + 20; }

            Left = parentLeft + 20;
        }

        /// <summary>
        /// Context-menu edit for the local list only; PBX and station entries return at once. The
        /// clicked row is found through the menu's PlacementTarget and looked up again by phone.
        /// The edit is saved only when a local contact has the same id as the form's result;
        /// otherwise the form closes without saving.
        /// </summary>
        private void miEdit_Click(object sender, RoutedEventArgs e)
        {
            if ((SD_ListIdentifier)cmbxSpeedDial.Tag == SD_ListIdentifier.pbx) return;
            if ((SD_ListIdentifier)cmbxSpeedDial.Tag == SD_ListIdentifier.stations) return;

            MenuItem menu = e.OriginalSource as MenuItem;
            ListBoxItem item = (menu.Parent as ContextMenu).PlacementTarget as ListBoxItem;
            SpeedDialContact contact = FindContactByPhone(((SpeedDialContact)item.Content).ContactPhone);
            ContactForm form = new ContactForm(contact.ContactPhone, contact, core.settings.coAccess, Left, Top, Top);
            form.ShowDialog();

            if (string.IsNullOrEmpty(form.Contact.ContactPhone) || form.action == 0)
            {
                form.Close();
            }
            else
            {
                foreach (SpeedDialContact localDialContact in Core.Core.localSpeedDial)
                {
                    if (localDialContact.id == form.Contact.id)
                    {
                        core.SpeedDialContactEdited(form.Contact.id, form.Contact);
                        SetServerSpeedDialItems();
                        form.Close();
                        return;
                    }
                }
                form.Close();
            }
        }

        /// <summary>
        /// Deletes only from the local list. The shown phone is stripped of ':', '&lt;' and '&gt;'
        /// before the lookup, and No on the first question leaves everything unchanged.
        /// </summary>
        private void miDelete_Click(object sender, RoutedEventArgs e)
        {
            if ((SD_ListIdentifier)cmbxSpeedDial.Tag == SD_ListIdentifier.pbx) return;
            if ((SD_ListIdentifier)cmbxSpeedDial.Tag == SD_ListIdentifier.stations) return;

            MessageBoxResult dialogResult = MessageBoxResult.Yes;
            MenuItem menu = e.OriginalSource as MenuItem;
            ListBoxItem item = (menu.Parent as ContextMenu).PlacementTarget as ListBoxItem;
            SpeedDialContact contact = FindContactByPhone(((SpeedDialContact)item.Content).ContactPhone.Replace(":", "")
                                                                                                        .Replace("<", "")
                                                                                                        .Replace(">", ""));
            dialogResult = MessageBox.Show(Application.Current.FindResource("deleteNumberConfirm").ToString(),
                           Application.Current.FindResource("Contact").ToString(),
                           MessageBoxButton.YesNo);

            if (dialogResult == MessageBoxResult.No)
            { }
            else
            {
                if (contact.IsPublic)  // Для публичных номеров спрашиваем пользователя
                {
                    dialogResult = MessageBox.Show(Application.Current.FindResource("delNumberIsPublic").ToString(),
                                         Application.Current.FindResource("Contact").ToString(),
                                         MessageBoxButton.YesNo);
                    // For a public contact, No removes only the current user from Users and saves
                    // the contact; Yes falls through to full deletion.
                    if (dialogResult == MessageBoxResult.No)
                    {
                        contact.Users = UsersArray.Remove(contact.Users, Convert.ToInt64(core.userDbID));
                        core.SpeedDialContactEdited(contact.id, contact);
                        return;
                    }
                }

                // Removed from the shared list first, then reported to Core, and the combo is
                // rebound so that the row disappears.
                Core.Core.localSpeedDial.Remove(contact);
                core.SpeedDialContactDeleted(contact);
                SetServerSpeedDialItems();
            }
        }

        /// <summary>
        /// Works for local and PBX entries but not stations. The list is collapsed to zero width
        /// and its button reset before the SMS request is raised.
        /// </summary>
        private void miSendSMS_Click(object sender, RoutedEventArgs e)
        {
            if ((SD_ListIdentifier)cmbxSpeedDial.Tag == SD_ListIdentifier.stations) return;

            MenuItem menu = e.OriginalSource as MenuItem;
            ListBoxItem item = (menu.Parent as ContextMenu).PlacementTarget as ListBoxItem;
            SpeedDialContact selectedContact = FindContactByPhone(((SpeedDialContact)item.Content).ContactPhone.Replace(":", "")
                                                                                                         .Replace("<", "")
                                                                                                         .Replace(">", ""));
            _PbtnServerSpeedDial.Content = ">";
            cmbxSpeedDial.Width = 0;

            On_EventStartSMS_Request(selectedContact);
        }

        // Поиск контакта по номеру телефона
        public static SpeedDialContact FindContactByPhone(string phone)
        {
            // Lists are searched local, then PBX, then stations, so a number held in more than one
            // is returned from the earliest. When none match, the empty contact from the station
            // search is returned, and callers detect it by an empty ContactPhone.
            SpeedDialContact tempContact = GetContactFromList(phone, Core.Core.localSpeedDial);
            if (!string.IsNullOrEmpty(tempContact.ContactPhone))
            {
                return tempContact;
            }
            else
            {
                tempContact = GetContactFromList(phone, Core.Core.speedDial);
                if (!string.IsNullOrEmpty(tempContact.ContactPhone))
                {
                    return tempContact;
                }
                else
                {
                    tempContact = GetContactFromList(phone, Core.Core.stationContacts);
                    if (!string.IsNullOrEmpty(tempContact.ContactPhone))
                    {
                        return tempContact;
                    }
                    else return tempContact;
                }
            }
        }

        /// <summary>
        /// Tries each contact against four forms: prefix plus phone plus postfix, prefix plus
        /// phone, phone plus postfix, and phone alone. The first contact matching any form wins,
        /// and null parts concatenate as empty. Prefix 9, phone 5551234 and postfix 12 match
        /// "9555123412", "95551234", "555123412" and "5551234".
        /// </summary>
        private static SpeedDialContact GetContactFromList(string phone, List<SpeedDialContact> contacts)
        {
            SpeedDialContact tempContact = new SpeedDialContact();
            foreach (SpeedDialContact contact in contacts)
            {
                if (phone == (contact.Prefix + contact.ContactPhone
                    + contact.Postfix))
                {
                    return contact;
                }
                else if (phone == (contact.Prefix + contact.ContactPhone)) // Для приёма звонка, извещение получается без префикса
                {
                    return contact;
                }
                else if (phone == (contact.ContactPhone
                    + contact.Postfix))
                {
                    return contact;
                }
                else if (phone == contact.ContactPhone)
                {
                    return contact;
                }
            }
            return tempContact;
        }
        /// <summary>
        /// Exact DisplayString match in the local list only; returns an empty contact when none
        /// match.
        /// </summary>
        public static SpeedDialContact FindContactByDisplayString(string comboboxItem)
        {
            SpeedDialContact tempContact = new SpeedDialContact();

            foreach (SpeedDialContact contact in Core.Core.localSpeedDial)
            {
                if ((comboboxItem) == contact.DisplayString)
                {
                    return contact;
                }
            }
            return tempContact;
        }

        // Для устранения утечек реализация интерфейса IDisposable
        #region IDisposable Support

        public void Dispose()
        {
            // Repeats the timer teardown from Window_Closed; removing a handler that is no longer
            // attached has no effect.
            if (ack_wait != null) ack_wait.Elapsed -= ack_wait_Elapsed;
            ack_wait?.Close();
        }

        ~Dialer()
        {
            // The finalizer calls Dispose, so the timer is also released when the window is
            // collected without Window_Closed having run.
            Dispose();
        }

        #endregion
    }
}
