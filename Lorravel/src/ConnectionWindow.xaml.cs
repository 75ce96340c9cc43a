/*
 * Runs a WPF dialog that collects a server address, port, login and password and starts a
 * Core.Core connection with them. It loads settings.xml, fills the combo boxes from the
 * recent-value lists, and then either waits for Apply or, when authorization is skipped, validates
 * and connects at once. The core's events move a progress bar through accepted (20), login (50)
 * and settings-completed stages. A successful login moves the used values to the front of the
 * saved lists and rewrites settings.xml, while a rejection shows a localized cause and turns Apply
 * into Retry. btnApply.Tag holds the mode: false means Apply validates and connects, and true
 * means Apply returns to the input fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LaNet.PROTOCOL;
using System.ComponentModel;
using LaNet.Utilits;
using LaNet.Serialization;
using LaNet.Settings;
using System.Net.Sockets;
using System.Net;

using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.IO;

using System.Timers;
using System.Windows.Shell;

namespace Lorravel
{
    public partial class ConnectionWindow : Window
    {
        #region Fields
        /// <summary>
        /// Ticks every 500 ms on a thread-pool thread, so its handler must go through the
        /// Dispatcher. It runs only while the connecting view is shown.
        /// </summary>
        private Timer progressTimer;
        /// <summary>
        /// Replaced or set to null by SetupCore, the rejection handlers and Cancel, and handed to
        /// LoginCompletedEvent when the login finishes.
        /// </summary>
        public Core.Core core;
        /// <summary>
        /// Loaded by SetupSettings, then changed and written back to settings.xml by the login,
        /// language and check-box handlers.
        /// </summary>
        public Core.Settings settings;
        /// <summary>
        /// Holds the values of the current attempt; ArrangeLastLoginUsage saves from it once the
        /// login is accepted.
        /// </summary>
        private ConnectionArgs connectionArgs;
        /// <summary>
        /// These four strings come from the stored settings in ProgramLogin, or from the controls
        /// on each Apply click, and go to the core as a string array.
        /// </summary>
        private string serverIP;
        private string serverPort;
        private string selectedLogin;
        private string password;
        #endregion

        #region Props
        /// <summary>
        /// Set to the core only when StartConnection returns true.
        /// </summary>
        public object Core { get; private set; }
        #endregion

        #region Ctors
        /// <summary>
        /// When skipAuthorization is true, the window goes straight to the connecting view and
        /// connects with the stored values, and the input fields come back only if validation
        /// fails.
        /// </summary>
        public ConnectionWindow(bool skipAuthorization, Core.Core core)
        {
            this.core = core;
            this.skipAuthorization = skipAuthorization;
            // Application_LoadCompleted is attached before the window loads, so it runs on this
            // window's Loaded event.
            this.Loaded += new RoutedEventHandler(App.Application_LoadCompleted);
            SetupSettings();
            InitializeComponent();
            // ProgramLogin needs both the controls built by InitializeComponent and the settings
            // read by SetupSettings, so it must come after both.
            ProgramLogin();
            App.EvtLanguageChanged += new EventHandler(LanguageChanged);

            // The timer is created before the skip branch because HideDataInputUI starts it.
            progressTimer = new Timer(500);
            progressTimer.AutoReset = true;
            progressTimer.Enabled = false;
            progressTimer.Elapsed += ProgressTimer_Elapsed;

            if (skipAuthorization)
            {
                btnApply.Tag = false;
                HideDataInputUI();
                // Uses the values ProgramLogin took from the settings; if no login or password was
                // stored, ValidateIP returns false with no message and the inputs are shown again.
                if (ValidateIP())
                {
                    SetupCore();
                }
                else
                    ShowDataInputUI();
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Assigned in the constructor before ProgramLogin reads it.
        /// </summary>
        private bool skipAuthorization = false;
        /// <summary>
        /// Maps the stored locale to the cmbLang index in the same en/ru/ro order that
        /// cmbLang_SelectionChanged uses; an unknown locale leaves the selection unchanged.
        /// </summary>
        private void Connection_Loaded(object sender, RoutedEventArgs e)
        {
            switch (settings.locale)
            {
                case "en":
                    cmbLang.SelectedIndex = 0;
                    break;
                case "ru":
                    cmbLang.SelectedIndex = 1;
                    break;
                case "ro":
                    cmbLang.SelectedIndex = 2;
                    break;
                default:
                    break;
            }

            btnApply.Tag = false;
            this.Topmost = true;
        }
        /// <summary>
        /// Starts from a default Core.Settings and keeps it when CfgManager reads nothing from
        /// settings.xml in the application folder.
        /// </summary>
        private void SetupSettings()
        {
            settings = new Core.Settings();
            CfgManager cfgManager = new CfgManager(AppDomain.CurrentDomain.BaseDirectory + "settings.xml", settings);
            cfgManager.DeserializeObjSettings();

            if (cfgManager.obj_settings != null) settings = (Core.Settings)cfgManager.obj_settings;
        }
        /// <summary>
        /// Dispatcher.Invoke runs the step on the UI thread; the bar rises by one each 500 ms and
        /// stops at Maximum.
        /// </summary>
        private void ProgressTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (pgbConnection.Value < pgbConnection.Maximum)
                    pgbConnection.Value++;
            }));
        }
        /// <summary>
        /// Loads the stored addresses, ports, logins and password into the controls and fields.
        /// Each array has at least one slot, so index 0 always exists even when its list is empty.
        /// </summary>
        private void ProgramLogin()
        {
            connectionArgs = new ConnectionArgs();

            cbxUseNextTime.IsChecked = settings.useLastLogin;
            pswPassword.Password = string.Empty;

            string[] strIpArray;
            int[] portArray;
            string tempPort = settings.svrPort;
            connectionArgs.ServerPort = settings.svrPort;
            strIpArray = new string[settings.validIPs.Count == 0 ? 1 : settings.validIPs.Count];
            // With no stored addresses this empty string stays at index 0, so serverIP ends up
            // empty and the method returns early.
            strIpArray[0] = "";
            cmbIP.Items.Clear();
            for (int i = 0; i < settings.validIPs.Count; i++)
            {
                strIpArray[i] = settings.validIPs[i];
                cmbIP.Items.Add(strIpArray[i]);
                // Runs on every pass, which leaves the first stored item selected.
                if (cmbIP.Items.Count > 0)
                    cmbIP.SelectedIndex = 0;
            }

            portArray = new int[settings.validPorts.Count == 0 ? 1 : settings.validPorts.Count];
            // Default used when no port is stored: with validPorts empty, portArray is {12001} and
            // serverPort becomes "12001" if the address branch below picks index 0.
            portArray[0] = 12001;
            cmbPort.Items.Clear();
            for (int p = 0; p < settings.validPorts.Count; p++)
            {
                portArray[p] = settings.validPorts[p];
                cmbPort.Items.Add(portArray[p]);
                if (cmbPort.Items.Count > 0)
                    cmbPort.SelectedIndex = 0;
            }
            if (string.IsNullOrEmpty(settings.lastIp) || settings.lastIp != strIpArray[0])
            {
                serverIP = strIpArray[0];
                connectionArgs.ServerIP = strIpArray[0];
                serverPort = portArray[0].ToString();
                connectionArgs.ServerPort = portArray[0].ToString();
            }
            else
            {
                serverIP = settings.lastIp;
                connectionArgs.ServerIP = settings.lastIp;
            }

            if (string.IsNullOrEmpty(serverPort))
            {
                serverPort = settings.lastPort.ToString();
                connectionArgs.ServerPort = settings.lastPort.ToString();
            }

            // When either value is empty, the logins and password are never loaded, so the login
            // combo box stays empty.
            if (string.IsNullOrEmpty(serverIP) || string.IsNullOrEmpty(serverPort)) return;

            string[] strLoginArray;
            strLoginArray = new string[settings.loginsList.Count == 0 ? 1 : settings.loginsList.Count];
            strLoginArray[0] = "";

            for (int i = 0; i < settings.loginsList.Count; i++)
            {
                strLoginArray[i] = settings.loginsList[i];
            }
            // The stored password is passed through EnrDcr.DcrResult; ArrangeLastLoginUsage stores
            // it back through EnrDcr.EnrResult.
            password = EnrDcr.DcrResult(settings.lastPsw);
            connectionArgs.Password = EnrDcr.DcrResult(settings.lastPsw);

            if (skipAuthorization)
            {
                // On the skip path the login is chosen only when both a login and a stored
                // password exist; otherwise selectedLogin stays empty and ValidateIP rejects the
                // attempt.
                if (!string.IsNullOrEmpty(strLoginArray[0]) && !string.IsNullOrEmpty(settings.lastPsw))
                {
                    selectedLogin = strLoginArray[0];
                    connectionArgs.SelectedLogin = strLoginArray[0];
                }
            }
            else
            {
                // On the interactive path the login list and password box are filled only when at
                // least one login is stored.
                if (!string.IsNullOrEmpty(strLoginArray[0]))
                {
                    cmbLogin.Items.Clear();
                    foreach (var item in strLoginArray)
                        cmbLogin.Items.Add(item);
                    if (cmbLogin.Items.Count > 0)
                        cmbLogin.SelectedIndex = 0;
                    pswPassword.Password = password;
                }
            }
        }
        /// <summary>
        /// Moves each used value to the front of its list without duplicates. For example,
        /// loginsList ["a","b"] with login "b" becomes ["b","a"], and a new login "c" gives
        /// ["c","a","b"]. Called from Core_LoginHandler once the server accepts the login.
        /// </summary>
        private void ArrangeLastLoginUsage(ConnectionArgs connectionArgs)
        {
            //Logins
            if (!settings.loginsList.Contains(connectionArgs.SelectedLogin))
            {
                settings.loginsList.Insert(0, connectionArgs.SelectedLogin);
            }
            else
            {
                settings.loginsList.Remove(connectionArgs.SelectedLogin);
                settings.loginsList.Insert(0, connectionArgs.SelectedLogin);
            }
            //IP
            if (!string.IsNullOrEmpty(connectionArgs.ServerHostName))
            {
                // When ValidateIP resolved a host name, the typed name is kept in the list, while
                // svrIP and lastIp below still get the resolved address.
                if (!settings.validIPs.Contains(connectionArgs.ServerHostName))
                {
                    settings.validIPs.Insert(0, connectionArgs.ServerHostName);
                }
                else
                {
                    settings.validIPs.Remove(connectionArgs.ServerHostName);
                    settings.validIPs.Insert(0, connectionArgs.ServerHostName);
                }
            }
            else 
            {
                if (!settings.validIPs.Contains(connectionArgs.ServerIP))
                {
                    settings.validIPs.Insert(0, connectionArgs.ServerIP);
                }
                else
                {
                    settings.validIPs.Remove(connectionArgs.ServerIP);
                    settings.validIPs.Insert(0, connectionArgs.ServerIP);
                }
            }
                       
            //Store IP value
            settings.svrIP = connectionArgs.ServerIP;
            settings.lastIp = connectionArgs.ServerIP;

            //Store Login value
            settings.lastLogin = connectionArgs.SelectedLogin;
            // The password is saved only in its EnrDcr.EnrResult form.
            settings.lastPsw = EnrDcr.EnrResult(connectionArgs.Password);

            //Ports
            if (!settings.validPorts.Contains(Convert.ToInt32(connectionArgs.ServerPort))) settings.validPorts.Insert(0, Convert.ToInt32(connectionArgs.ServerPort));
            else
            {
                settings.validPorts.Remove(Convert.ToInt32(connectionArgs.ServerPort));
                settings.validPorts.Insert(0, Convert.ToInt32(connectionArgs.ServerPort));
            }

            //Store Port value
            settings.svrPort = connectionArgs.ServerPort;
            settings.lastPort = Convert.ToInt32(connectionArgs.ServerPort);

            //Rewrite settings file
            ObjectToXmlSerialization.SerializeObjSettings(AppDomain.CurrentDomain.BaseDirectory + "settings.xml", settings);
        }
        /// <summary>
        /// The rejected, accepted, login and settings-completed handlers are attached on every
        /// call. A core that has already started a connection (Apply again after going back to
        /// the inputs) is closed first, so the new address is tried with a new core.
        /// </summary>
        private void SetupCore()
        {
            // A core that already has a controller is closed and dropped, so the branch below
            // builds a fresh one.
            if (core != null && core.cController != null)
            {
                core.Close();
                core = null;
            }
            if (core == null)
            {
                // Argument order is address, port, login, password, then the use-last-login flag
                // as text.
                core = new Core.Core(settings, new string[] { serverIP, serverPort, selectedLogin, password, settings.useLastLogin.ToString() });
                this.core.ConnectionRejectedEvent += this.Core_ConnectionRejectedEvent;
                this.core.ConnectionAcceptedEvent += this.Core_ConnectionAcceptedEvent;
                this.core.LoginHandlerEvent += this.Core_LoginHandler;
                this.core.SettingsCompletedHandlerEvent += this.Core_SettingsCompletedHandlerEvent;

                if (core.StartConnection())
                    this.Core = core;
            }
            else
            {
                // Reached when the core given to the constructor has no controller yet; it is set
                // up again with the current values instead of being replaced.
                core.CoreSetup(settings, new string[] { serverIP, serverPort, selectedLogin, password, settings.useLastLogin.ToString() });
                this.core.ConnectionRejectedEvent += this.Core_ConnectionRejectedEvent;
                this.core.ConnectionAcceptedEvent += this.Core_ConnectionAcceptedEvent;
                this.core.LoginHandlerEvent += this.Core_LoginHandler;
                this.core.SettingsCompletedHandlerEvent += this.Core_SettingsCompletedHandlerEvent;

                if (core.StartConnection())
                    this.Core = core;
            }
        }
        
        /// <summary>
        /// Switches to the connecting view. With a message, it shows the localized cause on a full
        /// red bar and makes Apply read Retry; without one, it shows "connecting to" with the
        /// address and starts the progress timer. Both paths set Tag to true and clear IsCancel on
        /// Cancel after a short delay.
        /// </summary>
        private void HideDataInputUI(string errorMessage = "")
        {
            #region BindVisibility
            cmbIP.Visibility = Visibility.Hidden;
            cmbPort.Visibility = Visibility.Hidden;
            cmbLogin.Visibility = Visibility.Hidden;
            cbxUseNextTime.Visibility = Visibility.Hidden;

            lblServerIP.Visibility = Visibility.Hidden;
            lblPort_Psw.Visibility = Visibility.Hidden;
            lblPsw.Visibility = Visibility.Hidden;
            labelPort.Visibility = Visibility.Hidden;

            pswPassword.Visibility = Visibility.Hidden;

            cmbLang.Visibility = Visibility.Hidden;
            lblLang.Visibility = Visibility.Hidden;
            #endregion

            lblConnecting.Visibility = Visibility.Visible;
            if (!string.IsNullOrEmpty(errorMessage))
            {
                lblConnecting.Content = GetLocalizedCause(errorMessage);
                pgbConnection.Visibility = Visibility.Visible;
                pgbConnection.Foreground = Brushes.Red;
                pgbConnection.Background = Brushes.Red;
                pgbConnection.Value = pgbConnection.Maximum;
                btnApply.SetResourceReference(Button.ContentProperty, "Retry");
            }
            else
            {
                // Shows cmbIP.Text, the text in the combo box, which can differ from the resolved
                // serverIP.
                lblConnecting.Content = App.Current.FindResource("connectingTo").ToString() + " " + cmbIP.Text;
                pgbConnection.Visibility = Visibility.Visible;
                pgbConnection.Background = Brushes.Transparent;
                pgbConnection.Foreground = Brushes.Yellow;
                
                
                progressTimer.Enabled = true;
                progressTimer.Start();  
            }
            btnApply.Tag = true;
            ChangeCancelingProperty(false);          
        }
        /// <summary>
        /// Reverses HideDataInputUI. It hides the progress view, resets the bar to Minimum, stops
        /// the timer and puts Apply back into connect mode.
        /// </summary>
        private void ShowDataInputUI()
        {
            cmbIP.Visibility = Visibility.Visible;
            cmbPort.Visibility = Visibility.Visible;
            cmbLogin.Visibility = Visibility.Visible;
            cbxUseNextTime.Visibility = Visibility.Visible;

            lblServerIP.Visibility = Visibility.Visible;
            lblPort_Psw.Visibility = Visibility.Visible;
            lblPsw.Visibility = Visibility.Visible;
            labelPort.Visibility = Visibility.Visible;

            pswPassword.Visibility = Visibility.Visible;

            cmbLang.Visibility = Visibility.Visible;
            lblLang.Visibility = Visibility.Visible;

            lblConnecting.Visibility = Visibility.Hidden;
            lblConnecting.Content = string.Empty;
            pgbConnection.Visibility = Visibility.Hidden;
            pgbConnection.Foreground = Brushes.Yellow;
            pgbConnection.Value = pgbConnection.Minimum;

            progressTimer.Stop();
            progressTimer.Enabled = false;

            btnApply.Tag = false;
            btnApply.SetResourceReference(Button.ContentProperty, "Apply");
        }
        /// <summary>
        /// Returns false with no message when any field is empty. A port that is not a number from
        /// 0 to 65535, or an address made only of digits, is rejected as a bad format. A host name
        /// is resolved, and the first IPv4 address that accepts a TCP connection replaces serverIP.
        /// If none accepts, serverIP keeps the name and the connection still goes ahead.
        /// </summary>
        private bool ValidateIP()
        {
            // The label style is reset on every call, so a red error style from an earlier attempt
            // does not carry over.
            lblConnecting.Visibility = Visibility.Collapsed;
            lblConnecting.Foreground = Brushes.Blue;
            lblConnecting.FontWeight = FontWeights.Regular;

            if (!string.IsNullOrEmpty(selectedLogin) && !string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(serverIP) && !string.IsNullOrEmpty(serverPort))
            {
                long outlong;
                ushort outport;
                // ushort.TryParse accepts only 0 to 65535, so "70000" or "abc" shows the
                // wrong-port message.
                if (!ushort.TryParse(serverPort, out outport))
                {
                    lblConnecting.Visibility = Visibility.Visible;
                    lblConnecting.Foreground = Brushes.Red;
                    lblConnecting.FontWeight = FontWeights.DemiBold;
                    HideDataInputUI("Wrong port format \r\n" + cmbPort.Text);
                    return false;
                }
                if (!long.TryParse(serverIP, out outlong))
                {
                    // A host name kept from an earlier attempt must not be saved for this one.
                    connectionArgs.ServerHostName = null;
                    IPAddress address;
                    // IPv4 and IPv6 literals skip DNS; only other text is treated as a host name.
                    if (!IPAddress.TryParse(serverIP, out address))
                    {
                        try
                        {
                            // Dns.GetHostEntry throws SocketException for a name it cannot
                            // resolve, and the catch below shows its error code.
                            IPAddress[] addresslist = Dns.GetHostEntry(serverIP).AddressList;
                            for (int i = 0; i < addresslist.Length; i++)
                            {
                                if (addresslist[i].AddressFamily == AddressFamily.InterNetwork)
                                {
                                    // Addresses are probed in list order with a 200 ms limit each,
                                    // so a name with many IPv4 addresses can block the UI thread
                                    // for a multiple of that.
                                    if (CheckIsServerListening(addresslist[i].ToString(), Convert.ToInt32(serverPort)))
                                    {
                                        serverIP = addresslist[i].ToString();
                                        // The text typed in cmbIP is stored, so
                                        // ArrangeLastLoginUsage saves the name rather than the
                                        // address.
                                        connectionArgs.ServerHostName = cmbIP.Text;
                                        break;
                                    }
                                }
                            }
                        }
                            #region CatchBlock
                        catch (SocketException ex)
                        {
                            lblConnecting.Visibility = Visibility.Visible;
                            lblConnecting.Foreground = Brushes.Red;
                            lblConnecting.FontWeight = FontWeights.DemiBold;
                            HideDataInputUI(ex.SocketErrorCode + "\r\n" + cmbIP.Text);
                            return false;
                        }
                            #endregion
                    }
                    // The connecting view is shown before the attempt values are copied into
                    // connectionArgs.
                    HideDataInputUI();
                    #region ConnectionArgsSetup
                    connectionArgs.Password = password;
                    connectionArgs.SelectedLogin = selectedLogin;
                    connectionArgs.ServerIP = serverIP;
                    connectionArgs.ServerPort = serverPort;
                    #endregion
                    return true;
                }
                else
                {
                    lblConnecting.Visibility = Visibility.Visible;
                    lblConnecting.Foreground = Brushes.Red;
                    lblConnecting.FontWeight = FontWeights.DemiBold;
                    HideDataInputUI("Wrong IP Address format \r\n" + cmbIP.Text);
                    return false;
                }
            }
            else
            {
                // No message and no view change here; the constructor or the Apply handler decides
                // what to show.
                return false;
            }
        }
        /// <summary>
        /// Gives the TCP connect 200 ms. Any exception, a refused connect or a slow reply counts as
        /// not listening.
        /// </summary>
        private bool CheckIsServerListening(string ipAddress, int port)
        {
            int ms_delay = 200;
            bool isConnected = false;
            try
            {
                using (System.Net.Sockets.Socket checkSocket = new System.Net.Sockets.Socket(
                                  System.Net.Sockets.AddressFamily.InterNetwork,
                                  System.Net.Sockets.SocketType.Stream,
                                  System.Net.Sockets.ProtocolType.Tcp))
                {
                    // BeginConnect starts the connect without blocking; WaitOne then waits at most
                    // 200 ms, and success also requires Connected.
                    IAsyncResult result = checkSocket.BeginConnect(ipAddress, port, null, null);
                    //if it take more than 200ms
                    isConnected = result.AsyncWaitHandle.WaitOne(ms_delay, true) && checkSocket.Connected;
                    // Closing releases the socket whatever the state of the pending connect.
                    checkSocket.Close();
                }
                return isConnected;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        #endregion

        #region Handling

        
        /// <summary>
        /// Sets btnCancel.IsCancel 100 ms later through a timer that disposes itself in its first
        /// Elapsed handler. True lets the Escape key trigger Cancel; HideDataInputUI passes false
        /// and a login rejection passes true.
        /// </summary>
        private void ChangeCancelingProperty(bool isCancel)
        {
            Timer delayTimer = new Timer(100);
            delayTimer.Elapsed += delegate(object sender, ElapsedEventArgs e)
            {
                delayTimer.Dispose();
                Dispatcher.Invoke(new Action(() =>
                {
                    btnCancel.IsCancel = isCancel;
                }));
            };
            delayTimer.Start();
        }
        /// <summary>
        /// Dispatcher.Invoke moves the update to the UI thread, whichever thread the core raises
        /// the event on.
        /// </summary>
        private void Core_ConnectionAcceptedEvent()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                pgbConnection.Value = 20;
                pgbConnection.Foreground = Brushes.Green;
            }));
        }
        /// <summary>
        /// When gd.startJob is true, the used values are saved and the bar moves to 50. Otherwise
        /// the cause is shown, Apply becomes Retry, and the core is closed and dropped, so the next
        /// connect builds a new one.
        /// </summary>
        private void Core_LoginHandler(GeneralData gd)
        {
                Dispatcher.Invoke(new Action(() =>
                {
                    if (gd.startJob)
                    {
                        ArrangeLastLoginUsage(connectionArgs);

                        pgbConnection.Value = 50;
                        pgbConnection.Foreground = Brushes.DarkGreen;
                    }
                    else
                    {
                        pgbConnection.Foreground = Brushes.Red;
                        pgbConnection.Value = pgbConnection.Maximum;
                        lblConnecting.Content = GetLocalizedCause(gd.rejectCause);
                        btnApply.SetResourceReference(Button.ContentProperty, "Retry");
                        btnApply.Tag = true;
                        ChangeCancelingProperty(true); 
                        if (core != null)
                        {
                            core.Close();
                            core = null;
                        }
                        // With use-last-login on, Show makes the window visible with the failure
                        // on it.
                        if (settings.useLastLogin)
                        {
                            Show();
                            btnApply.Tag = true;
                        }
                    }
                }));
        }
        /// <summary>
        /// Turns the bar blue and holds the UI thread for 200 ms before handing the core to
        /// LoginCompletedEvent.
        /// </summary>
        private void Core_SettingsCompletedHandlerEvent()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                pgbConnection.Foreground = Brushes.Blue;
                System.Threading.Thread.Sleep(200);

                On_LoginCompletedEvent(core);
            }));
        }
        /// <summary>
        /// Does the same as the login failure branch but prefixes "Connection Rejected" and leaves
        /// btnCancel.IsCancel unchanged.
        /// </summary>
        private void Core_ConnectionRejectedEvent(string cause)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                pgbConnection.Foreground = Brushes.Red;
                pgbConnection.Value = pgbConnection.Maximum;
                lblConnecting.Content = "Connection Rejected" + "\r\n" +GetLocalizedCause(cause);
                btnApply.SetResourceReference(Button.ContentProperty, "Retry");
                btnApply.Tag = true;
                if (core != null)
                {
                    core.Close();
                    core = null;
                }
                if (settings.useLastLogin)
                {
                    Show();
                    btnApply.Tag = true;
                }
            }));
        }
        /// <summary>
        /// Uses the text before the first "\r" as a resource key. FindResource throws when the key
        /// is missing, and then the whole message is returned. For example, "Wrong port format
        /// \r\n70000" looks up "Wrong port format " and falls back to the full text. Null or empty
        /// input gives an empty string.
        /// </summary>
        private string GetLocalizedCause(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                try
                {
                    return App.Current.FindResource(message.Split(new string[] { "\r" }, StringSplitOptions.None)[0]).ToString();
                }
                catch
                {
                    return message;
                }
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Reads the four values from the controls on every click. With Tag false it validates and
        /// connects, clearing the address selection on failure; with Tag true it only returns to
        /// the input fields.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            serverIP = cmbIP.Text;
            serverPort = cmbPort.Text;
            selectedLogin = cmbLogin.Text;
            password = pswPassword.Password;
            if (!Convert.ToBoolean(btnApply.Tag))
            {
                if (ValidateIP())
                {
                    SetupCore();
                }
                else
                {
                    cmbIP.SelectedIndex = -1;
                }
            }
            else
                ShowDataInputUI();
        }

        /// <summary>
        /// Sets core to null and raises LoginCompletedEvent with null, so Connection_Closing later
        /// finds no core to detach its handlers from.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            core = null;
            On_LoginCompletedEvent(core);
        }

        /// <summary>
        /// Maps the selected text to a locale and index, saves settings.xml, and sets App.language
        /// from App.m_Languages. Text matching no case leaves the locale unchanged and uses index
        /// 0.
        /// </summary>
        private void cmbLang_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CultureInfo newUiCulture = null;
            int languageIndex = 0;
            switch (cmbLang.SelectedItem.ToString())
            {
                case "English":
                    settings.locale = "en";
                    languageIndex = 0;
                    break;
                case "Русский":
                    settings.locale = "ru";
                    languageIndex = 1;
                    break;
                case "Romanian":
                    settings.locale = "ro";
                    languageIndex = 2;
                    break;
                default:
                    break;
            }

            CfgManager cfgManager = new CfgManager(AppDomain.CurrentDomain.BaseDirectory + "settings.xml", settings);
            cfgManager.SerializeObjSettings(settings);
            newUiCulture = App.m_Languages[languageIndex];

            if (newUiCulture != null)
                App.language = newUiCulture;
        }
        /// <summary>
        /// A null IsChecked converts to false.
        /// </summary>
        private void cbxUseNextTime_Click(object sender, RoutedEventArgs e)
        {
            settings.useLastLogin = Convert.ToBoolean(cbxUseNextTime.IsChecked);
            CfgManager manager = new CfgManager(AppDomain.CurrentDomain.BaseDirectory + "settings.xml", settings);
            manager.SerializeObjSettings(settings);
        }
        /// <summary>
        /// Keeps cmbLang in step when the language is changed elsewhere in the application, using
        /// the same index mapping as Connection_Loaded.
        /// </summary>
        private void LanguageChanged(object sender, EventArgs e)
        {
            switch (settings.locale)
            {
                case "en":
                    cmbLang.SelectedIndex = 0;
                    break;
                case "ru":
                    cmbLang.SelectedIndex = 1;
                    break;
                case "ro":
                    cmbLang.SelectedIndex = 2;
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region EventHandlers
        public event LoginCompletedHandler LoginCompletedEvent;
        /// <summary>
        /// Raises the event only when it has subscribers; the argument is the connected core, or
        /// null after Cancel.
        /// </summary>
        protected virtual void On_LoginCompletedEvent(Core.Core core)
        {
            if (LoginCompletedEvent != null)
                LoginCompletedEvent(core);
        }

        /// <summary>
        /// Disposes the timer and unsubscribes from the language event and from the core's events,
        /// so neither keeps calling into a closed window.
        /// </summary>
        private void Connection_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (progressTimer != null)
            {
                progressTimer.Dispose();
                progressTimer = null;
            }
            App.EvtLanguageChanged -= LanguageChanged;
            if (core != null)
            {
                this.core.ConnectionRejectedEvent -= this.Core_ConnectionRejectedEvent;
                this.core.ConnectionAcceptedEvent -= this.Core_ConnectionAcceptedEvent;
                this.core.LoginHandlerEvent -= this.Core_LoginHandler;
                this.core.SettingsCompletedHandlerEvent -= this.Core_SettingsCompletedHandlerEvent;
            }
        }
        #endregion
    }
    /// <summary>
    /// Takes the core to hand over, or null when the dialog is cancelled.
    /// </summary>
    public delegate void LoginCompletedHandler(Core.Core core);
}
