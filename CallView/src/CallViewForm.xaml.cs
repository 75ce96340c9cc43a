/*
 * Drives the agent's floating call panel: it subscribes to core events for captions, call, ringer,
 * device and notification states, moves each onto the UI thread, and redraws a column of per-call
 * rows kept in InfoRowsList and mainPanel. Commands from the dialer, DSS panel, device buttons and
 * group login dialog all pass through Translate_Command. It either absorbs dialer and DSS closing
 * notices or raises EvtSendCallCommand toward the core's request transmitter. Showing and hiding
 * go through PanelShowHide, which arms show_timer; when that elapses the window either minimizes
 * to the tray icon or fades out through fade_timer. Tray menu handlers open settings, logs, call
 * tables read over PostgreSQL, chat, SMS, customer cards and language switches. On_ReconnectEvent
 * and the Closing handler tear down handlers, child windows and the core connection in a fixed
 * order.
 */
using CIDLL;
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Core;
using WPFTaskbarNotifier;
using SettingsWindow;
using DialerPanel;
using ComState;
using DSS_Panel;
using LaNet.Settings.Updates;
using CSTAHandler;
using LaChat.Commands;
using System.Windows.Shapes;
using LaChat;
using Npgsql;
using Core.CRM.Model;
using CallView.FORMS;
using CallView.FORMS.SMS;
using CallView.FORMS.CustomerCard;

namespace CallView
{

    /// <summary>
    /// Логика взаимодействия для CallViewForm.xaml
    /// </summary>
    public partial class CallViewForm : Window
    {
        #region Fields

        /// <summary>
        /// Selects which window dimension window_Resize changes while isResizing is set.
        /// </summary>
        private enum ResizeType { Width, Height }
        public Core.Core core;
        public FontFamily clockFont;
        public Dialer dialer;
        public DssPanel dss_panel;
        public ChatLogicController chatController;
        public SMS_Controller smsController;
        public CommandState dialerLastCommand;
        public WebDataGetter webDataGetter;
        public string dialerLastShortID;
        public string dialerLastNewShortID;
        /// <summary>
        /// Holds the same list object as the static Core.Core.myCosSetts, read once when the form
        /// is constructed.
        /// </summary>
        public List<string> myCosSetts = Core.Core.myCosSetts;
        /// <summary>
        /// Sized at five entries when the form is created.
        /// </summary>
        public string[] dss_parms = new string[5];
        public string vmDN = "591";
        public CallViewButtons CallViewButtonsHandler;
        private SettingsWindow.SettingsWindow settingsWindow;
        /// <summary>
        /// Clock display, placed in column 2 of ControlBoxGrid by the constructor and rewritten
        /// every second by clockTimer_Elapsed.
        /// </summary>
        TextBox ltb = new TextBox();
        /// <summary>
        /// A System.Timers timer with a 1000 ms interval, so its Elapsed handler runs on a pool
        /// thread and must go through the Dispatcher to touch ltb.
        /// </summary>
        System.Timers.Timer clockTimer = new System.Timers.Timer(1000);
        public int callsInFront = 0;
        /// <summary>
        /// Running panel width passed through each row's Stat_Check in AtMessRedrawing; Start sets
        /// it to 513 before any row exists, and it falls back to 486 when the last row is gone.
        /// </summary>
        public int width = 560; 
        /// <summary>
        /// True only while a fade-out is running. show_timer_Elapsed sets it; it is cleared when
        /// fade_timer finishes or when PanelShowHide shows the window with a nonzero showTime.
        /// Drag, exit and click handlers read it to choose between saving the position and
        /// restoring the panel.
        /// </summary>
        private bool fade = false;
        public byte[] empty = { 0, 255, 0, 255, 0 };
        public SetTimeRangeWindow strw;
        /// <summary>
        /// Default range for the call-log tables, 08:00 to 17:00 on the day the form is created.
        /// The log menu handlers overwrite start and end with the last range picked in
        /// SetTimeRangeWindow, so the dialog reopens with that range.
        /// </summary>
        DateTime start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 8, 0, 0);
        DateTime end = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 17, 0, 0);
        /// <summary>
        /// Set by the initiate handlers and cleared by window_endResize; while it is true, mouse
        /// moves over the edge rectangles resize the window.
        /// </summary>
        private bool isResizing = false;
        private ResizeType resizeType;

        /// <summary>
        /// Vertical StackPanel that Start creates and sets as btnFalse's content; each call row's
        /// globStPanel is a child of it. It stays null until Start runs.
        /// </summary>
        public StackPanel mainPanel;
        private ColumnDefinition colDef;
        private RowDefinition rowDef;
        private ImageSource imsrc;
        private System.Windows.Controls.Image stateIcon;
        private string version;
        private const bool SHOW = true;
        private const bool HIDE = false;
        /// <summary>
        /// Last position saved by dragging the window; ExitClick copies these back into settings
        /// unless a fade is running.
        /// </summary>
        private int loc_x;
        private int loc_y;
        public byte[] _call_ref;
        /// <summary>
        /// One visualizer per call row, kept in step with mainPanel's children; rows leave it
        /// through check_time_over_timer_Tick or ClearPanel.
        /// </summary>
        public List<CallStateVisualizator> InfoRowsList;
        /// <summary>
        /// Windows Forms timers raise Tick on the thread that created them, so fade_timer and
        /// check_time_over_timer change window and panel properties without going through the
        /// Dispatcher.
        /// </summary>
        public System.Windows.Forms.Timer fade_timer;
        public System.Windows.Forms.Timer check_time_over_timer;
        /// <summary>
        /// Auto-hide timer whose interval is showTime seconds converted to milliseconds by
        /// PanelShowHide; its Elapsed runs off the UI thread.
        /// </summary>
        private System.Timers.Timer show_timer;
        public Core.Settings settings;

        #endregion

        #region Initialization

        /// <summary>
        /// Builds the window in a fixed order: styles and tray menu wiring, state icon, clock,
        /// timers, then caption, core handlers, language, lost-call groups, chat and web data, and
        /// finally Start, which creates mainPanel and shows the panel. When core.gd is null the
        /// form starts with an offline caption and gets no chat controller, because
        /// SetupChatController reads gd's nick and login.
        /// </summary>
        public CallViewForm(Core.Core core, List<CultureInfo> languages)
        {
            this.core = core;
            this.languages = languages;
            settings = core.settings;
            // Removes a fixed substring from appVersion; UpdateCaption shows
            // core.settings.appVersion itself, not this field.
            version = core.settings.appVersion.Replace("SelteRix", "");
            InitializeComponent();
            txbCallsInFront.Text = string.Empty;
            // dialerLastCommand starts as a command of type none, so it is not null before the
            // dialer ever sends a dial.
            dialerLastCommand = new CommandState();
            dialerLastCommand.Command = CommandsTypes.CmdsType.none;
            this.btnAttachLeft.Style = (Style)SharedResources.GetResourceDictionaryExt("ResourceDictionary1", "/Resources")["ButtonStyle2"];
            this.btnAttachRight.Style = (Style)SharedResources.GetResourceDictionaryExt("ResourceDictionary1", "/Resources")["ButtonStyle2"];
            this.btnFalse.Style = (Style)SharedResources.GetResourceDictionaryExt("FBSDictionary", "/SharedResx")["FBS"];
            this.btnFalse.Background = Brushes.Transparent;
            this.btnFalse.Margin = new Thickness(40, -1, 0, 1);
            this.nIcon.ContextMenu = contMenu;
            this.contMenu.IsHitTestVisible = true;
            this.contMenu.Focusable = true;
            this.contMenu.IsMouseDirectlyOverChanged += contMenu_IsMouseDirectlyOverChanged;
            this.contMenu.MouseLeave += new System.Windows.Input.MouseEventHandler(ContextMenu_MouseLeave);
            this.contMenu.LostFocus += new System.Windows.RoutedEventHandler(contMenu_LostFocus);
            this.contMenu.GotFocus += new System.Windows.RoutedEventHandler(contMenu_GotFocus);
            this.nIcon.MouseClick += new System.Windows.Input.MouseButtonEventHandler(nIcon_Click);
            this.nIcon.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(nIcon_TrayMouseDoubleClick);


            // Tray and state icons start yellow when the port type cannot do call control and as
            // the normal operator icon otherwise; UpdateCaption replaces them as the connection
            // state changes.
            if (!Core.GetFromDN.CheckControlAbility(Core.Core.MyPortType))
            {
                imsrc = new BitmapImage(new Uri(@"pack://application:,,,/CallView;component/Resources/OperatorYel.ico", UriKind.RelativeOrAbsolute));
            }
            else
            {
                imsrc = new BitmapImage(new Uri(@"pack://application:,,,/CallView;component/Resources/Operator.ico", UriKind.RelativeOrAbsolute));
            }
            this.nIcon.Icon = imsrc;

            stateIcon = new System.Windows.Controls.Image();
            stateIcon.Margin = new Thickness(2, 2, 2, 2);
            stateIcon.Source = imsrc;
            stateIcon.VerticalAlignment = VerticalAlignment.Top;
            ControlBoxGrid.Children.Add(stateIcon);
            Grid.SetRow(stateIcon, 0);
            Grid.SetColumn(stateIcon, 0);

            // The clock repeats every second; setting Enabled to true already starts it, so the
            // later Start call repeats that.
            this.clockTimer.Elapsed += new ElapsedEventHandler(clockTimer_Elapsed);
            this.clockTimer.Enabled = true;
            this.clockTimer.AutoReset = true;
            clockTimer.Start();

            ControlBoxGrid.Children.Add(ltb);
            Grid.SetRow(ltb, 0);
            Grid.SetColumn(ltb, 2);

            TittleBox.VerticalAlignment = VerticalAlignment.Top;
            ltb.Background = Brushes.Transparent;
            ltb.FontFamily = new System.Windows.Media.FontFamily(new Uri(@"pack://application:,,,/Resources/Advanced Pixel LCD-7"), "Advanced Pixel LCD-7");
            ltb.FontSize = 6;
            ltb.BorderThickness = new Thickness(0, 0, 0, 0);
            ltb.Margin = new Thickness(2, 7, 2, 0);
            ltb.Focusable = false;
            ltb.IsHitTestVisible = false;
            ltb.VerticalAlignment = VerticalAlignment.Top;
            ltb.HorizontalAlignment = HorizontalAlignment.Right;
            // The D2 format has no effect on string arguments, so this first value shows unpadded
            // digits with no separators, for example 9:5:3 appears as "953". clockTimer_Elapsed
            // replaces it with a padded HH:mm:ss value within the first second.
            ltb.Text = string.Format("{0:D2}", DateTime.Now.Hour.ToString()) + string.Format("{0:D2}", DateTime.Now.Minute.ToString()) + string.Format("{0:D2}", DateTime.Now.Second.ToString());

            // show_timer gets its interval only in PanelShowHide or AtMessRedrawing and is not
            // started here.
            show_timer = new System.Timers.Timer();
            show_timer.Elapsed += new ElapsedEventHandler(show_timer_Elapsed);

            fade_timer = new System.Windows.Forms.Timer();
            // fade_timer is enabled from the start, but fade_timer_Tick does nothing until fade
            // becomes true.
            fade_timer.Interval = 10;
            fade_timer.Tick += new EventHandler(fade_timer_Tick);
            fade_timer.Enabled = true;
            
            // Polls once per second for a row whose status is to_canceling.
            check_time_over_timer = new System.Windows.Forms.Timer();
            check_time_over_timer.Tick += new EventHandler(check_time_over_timer_Tick);
            check_time_over_timer.Interval = 1000;
            check_time_over_timer.Enabled = true;
            check_time_over_timer.Start();

            InfoRowsList = new List<CallStateVisualizator>();

            // An online caption needs core.gd for login and nick; without it an offline caption
            // with no user is shown. The offline branch calls ClearPanel, which only touches
            // mainPanel for existing rows, and InfoRowsList is still empty here.
            if (core.gd != null)
                this.UpdateCaption(core.settings.MyExt, core.gd.login, "online", core.gd.clientNick, true);
            else
                this.UpdateCaption("Logged-In as ", "", "offline", "", true);

            // Core handlers are attached before LanguageChanged raises its event and before chat
            // setup, so core events arriving from this point on reach the form.
            HandlersAssignment(true);
            this.LanguageChanged(this, null);
            SetupLostGroupsList();
            if (core.gd != null)
                SetupChatController(core);
            SetupWebDataGetter();
            // Start runs last because it creates mainPanel; the UI-thread timers cannot tick
            // before the constructor returns, so they never see mainPanel as null.
            this.Start();
        }

        /// <summary>
        /// Rebinds the form to a new core object after construction: it replaces core and settings,
        /// shows the panel, re-subscribes handlers, refreshes language and groups, rebuilds chat
        /// and web data, and marks the core fully initialized as CallView_Loaded does. Unlike the
        /// constructor it reads core.gd without a null check, so gd must be set. Handlers on a
        /// previous core are detached only by HandlersAssignment(false), which On_ReconnectEvent
        /// calls.
        /// </summary>
        public void CoreUpdate(Core.Core core)
        {
            this.core = core;
            settings = core.settings;
            PanelShowHide(true);
            this.UpdateCaption(core.settings.MyExt, core.gd.login, "online", core.gd.clientNick, true);
            HandlersAssignment(true);

            this.LanguageChanged(this, null);
            SetupLostGroupsList();

            SetupChatController(core);
            core.completelyInitialized = true;
            if (core.cController != null)
            {
                // stepsToDie is set to -1 here and in CallView_Loaded whenever a controller
                // exists.
                core.cController.stepsToDie = -1;
            }
            Checker.CheckLicenseItems(this);

            //if profile updated need to refresh web data
            SetupWebDataGetter();
        }

        /// <summary>
        /// Creates the chat controller from the core's user id, endpoint, socket, extension, nick
        /// and login plus two fixed numbers, then wires it both ways. Core chat commands, language
        /// changes and closing reach the controller, and its outgoing commands go to
        /// core.SendChatControlCommand. Its extra-message event shows the red banner in
        /// NotifyOpenChatRequest. RequestContactsAtStart is called only after all the wiring is in
        /// place.
        /// </summary>
        private void SetupChatController(Core.Core core)
        {
            chatController = new ChatLogicController
                    (Convert.ToInt64(core.userDbID),
                    core.localEndpoint,
                    core.socketID,
                    core.settings.myExt,
                    core.gd.clientNick,
                    core.gd.login,
                    674, 360);
            core.ChatCommandReceivedEvent += new ChatCommandReceived(chatController.ProcessRecievedCommand);
            core._LanguageChangedEvent += new CoreLanguageChanged(chatController.LanguageChanged);
            chatController.SendChatCommandEvent += new SendChatCommand(core.SendChatControlCommand);
            core.ClosingCallViewEvent += new ClosingAll(chatController.SupervisorClosed);
            chatController.ExtraMessagetReceivedEvent += NotifyOpenChatRequest;
            chatController.RequestContactsAtStart();
        }


        private void SetVersion()
        {
            // The executable is named by a relative path, so it resolves against the process's
            // current directory.
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo("Bralerio Agent Pro.exe");

            version = myFileVersionInfo.FileVersion;
        }
        /// <summary>
        /// Closes any previous WebDataGetter before making a new one, so after a CoreUpdate only
        /// one getter, built on the current core, is referenced.
        /// </summary>
        private void SetupWebDataGetter()
        {
            if(webDataGetter != null)
            {
                webDataGetter.Close();
            }
            webDataGetter = new WebDataGetter(core);
        }

        private void contMenu_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void contMenu_IsMouseDirectlyOverChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void contMenu_LostFocus(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Closes the tray context menu as soon as the pointer leaves it.
        /// </summary>
        private void ContextMenu_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            nIcon.ContextMenu.IsOpen = false;
        }
        private void nIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // A double click on the tray icon goes through PanelShowHide without the nfy_icon
            // flag, so keepHidden can still keep the panel hidden.
            PanelShowHide(true);

        }

        /// <summary>
        /// Removes at most one to_canceling row per tick: the row leaves InfoRowsList, its panel
        /// leaves mainPanel, and it is closed. The break is required because the list was changed
        /// inside the foreach, and the next enumeration step would throw. Three rows to cancel
        /// therefore take three ticks, about three seconds.
        /// </summary>
        private void check_time_over_timer_Tick(object sender, System.EventArgs e)
        {
            foreach (CallStateVisualizator item in InfoRowsList)
            {
                if (item.status == "to_canceling")
                {
                    InfoRowsList.Remove(item);
                    mainPanel.Children.Remove(item.globStPanel);
                    item.Close();
                    break;
                }
            }

        }

        private void show_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // While the tray menu is open the panel must not hide, so the timer is re-armed for
            // another showTime period instead of hiding. This repeats every period until the menu
            // closes. The menu is read on the UI thread, as Elapsed runs on a pool thread.
            if (this.Dispatcher.Invoke(() => contMenu.IsVisible))
            {
                show_timer.Interval = 1000 * Convert.ToDouble(settings.showTime);
                show_timer.AutoReset = true;
                show_timer.Start();

                return;
            }

            if (show_timer.Interval == 0)
                return;

            // Without fading the panel hides at once. With fading, fade is raised, fade_timer is
            // started on the UI thread, and show_timer is stopped so it cannot fire again during
            // the fade.
            if (!settings.useFade)
                PanelShowHide(false);
            else
            {
                fade = true;
                this.Dispatcher.Invoke((Action)(() =>
                    {
                        fade_timer.Enabled = true;
                        fade_timer.Start();
                    }));

                show_timer.Stop();
                show_timer.Enabled = false;
            }
        }

        /// <summary>
        /// While fade is true, each tick lowers opacity by 0.01 and moves the window 1 px right and
        /// 2 px down. From opacity 0.9 about 89 ticks pass before opacity reaches 0.01, drifting
        /// the window about 89 px right and 178 px down; then it is hidden and the timer stops.
        /// PanelShowHide(true) later restores Left and Top from settings.
        /// </summary>
        private void fade_timer_Tick(object sender, EventArgs e)
        {
            if (fade)
            {

                this.Opacity = this.Opacity - 0.01;
                this.Left = this.Left + 1;
                this.Top = this.Top + 2;
                if (this.Opacity <= 0.01)
                {
                    fade = false;
                    this.PanelShowHide(false);
                    fade_timer.Stop();

                }
                else
                {
                }
            }
        }

        /// <summary>
        /// Shows two-digit fields, so 9:05:03 appears as "09:05:03". Dispatcher.Invoke is needed
        /// because Elapsed runs off the UI thread, and any exception from the invoke is swallowed.
        /// </summary>
        private void clockTimer_Elapsed(object sender, ElapsedEventArgs e)
        {

            try
            {
                this.Dispatcher.Invoke((Action)(() =>
               {
                   ltb.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
               }));
            }
            catch { }
        }

        /// <summary>
        /// With true it subscribes the form's handlers to core events, and with false it removes
        /// them. Removal with new delegate instances works because delegates compare equal by
        /// target and method. Each call with true adds one more subscription per event. The ack and
        /// send-command links depend on core.cController when attaching, but the ack handler is
        /// removed whether or not a controller exists.
        /// </summary>
        private void HandlersAssignment(bool assign)
        {
            if (assign)
            {
                core.EvtUpdateAgentUiCaption          += new PresenterCaptionUpdater(UpdateCaption);
                core.EvtDeviceStateReceived           += new DeviceInCallStateReceivedHandler(DeviceStateReceived);
                core.EvtCallStateReceived             += new CallStateReceivedHandler(CallStateReceived);
                core.EvtRingerStateReceived           += new RingerStateReceived(RingerStateReceivedHandler);
                core.EvtNotificationReceived           += new NotificationReceivedHandler(ProcessNotification);
                core.EventCustomerCardLaunchRequest   += Core_EventCustomerCardLaunchRequest;
                Core.CRM.Model.ContactModel.EventContactModelInitialized += ContactModel_EventContactModelInitialized;

                if (core.cController != null)
                {
                    core.ackMessProcessor.EvtCommandAckReceived += new CmdAckReceivedHandler(AckRecieved);
                    // Within this form, this is the only subscriber added to EvtSendCallCommand;
                    // without a controller, On_CallCommandReceived finds no handler from this
                    // form.
                    EvtSendCallCommand += new SendRequestHandler(core.cController.requestTransmitter.ProcessCommand);
                }
                ChatOpenRequestEvent += core.callViewForm_ChatOpenRequestEvent;
                core.EventCustomerCardCallRequest += Core_EventCustomerCardCallRequest;
            }
            else
            {
                core.EvtUpdateAgentUiCaption          -= new PresenterCaptionUpdater(UpdateCaption);

                // The chat controller's extra-message event is attached in SetupChatController and
                // detached only here.
                if (chatController != null)
                    chatController.ExtraMessagetReceivedEvent -= NotifyOpenChatRequest;
                core.EvtDeviceStateReceived           -= new DeviceInCallStateReceivedHandler(DeviceStateReceived);
                core.EvtCallStateReceived             -= new CallStateReceivedHandler(CallStateReceived);
                core.EvtRingerStateReceived           -= new RingerStateReceived(RingerStateReceivedHandler);
                core.EvtNotificationReceived           -= new NotificationReceivedHandler(ProcessNotification);
                core.ackMessProcessor.EvtCommandAckReceived -= new CmdAckReceivedHandler(AckRecieved);
                core.EventCustomerCardLaunchRequest -= Core_EventCustomerCardLaunchRequest;
                Core.CRM.Model.ContactModel.EventContactModelInitialized -= ContactModel_EventContactModelInitialized;

                if (core.cController != null)
                {
                    EvtSendCallCommand -= new SendRequestHandler(core.cController.requestTransmitter.ProcessCommand);
                }
                ChatOpenRequestEvent -= core.callViewForm_ChatOpenRequestEvent;
                core.EventCustomerCardCallRequest -= Core_EventCustomerCardCallRequest;
            }
        }

        /// <summary>
        /// Adds one column and one tagged row to MainGrid, puts mainPanel inside btnFalse, restores
        /// the saved position and opacity, shows the panel and attaches the attach-button and key
        /// handlers. Each call adds another column, row and pair of click handlers, so it runs
        /// once, from the constructor.
        /// </summary>
        public void Start()
        {
            GridLengthConverter gridLengthConverter = new GridLengthConverter();
            // Define the first column
            colDef = new ColumnDefinition();
            colDef.Focusable = false;
            // Add it first to container to make sure it is the leftmost column
            MainGrid.ColumnDefinitions.Add(colDef);
            MainGrid.VerticalAlignment = VerticalAlignment.Stretch;

            // Define the second row
            rowDef = new RowDefinition();
            // Tag this row so that we can delete it independently of the first one
            rowDef.Tag = true;

            rowDef.Focusable = false;
            // Add it after the first one. We need to do it this way to have the first one stay visibly above it
            MainGrid.RowDefinitions.Add(rowDef);

            mainPanel = new StackPanel();
            mainPanel.Orientation = Orientation.Vertical;
            mainPanel.Focusable = false;
            // btnFalse acts as the container for the call rows, with a minimum width of 431.
            btnFalse.MinWidth = 431;
            // Put our StackPanel into this column
            btnFalse.Content = mainPanel;
            btnFalse.HorizontalContentAlignment = HorizontalAlignment.Stretch;

            // Replaces the 560 field initializer before any row is drawn.
            width = 513;
            this.Left = settings.loc_x;
            this.Top = settings.loc_y;
            this.Opacity = Convert.ToDouble(settings.trnsy / 100);
            PanelShowHide(true);
            // CallViewButtons receives the whole form.
            CallViewButtonsHandler = new CallViewButtons(this);
            btnAttachLeft.Click += new RoutedEventHandler(LeftButton_Click);
            btnAttachRight.Click += new RoutedEventHandler(RightButton_Click);
            this.KeyDown += new KeyEventHandler(MainWindow_KeyDown);
        }
        #endregion

        #region Language settings
        /// <summary>
        /// List of possible languages - used for settings menu
        /// </summary>
        List<CultureInfo> languages;

        /// <summary>
        /// Reaction to language change event - sets locale explicitly - sets flags in menu 
        /// and invokes LanguageChangedEvent loginvoke main form redrawing
        /// </summary>
        public void LanguageChanged(object sender, System.EventArgs e)
        {
            // Maps the locale to an index into languages: "en" gives 0, "ru" 1 and "ro" 2. Any
            // other locale leaves all three menu items unchecked and uses index 0. For "ro" the
            // list must hold at least three cultures.
            int langNumber = 0;
            English.IsChecked = Russian.IsChecked = Romanian.IsChecked = false;
            switch (core.settings.locale)
            {
                case "en" : English.IsChecked = true;
                    langNumber = 0;
                    break;
                case "ru" : Russian.IsChecked = true;
                    langNumber = 1;
                    break;
                case "ro" : Romanian.IsChecked = true;
                    langNumber = 2;
                    break;
            }
            // Only while minimized, each MenuItem header in btnFalse's context menu is invalidated
            // so it is evaluated again; exceptions for single items are ignored.
            if (this.WindowState == WindowState.Minimized)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {

                    foreach (object item in btnFalse.ContextMenu.Items)
                    {
                        try
                        {
                            if (item is MenuItem)
                            {
                                ((MenuItem)item).InvalidateProperty(MenuItem.HeaderProperty);
                            }

                        }
                        catch (Exception ex)
                        {

                        }
                    }
                }));
            }
            // The locale is saved before LanguageChangedEvent is raised.
            core.SaveSettings();
            On_LanguageChangedEvent(languages[langNumber]);
        }
        #endregion
        #region Notifications handling
        /// <summary>
        /// Hendle notifications from core - to enable customized interface
        /// </summary>
        public void ProcessNotification(NotificationArgument notificationArg)
        {
            // Only registration-state and active-device notifications matter here. The device
            // buttons are shown only when PbxModel is set and starts with a fixed prefix,
            // otherwise hidden. Invoke runs the update on the UI thread whatever thread raises the
            // notification.
            if (notificationArg.UpdateKind == UpdateKinds.RgsState || notificationArg.UpdateKind == UpdateKinds.ChangeActiveDevice)
            {
                this.Dispatcher.Invoke(new Action(() => 
                UpdateActiveDeviceButtons(!string.IsNullOrEmpty(Core.Core.PbxModel) && Core.Core.PbxModel.StartsWith("NSX"))
                ));
            }
        }
        #endregion
        #region Customer card launch from ClientInfoModel

        private void ContactModel_EventContactModelInitialized()
        {
            // Enables the card button and menu item once the contact model reports that it is
            // initialized; the event is static on ContactModel.
            this.Dispatcher.Invoke((Action)(() =>
                {
                    this.btnCard.IsEnabled = true;
                    this.miCustomerCard.IsEnabled = true;
                }));
        }

        private void Core_EventCustomerCardLaunchRequest(Core.Core core, string phone, int callRoomNr, Guid inforowId)
        {
            // Ignores the request until core.contactModel exists. Otherwise it opens a card for
            // the phone, call room and row id on the UI thread, passing false where the menu path
            // passes true, and registers the handler that clears the row's open flag on close.
            if (core.contactModel == null) return;

            this.Dispatcher.Invoke((Action)(() =>
                {
                    CallView.FORMS.CustomerCard.CustomerCard customerCardForm = new CallView.FORMS.CustomerCard.CustomerCard(webDataGetter, phone, core, callRoomNr, inforowId, false);
                    customerCardForm.EventCustomerCardClosed += CustomerCard_EventCustomerCardClosed;
                    customerCardForm.Show();
                }));
        }


        private void Core_EventCustomerCardCallRequest(string phone)
        {
            // Null or empty phones are ignored. An existing dialer is restored and reloaded with
            // the number; otherwise a new one is created with the number filled in but no call
            // placed, and made topmost.
            if (string.IsNullOrEmpty(phone)) return;

            if (dialer != null)
            {
                dialer.WindowState = WindowState.Normal;
                dialer.Reload(core, phone, string.Empty);
            }
            else
            {
                SetUpDialer(phone);
                dialer.Topmost = true;
            }
        }
        #endregion
        #region Data procesors
        public void CallStateReceived(CallState CallSt, int messNr, string name, string connectionState) 
        {
            // Each of these handlers hands its work to the UI thread with the synchronous
            // Dispatcher.Invoke, so the raising thread waits until the redraw finishes.
            this.Dispatcher.Invoke(new Action(() =>
            AtMessRedrawing(CallSt, messNr, name, connectionState)));
        }

        public void RingerStateReceivedHandler(CallState CallSt) 
        {
            this.Dispatcher.Invoke(new Action(() =>
            RingerStateChanged(CallSt)));
        }

        private void DeviceStateReceived(DeviceState deviceState) 
        {
            // Device states are forwarded only while a DSS panel exists.
            this.Dispatcher.Invoke(new Action(() => { if (dss_panel != null) { On_EvtDeviceStateReceived(deviceState.device, deviceState.deviceCallState, deviceState.callID, deviceState.newCallID, deviceState.scID); } }));
        }
        public void AckRecieved(CommandState cmdAck)
        {
            // Only acknowledgements with Ack set are forwarded; others end here.
            if (cmdAck.Ack)            
            this.Dispatcher.Invoke(new Action(() => On_EvtCmdAckReceived(cmdAck)));
        }

        public void NotifyOpenChatRequest(ChatCommand command)
        {
            // With fromNick "agent1", from "205" and message "hi", the banner reads "agent1[205]:
            // hi" on a red background with its close button visible.
            if (!string.IsNullOrEmpty(command.ExtraMessage))
            {
                spMessages.Background = System.Windows.Media.Brushes.Red;
                btnCloseMessPanel.Visibility = System.Windows.Visibility.Visible;
                if (!string.IsNullOrEmpty(command.Route.fromNick))
                    txbMessage.Text = command.Route.fromNick;
                if (!string.IsNullOrEmpty(command.Route.from))
                    txbMessage.Text += "[" + command.Route.from + "]:  ";
                txbMessage.Text += command.ExtraMessage;
                 // keepHidden is turned off just for this call so PanelShowHide cannot force the
                 // panel hidden, then its saved value is put back.
                 bool savedKeepHidden = settings.keepHidden;
                settings.keepHidden = false;
                PanelShowHide(true);
                settings.keepHidden = savedKeepHidden;
            }
        }
        #endregion

        #region Command prepare, not used for now it is flexible enough for further use, used by dialer now

        /// <summary>
        /// Routes commands by sender, and each sender matches at most one branch, so a command is
        /// forwarded at most once. For the dialer, a dial command ends the dialer bookkeeping and
        /// any other command is forwarded. For DSS, dlrClosing drops the panel reference and
        /// anything else, such as the dlrDevActive commands built by the device buttons, is
        /// forwarded.
        /// </summary>
        public void Translate_Command(CommandState command)
        {
            if (command.sender == CmdSender.CmdSenderCategory.DLR )
            {
                // last dialer action was Dial command
                if( command.CmdCat == CommandsTypes.CmdCategory.Disp && command.Command == CommandsTypes.CmdsType.dlrDialer)
                {
                    /*! Saving lastCommandSent, ConnectionID, NewConnectionID  - to be able to handle in the future
                        dialer's call-id in case actions with outgoing call`s line fail */
                    dialerLastCommand = dialer.lastCommand;
                    // These values stay available after the dialer reference is dropped below.
                    dialerLastShortID = dialer.ConnectionID;
                    dialerLastNewShortID = dialer.newConnectionID;
                    /*! No need to get ACK, since calls to dialer is not sent from here */
                    this.EvtCmdAckReceived -= dialer.AckReceived;
                    dialer = null;
                    return;
                }
                else
                On_CallCommandReceived(command);
            }
            if (command.sender == CmdSender.CmdSenderCategory.DSS)
            {
                if (command.CmdCat == CommandsTypes.CmdCategory.Disp && command.Command == CommandsTypes.CmdsType.dlrClosing)
                {
                    // With dss_panel null, LeftButton_Click builds a new panel next time.
                    dss_panel = null;
                    return;
                }
                else
                On_CallCommandReceived(command);
            }
            // Socket-originated commands and the assign box's LIST_ASSIGN are always forwarded
            // unchanged. A sender that matches none of these categories is ignored.
            if (command.sender == CmdSender.CmdSenderCategory.SKT || command.sender == CmdSender.CmdSenderCategory.LANserver)
            {
                On_CallCommandReceived(command);
            }
        }

        public void Dialer_EventStartSMS_Request(LaNet.Contact.SpeedDialContact contact)
        {
            // Returns without opening a window when no license data is loaded or the item at index
            // 8 has value 0. The SMS window is placed from the dialer's position, so dialer must
            // be non-null here.
            if (core.lcns == null || core.lcns.Item3[8].value == 0) return;
            SmsWindow sms = new SmsWindow(this, dialer.Left, dialer.Top, dialer.Top, null, contact, true);
            sms.Show();
        }

        #endregion

        #region Управление формой

        private void MainWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (InfoRowsList.Count == 0)
            {
                if (e.Key == Key.Back) { }
                if (e.Key == Key.Escape) { }
            }
        }

        /// <summary>
        /// Marks the core fully initialized, sets stepsToDie when a controller exists, and runs the
        /// license check for this form. With LogoutOnExit it logs the extension in to each group
        /// listed for its station.
        /// </summary>
        private void CallView_Loaded(object sender, RoutedEventArgs e)
        {
            clockFont = new System.Windows.Media.FontFamily(new Uri(@"pack://application:,,,/Resources/Advanced Pixel LCD-7"), "Advanced Pixel LCD-7");
            btnFalse.Focus();
            core.completelyInitialized = true;
            if (core.cController != null)
            {
                core.cController.stepsToDie = -1;
            }
            Checker.CheckLicenseItems(this);


            if (settings.LogoutOnExit)
            {
                string[] dnd_group = null;

                // Takes the first pbx_dss_parms_list entry whose field 1 is this extension and
                // field 2 is "station"; field 8 holds ':'-separated group entries.
                foreach (string[] item in Core.Core.pbx_dss_parms_list)
                {
                    if (item[1] == settings.myExt && item[2] == "station")
                    {
                        dnd_group = new string[item[8].Split(':').Length];

                        Array.Copy(item[8].Split(':'), dnd_group, dnd_group.Length);
                        break;
                    }
                }


                // Each entry loses its first character before use as the dialed group, so
                // "x600:x601" sends login commands for "600" and "601". With no matching station
                // entry dnd_group stays null and the loop does not run.
                for (int n = 0; dnd_group != null && n < dnd_group.Length; n++)
                {
                    CommandState groupCommand = new CommandState();
                    groupCommand.sender = CmdSender.CmdSenderCategory.DSS;
                    groupCommand.Command = CommandsTypes.CmdsType.dlrLogin;
                    groupCommand.CmdCat = CommandsTypes.CmdCategory.Disp;
                    groupCommand.device = settings.myExt;
                    groupCommand.dialed = dnd_group[n].Remove(0, 1);
                    On_CallCommandReceived(groupCommand);
                    dnd_group[n] = "i" + groupCommand.dialed;
                }

            }
        }

        private void CallView_Closing(object sender, CancelEventArgs e)
        {

            // Same station lookup as CallView_Loaded, but each group gets a logoff command before
            // the window closes.
            if (settings.LogoutOnExit)
            {
                string[] dnd_group = null;

                foreach (string[] item in Core.Core.pbx_dss_parms_list)
                {
                    if (item[1] == settings.myExt && item[2] == "station")
                    {
                        dnd_group = new string[item[8].Split(':').Length];

                        Array.Copy(item[8].Split(':'), dnd_group, dnd_group.Length);

                        break;
                    }
                }


                for (int n = 0; dnd_group != null && n < dnd_group.Length; n++)
                {
                    CommandState groupCommand = new CommandState();
                    groupCommand.sender = CmdSender.CmdSenderCategory.DSS;
                    groupCommand.Command = CommandsTypes.CmdsType.dlrLogoff;
                    groupCommand.CmdCat = CommandsTypes.CmdCategory.Disp;
                    groupCommand.device = settings.myExt;
                    groupCommand.dialed = dnd_group[n].Remove(0, 1);
                    On_CallCommandReceived(groupCommand);
                    dnd_group[n] = "o" + groupCommand.dialed;
                }

                System.Threading.Thread.Sleep(300);// почему-то иначе отправленные команды не успевают до закрытия окна их отправить 
            }

            // forceClose is set before Close; LeftButton_Click treats a panel with forceClose as
            // gone and rebuilds it.
            if (dss_panel != null)
            {
                dss_panel.forceClose = true;
                dss_panel.Close();

            }
            // The order matters: child windows are closed first, then the controller disconnects,
            // then the core closes, and the closed event is raised last. As in On_ReconnectEvent,
            // the controller disconnects only when there is one.
            if (dialer != null) dialer.Close();
            if (core.cController != null)
                core.cController.SayByeAndDisconnect();
            core.Close();



            // The closed event is raised only after the core has been closed.
            On_EvtCallViewClosed();
        }

        private void stPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove returns when the mouse button is released. The new position is then saved
            // to settings and to disk unless a fade is running or the window is minimized. A click
            // on the drag bar during a fade shows the panel again instead.
            this.DragMove();
            if (!fade)
            {
                if (this.WindowState != WindowState.Minimized)
                {
                    settings.loc_x = loc_x = (int)this.Left;
                    settings.loc_y = loc_y = (int)this.Top;
                    core.SaveSettings();
                }
            }
            else
            {
                PanelShowHide(true);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // settings.Click chooses between closing the window, which runs CallView_Closing, and
            // hiding it to the tray.
            if (settings.Click)
                this.Close();
            else
                PanelShowHide(false);
        }
        private void nIcon_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Shows the panel unless the tray menu is open. Passing true as nfy_icon lets the user
            // show it even when ext_app and keepHidden would force it hidden.
            if (e.LeftButton == Mouse.LeftButton)
            {
                if (!nIcon.ContextMenu.IsOpen)
                {
                    PanelShowHide(true, true);
                }
                else
                {                    
                }
            }
        }
        private void nIcon_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Same as the single click: shows the panel with nfy_icon set, so keepHidden does not
            // block it.
            if (e.ButtonState == Mouse.LeftButton)
            {
                PanelShowHide(true, true);
                
            }
        }
        private void btnFalse_Click(object sender, RoutedEventArgs e)
        {
            // In single-click mode a click on the row area hides the panel. In double-click mode a
            // single click only restores a panel that is fading, and hiding needs
            // btnFalse_DoubleClick.
            if (!settings.dbl_click)
            {
                PanelShowHide(false);

            }
            else
            {
                if (fade)
                {
                    PanelShowHide(true);
                }
            }
        }

        private void btnFalse_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (settings.dbl_click)
            {
                PanelShowHide(false);

            }
        }

        #endregion
        private void btnCloseMessPanel_Click(object sender, RoutedEventArgs e)
        {
            // Restores the message strip's grey background, hides its close button and clears its
            // text, undoing the banners set by NotifyOpenChatRequest and UpdateCaption.
            Color backColor = (Color)ColorConverter.ConvertFromString("#FFD8D1D1");
            spMessages.Background = new SolidColorBrush(backColor);
            btnCloseMessPanel.Visibility = Visibility.Collapsed;
            txbMessage.Text = string.Empty;
        }

        private void btnDev2_Click(object sender, RoutedEventArgs e)
        {
            // Each device button's Tag holds the device number sent as Arg01; the command's DSS
            // sender makes Translate_Command forward it.
            CommandState activedevice = SetActiveDeviceCommandMain();
            activedevice.Arg01 = ((Button)sender).Tag.ToString();
            Translate_Command(activedevice);
        }

        private void btnDev1_Click(object sender, RoutedEventArgs e)
        {
            CommandState activedevice = SetActiveDeviceCommandMain();
            activedevice.Arg01 = ((Button)sender).Tag.ToString();
            Translate_Command(activedevice);
        }

        private void btnDev0_Click(object sender, RoutedEventArgs e)
        {
            CommandState activedevice = SetActiveDeviceCommandMain();
            activedevice.Arg01 = ((Button)sender).Tag.ToString();
            Translate_Command(activedevice);
        }

        /// <summary>
        /// Builds a dispatcher-category dlrDevActive command from a DSS sender, dialed with the
        /// container's current dialing number.
        /// </summary>
        private static CommandState SetActiveDeviceCommandMain()
        {
            CommandState activedevice = new CommandState();
            activedevice.CmdCat = CommandsTypes.CmdCategory.Disp;
            activedevice.sender = CmdSender.CmdSenderCategory.DSS;
            activedevice.Command = CommandsTypes.CmdsType.dlrDevActive;
            activedevice.dialed = Core.Core.MyContainerInfo.dialingNumber.ToString();
            return activedevice;
        }

        #region Tray menu handling

        private void SettingsClick(object sender, EventArgs e)
        {
            // ShowDialog blocks, so settingsWindow is non-null only while the dialog is open. A
            // change the user applies there raises UserChangedSettingsEvent, which runs
            // On_ReconnectEvent.
            if (settingsWindow == null)
            {
                settingsWindow = new SettingsWindow.SettingsWindow(core);
                settingsWindow.UserChangedSettingsEvent += On_ReconnectEvent;
                settingsWindow.ShowDialog();
                settingsWindow = null;
            }
            else
            {
                if (settingsWindow.WindowState == WindowState.Minimized)
                {
                    settingsWindow.Activate();
                    settingsWindow.WindowState = WindowState.Normal;
                }
            }
        }

        private void CallLogFileClick(object sender, EventArgs e)
        {
            // Does nothing unless logging is enabled. A missing file is reported from a separate
            // thread so the handler returns at once. An existing log opens in Notepad from a fixed
            // path; WaitForInputIdle blocks until Notepad is ready, and failures are ignored.
            if (settings.use_log == true)
            {
                if (!File.Exists(settings.log_path))
                {
                    Thread messageShowThread = new Thread(() => { MessageBox.Show("File not found."); });
                    messageShowThread.Start();
                    messageShowThread.IsBackground = true;
                }
                else
                {
                    try
                    {
                        Process p = new Process();
                        p.StartInfo.UseShellExecute = true;
                        p.EnableRaisingEvents = false;
                        p.StartInfo.FileName = @"C:\Windows\system32\notepad.exe";
                        p.StartInfo.Arguments = settings.log_path;
                        p.Start();
                        p.WaitForInputIdle();
                    }
                    catch (Exception e1)
                    {

                    }
                }
            }
        }

        private void ViewOutCallsLog_Click(object sender, RoutedEventArgs e)
        {
            // A non-null strw means a range dialog is already open, so a second click returns.
            // start and end take the dialog's values before cancel is checked, so they change even
            // when the dialog is cancelled.
            if (strw == null)
            {
                strw = new SetTimeRangeWindow(false, core.firstRecordDate, core.settings.tableTimeFormat);
                strw.Topmost = true;

                strw.mShowDialog(this.start, this.end, -1, -1);
                if (start != strw.mstatStart)
                    start = strw.mstatStart;
                if (end != strw.mstatEnd)
                    end = strw.mstatEnd;
                if (strw.cancel)
                {
                    strw.Close();
                    strw = null;
                    return;
                }
                strw = null;
            }
            else
                return;

            MenuItem m = (MenuItem)sender;

            // The connection is disposed when the using block ends, after the table form has been
            // built and shown. Only the ServerVersion >= 6 branch subscribes AllCallsTable_Closed.
            using (NpgsqlConnection conn = Core.PG_Query.OpenConnection(core.settings.pg_ip, core.settings.pg_port, core.settings.calllsDbName, core.settings.pg_login, core.settings.pg_psw))
            {

                if (core.settings.ServerVersion >= 6)
                {
                    CallView.FORMS.TablesForm.V6.TableV6Form tableFrm = new CallView.FORMS.TablesForm.V6.TableV6Form(this, core, null, core.settings.myExt, start, CheckEndTime(end), conn, Core.AgentPropsEnum.Outbound, Core.GroupPropsEnum.None);
                    tableFrm.Closed += new EventHandler(AllCallsTable_Closed);
                    tableFrm.Show();
                    tableFrm.Topmost = true;
                }
                else
                {
                    CallView.FORMS.TablesForm.V6.TableV6Form tableFrmOld = new CallView.FORMS.TablesForm.V6.TableV6Form(this, core, null, core.settings.myExt, start, CheckEndTime(end), conn, Core.AgentPropsEnum.Outbound, Core.GroupPropsEnum.None);
                    tableFrmOld.Show();
                    tableFrmOld.Topmost = true;
                }
            }
        }

        private void ViewIncCallsLog_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as ViewOutCallsLog_Click, but the table is opened for inbound calls.
            if (strw == null)
            {
                strw = new SetTimeRangeWindow(false, core.firstRecordDate, core.settings.tableTimeFormat);
                strw.Topmost = true;
                strw.mShowDialog(this.start, this.end, -1, -1);
                if (start != strw.mstatStart)
                    start = strw.mstatStart;
                if (end != strw.mstatEnd)
                    end = strw.mstatEnd;
                if (strw.cancel)
                {
                    strw.Close();
                    strw = null;
                    return;
                }
                strw = null;
            }
            else
                return;

            MenuItem m = (MenuItem)sender;
            using (NpgsqlConnection conn = Core.PG_Query.OpenConnection(core.settings.pg_ip, core.settings.pg_port, core.settings.calllsDbName, core.settings.pg_login, core.settings.pg_psw))
            {
                if (core.settings.ServerVersion >= 6)
                {
                    CallView.FORMS.TablesForm.V6.TableV6Form tableFrm = new CallView.FORMS.TablesForm.V6.TableV6Form(this, core, null, core.settings.myExt, start, CheckEndTime(end), conn, Core.AgentPropsEnum.Inbound, Core.GroupPropsEnum.None);
                    tableFrm.Closed += new EventHandler(AllCallsTable_Closed);
                    tableFrm.Show();
                    tableFrm.Topmost = true;
                }
                else
                {
                    CallView.FORMS.TablesForm.V6.TableV6Form tableFrmOld = new CallView.FORMS.TablesForm.V6.TableV6Form(this, core, null, core.settings.myExt, start, CheckEndTime(end), conn, Core.AgentPropsEnum.Inbound, Core.GroupPropsEnum.None);
                    tableFrmOld.Show();
                    tableFrmOld.Topmost = true;
                }
            }
        }

        private void LostCalls_Click(object sender, RoutedEventArgs e)
        {
            // Same range-dialog flow as the other log handlers; the group number comes from the
            // menu item's Tag, set in SetupLostGroupsList, and the table shows that group's lost
            // calls.
            if (strw == null)
            {
                strw = new SetTimeRangeWindow(false, core.firstRecordDate, core.settings.tableTimeFormat);
                strw.Topmost = true;
                strw.mShowDialog(this.start, this.end, -1, -1);
                if (start != strw.mstatStart)
                    start = strw.mstatStart;
                if (end != strw.mstatEnd)
                    end = strw.mstatEnd;
                if (strw.cancel)
                {
                    strw.Close();
                    strw = null;
                    return;
                }
                strw = null;
            }
            else
                return;

            MenuItem m = (MenuItem)sender;
            string groupToSearch = m.Tag.ToString();
            using (NpgsqlConnection conn = Core.PG_Query.OpenConnection(core.settings.pg_ip, core.settings.pg_port, core.settings.calllsDbName, core.settings.pg_login, core.settings.pg_psw))
            {
                if (core.settings.ServerVersion >= 6)
                {
                    CallView.FORMS.TablesForm.V6.TableV6Form tableFrm = new CallView.FORMS.TablesForm.V6.TableV6Form(this, core, groupToSearch, core.settings.myExt, start, CheckEndTime(end), conn, Core.AgentPropsEnum.None, GroupPropsEnum.Lost);
                    tableFrm.Closed += new EventHandler(AllCallsTable_Closed);
                    tableFrm.Show();
                    tableFrm.Topmost = true;
                }
                else
                {
                    CallView.FORMS.TablesForm.V6.TableV6Form tableFrmOld = new CallView.FORMS.TablesForm.V6.TableV6Form(this, core, groupToSearch, core.settings.myExt, start, CheckEndTime(end), conn, Core.AgentPropsEnum.None, GroupPropsEnum.Lost);
                    tableFrmOld.Show();
                    tableFrmOld.Topmost = true;
                }
            }
        }

        /// <summary>
        /// This handler casts to TableV6Form. Only the forms of the ServerVersion >= 6 branches are
        /// subscribed here; the branches for older servers open TableV6Form without it.
        /// </summary>
        private void AllCallsTable_Closed(object sender, EventArgs e)
        {
            // Unsubscribes from the closed form and forces a garbage collection.
            CallView.FORMS.TablesForm.V6.TableV6Form tableFrm = (CallView.FORMS.TablesForm.V6.TableV6Form)sender;
            tableFrm.Closed -= new EventHandler(AllCallsTable_Closed);
            tableFrm = null;
            GC.Collect();
        }


        private void Loginout_Click(object sender, RoutedEventArgs e)
        {
            // Same station lookup as CallView_Loaded. dnd_group is passed as is, null when no
            // station entry matches. The modal dialog's commands go through Translate_Command.
            string[] dnd_group = null;

            foreach (string[] item in Core.Core.pbx_dss_parms_list)
            {
                if (item[1] == settings.myExt && item[2] == "station")
                {
                    dnd_group = new string[item[8].Split(':').Length];

                    Array.Copy(item[8].Split(':'), dnd_group, dnd_group.Length);
                    break;
                }
            }


            var group_login_dialog = new GroupLoginForm(dnd_group, this);
            group_login_dialog.EvtSendCallCommand += Translate_Command;
            
            group_login_dialog.ShowDialog();
        }


        private void OpenChat_Click(object sender, RoutedEventArgs e)
        {
            // Opening chat raises a CHAT_FORM command with CALLVIEW origin through the core, the
            // same path as received chat commands.
            ChatCommand chatCommand = new ChatCommand(ChatControlCommands.CHAT_FORM, CommandOrigin.CALLVIEW);
            core.On_ChatCommandReceivedEvent(chatCommand);
        }
        private void OpenSMS_Form(object sender, RoutedEventArgs e)
        {
            // The SMS window is placed from this window's position and opened with no contact.
            SmsWindow sms = new SmsWindow(this, this.Left, this.Top, this.Top, null, null, false);
            sms.Show();
        }

        private void OpenManual_Click(object sender, RoutedEventArgs e)
        {
            // Looks for the manual in a subfolder named after the uppercased locale, so locale
            // "ru" means BaseDirectory\RU\<manual file>. Start failures are swallowed, and a
            // missing file gives a localized message box.
            string filename = "Bralerio Agent Pro.pdf";
            if (File.Exists(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings.locale.ToUpper(), filename)))
            {
                try
                {
                    Process p = new Process();

                    p.StartInfo.FileName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings.locale.ToUpper(), filename);
                    p.Start();
                }
                catch
                { }
            }
            else
            {
                MessageBox.Show(Application.Current.FindResource("Manual not found.").ToString(),
                Application.Current.FindResource("help").ToString().ToUpper());
            }
        }

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            // Any open settings window is closed before the reconnect starts.
            if (settingsWindow != null)
                settingsWindow.Close();
            On_ReconnectEvent();
        }

        private void English_Click(object sender, RoutedEventArgs e)
        {

            // The three language handlers uncheck the other items, store and save the locale, and
            // raise LanguageChangedEvent with the same index mapping as LanguageChanged.
            Romanian.IsChecked = Russian.IsChecked = false;
            English.IsChecked = true;
            core.settings.locale = "en";
            core.SaveSettings();
            if (LanguageChangedEvent != null)
                LanguageChangedEvent(languages[0]);
        }

        private void Russian_Click(object sender, RoutedEventArgs e)
        {

            English.IsChecked = Romanian.IsChecked = false;
            Russian.IsChecked = true;
            core.settings.locale = "ru";
            core.SaveSettings();
            if (LanguageChangedEvent != null)
                LanguageChangedEvent(languages[1]);
        }
        private void Romanian_Click(object sender, RoutedEventArgs e)
        {

            English.IsChecked = Russian.IsChecked = false;
            Romanian.IsChecked = true;
            core.settings.locale = "ro";
            core.SaveSettings();
            if (LanguageChangedEvent != null)
                LanguageChangedEvent(languages[2]);
        }

        private void ExitClick(object sender, EventArgs e)
        {
            // Unless a fade is running, the last dragged position is copied back into settings
            // before Close runs CallView_Closing.
            this.nIcon.Visibility = Visibility.Hidden;
            this.Show();
            if (!fade)
            {
                settings.loc_x = loc_x;
                settings.loc_y = loc_y;
            }
            Close();
        }
        #endregion
        #region Contact Card menu handling

        private void BtnCard_Click(object sender, RoutedEventArgs e)
        {
            // The "new customer card" item is added only while the menu is empty. Its null Tag
            // means no call row, and the menu then opens below the button.
            if( this.btnCard.ContextMenu.Items.Count == 0 )
            {
                MenuItem newCard = new MenuItem();
                newCard.Header = Application.Current.FindResource("NewCustomerCard").ToString();
                newCard.Click += MenuItemCustomerCard_Click;
                newCard.Tag = null; // no call number
                btnCard.ContextMenu.Items.Add(newCard);
            }
            ExpandMenu_Click(sender, e);
        }

        /* handles customer card menus - all possible menus should be set as items, but only selected
         * menu item should be enabled, other should be disabled - because of presenter logic
         */
        public void MenuItemCustomerCard_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag leaves callRoomId as Guid.Empty. The item's Header text is passed on as
            // the phone.
            Guid callRoomId = Guid.Empty;
            if (((MenuItem)sender).Tag != null)
            {
                callRoomId = ((CallState)((MenuItem)sender).Tag).InforowID;
            }

            string phone = ((MenuItem)sender).Header.ToString();

            // If the row for this call already has a card open, the core is asked to expand it and
            // no second card opens; otherwise the row is flagged and a new card opens. With no
            // matching row a card still opens.
            foreach (CallStateVisualizator roomRow in InfoRowsList)
            {
                if (roomRow.CurrCallState.InforowID == callRoomId)
                {
                    if (roomRow.CurrCallState.IsCustomerCardOpen)
                    {
                        core.On_EventExpandCustomerCardRequest(callRoomId);
                        return;
                    }
                    else
                    {
                        roomRow.CurrCallState.IsCustomerCardOpen = true;
                    }
                }
            }

            CustomerCard customerCardForm = new CustomerCard(webDataGetter,phone, core, 0, callRoomId, true);
            customerCardForm.EventCustomerCardClosed += CustomerCard_EventCustomerCardClosed;
            customerCardForm.Show();
        }

        private void CustomerCard_EventCustomerCardClosed(Guid inforowId)
        {
            // Clears the open flag on the first row with this id, so the next menu click opens a
            // new card.
            foreach (CallStateVisualizator roomRow in InfoRowsList)
            {
                if (roomRow.CurrCallState.InforowID == inforowId)
                {
                    roomRow.CurrCallState.IsCustomerCardOpen = false;
                    break;
                }
            }
        }
        #endregion


        public void BtnLeftClick(object sender, RoutedEventArgs e)
        {
        }

        public void RightButton_Click(object sender, RoutedEventArgs e)
        {
            // An existing dialer is brought to the front and restored; only when there is none is
            // a new one built.
            if (dialer != null)
            {
                dialer.Topmost = true;
                dialer.WindowState = WindowState.Normal;
                return;
            }
            SetUpDialer();
        }

        public void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            // Builds the DSS panel when there is none, or rebuilds it when the current one was
            // force-closed, then makes it visible.
            if (dss_panel == null)
            {
                SetUp_DSS_Panel();
                dss_panel.Visibility = Visibility.Visible;
            }
            else
            {
                if (dss_panel.forceClose)
                {
                    SetUp_DSS_Panel();
                }

                dss_panel.Visibility = Visibility.Visible;
            }


        }

        /// <summary>
        /// Normal DialerPanel setup - no number, no call perform
        /// </summary>
        public void SetUpDialer()
        {
            // The dialer is placed using this window's left and top and its bottom edge. Its
            // commands go through Translate_Command and its acks arrive through EvtCmdAckReceived
            // until Translate_Command removes them after a dial. Removing the SMS handler before
            // adding it keeps at most one subscription.
            dialer = new Dialer(core, null, null, this.Left, this.Top, this.Top + this.Height);
            dialer.EventStartSMS_Request -= Dialer_EventStartSMS_Request;
            dialer.CommandSending += Translate_Command;
            dialer.EventStartSMS_Request += Dialer_EventStartSMS_Request;
            EvtCmdAckReceived += dialer.AckReceived;
            dialer.Show();
        }

        /// <summary>
        /// Dialer setup - with contactCard link - number is given but call is not performed
        /// </summary>
        public void SetUpDialer(string phoneNumber)
        {
            // Same wiring as the parameterless overload; only the phone number given to the Dialer
            // differs.
            dialer = new Dialer(core, phoneNumber, null, this.Left, this.Top, this.Top + this.Height);
            dialer.EventStartSMS_Request -= Dialer_EventStartSMS_Request;
            dialer.CommandSending += Translate_Command;
            dialer.EventStartSMS_Request += Dialer_EventStartSMS_Request;
            EvtCmdAckReceived += dialer.AckReceived;
            dialer.Show();
        }

        /// <summary>
        /// Used to show DSSPanel in case there is some squeze in space
        /// </summary>
        private void SetUp_DSS_Panel()
        {
            // The panel gets the static PBX parameters, rights and contact-center file name. Its
            // commands and those of its dscm member go to Translate_Command. Device service states
            // come straight from the core, while device states and acks come through this form's
            // events.
            dss_panel = new DssPanel(Core.Core.pbx_dss_parms_list, settings.myExt, Core.Core.PbxModel, Core.Core.MyPortType, Core.Core.rights, Core.Core.ContactCenterDssFileName, core);
            dss_panel.Show();
            dss_panel.Visibility = Visibility.Visible;
            dss_panel.CommandSending += Translate_Command;
            dss_panel.dscm.CommandSending += Translate_Command;
            core.EvtDeviceServiceStateReceived += dss_panel.DeviceServiceStateReceived;
            EvtDeviceStateReceived += dss_panel.DeviceStateReceived;
            EvtCmdAckReceived += dss_panel.AckReceived;
        }



        #region helpers
        /// <summary>
        /// Sets window Chaption corresponding to received connection state message
        /// </summary>
        /// <param name="caption">Property to be shown in the first line of window caption</param>
        /// <param name="connectionState">"online", "trying" received caption string</param>
        private void UpdateCaption(string caption, string user, string connectionState, string nick, bool callControl)
        {
            // Runs on the UI thread and first enables or disables the attach buttons. "offline"
            // turns title and icons red, hides the device buttons, clears all rows and makes the
            // window topmost. "online" shows appVersion, nick and caption, for example "v1:
            // agent1[201]", and sets icons and warnings. "trying" and "reconnecting" turn the
            // title yellow, and only "reconnecting" also clears rows. Any other state changes only
            // the buttons.
            this.Dispatcher.Invoke(new Action(() =>
            {
                ChangeCallControlAbility(callControl);
                string agentInfo = string.Empty;
                if (!string.IsNullOrEmpty(nick))
                    agentInfo = nick;

                bool stopClean = false;
                switch (connectionState)
                {
                    case "offline":
                        TittleBox.Text = nIcon.Text = core.settings.appVersion;
                        txbCallsInFront.Text = string.Empty;
                        TittleBox.Foreground = System.Windows.Media.Brushes.Red;
                        try
                        {
                            stateIcon.Source = new BitmapImage(new Uri(@"pack://application:,,,/CallView;component/Resources/OperatorRed.png", UriKind.RelativeOrAbsolute));
                            stateIcon.ToolTip = string.Empty;

                            imsrc = new BitmapImage(new Uri(@"pack://application:,,,/CallView;component/Resources/OperatorRed.ico", UriKind.RelativeOrAbsolute));
                            this.nIcon.Icon = imsrc;
                            btnDev0.Visibility = Visibility.Collapsed;
                            btnDev1.Visibility = Visibility.Collapsed;
                            btnDev2.Visibility = Visibility.Collapsed;
                        }
                        catch (Exception ex) 
                        { 
                        }
                        ClearPanel();
                        this.Topmost = true;
                        break;

                    case "online":
                        TittleBox.Text = nIcon.Text = core.settings.appVersion + ": " + agentInfo + "[" + caption + "]";
                        TittleBox.Foreground = System.Windows.Media.Brushes.Blue;
                        try
                        {
                            // A port type without call control gets the yellow icons and a red
                            // warning in the message strip.
                            if (!Core.GetFromDN.CheckControlAbility(Core.Core.MyPortType))
                            {
                                stateIcon.Source = new BitmapImage(new Uri(@"pack://application:,,,/CallView;component/Resources/OperatorYel.png", UriKind.RelativeOrAbsolute));
                                imsrc = new BitmapImage(new Uri(@"pack://application:,,,/CallView;component/Resources/OperatorYel.ico", UriKind.RelativeOrAbsolute));
                                txbMessage.Foreground = System.Windows.Media.Brushes.Red;
                                txbMessage.TextAlignment = TextAlignment.Center;
                                txbMessage.Text = Application.Current.FindResource("typeNotAllowedCallControl").ToString();
                                btnCloseMessPanel.Visibility = Visibility.Visible;

                            }
                            else
                            {
                                stateIcon.Source = new BitmapImage(new Uri(@"pack://application:,,,/CallView;component/Resources/operator.png", UriKind.RelativeOrAbsolute));
                                imsrc = new BitmapImage(new Uri(@"pack://application:,,,/CallView;component/Resources/Operator.ico", UriKind.RelativeOrAbsolute));
                                // The MAKE_CALLS right is read from the first row of the rights
                                // table; when it is false a red warning is shown. Any exception in
                                // this block is swallowed, leaving the caption already set.
                                if (!Convert.ToBoolean(Core.Core.rights.Rows[0][UserRights.MAKE_CALLS.ToString()]))
                                {
                                    txbMessage.Foreground = System.Windows.Media.Brushes.Red;
                                    txbMessage.TextAlignment = TextAlignment.Center;
                                    txbMessage.Text = Application.Current.FindResource("notAllowedCallControl").ToString();
                                    btnCloseMessPanel.Visibility = Visibility.Visible;


                                }
                                else
                                {
                                    txbMessage.Foreground = System.Windows.Media.Brushes.White;
                                    txbMessage.Text = string.Empty;
                                }
                            }
                            stateIcon.ToolTip = Core.Core.ContactCenterID;

                            nIcon.Icon = imsrc;


                            UpdateActiveDeviceButtons(!string.IsNullOrEmpty(Core.Core.PbxModel) && Core.Core.PbxModel.StartsWith("NSX"));
                        }
                        catch
                        {
                        }


                        break;

                    case "trying":
                        TittleBox.Text = nIcon.Text = core.settings.appVersion + " " + connectionState.ToUpper();

                        TittleBox.Foreground = System.Windows.Media.Brushes.Yellow;
                        break;
                    case "reconnecting":
                        TittleBox.Text = nIcon.Text = core.settings.appVersion + " " + connectionState.ToUpper();
                        TittleBox.Foreground = System.Windows.Media.Brushes.Yellow;
                        stopClean = true;
                        break;
                }
                if (stopClean)
                    ClearPanel();

            }));
        }

        private void UpdateActiveDeviceButtons(bool showButtons)
        {
            // Resets all three buttons to black extra-light text, then highlights the active
            // device in red heavy text. An activeDevice of 1 highlights btnDev1, and a value
            // outside 0 to 2 highlights none.
            if (!showButtons)
            {
                btnDev0.Visibility = Visibility.Collapsed;
                btnDev1.Visibility = Visibility.Collapsed;
                btnDev2.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnDev0.Visibility = Visibility.Visible;
                btnDev1.Visibility = Visibility.Visible;
                btnDev2.Visibility = Visibility.Visible;
                btnDev0.Foreground = Brushes.Black;
                btnDev1.Foreground = Brushes.Black;
                btnDev2.Foreground = Brushes.Black;
                btnDev0.FontWeight = System.Windows.FontWeights.ExtraLight;
                btnDev1.FontWeight = System.Windows.FontWeights.ExtraLight;
                btnDev2.FontWeight = System.Windows.FontWeights.ExtraLight;
                switch (Core.Core.MyContainerInfo.activeDevice)
                {
                    case 0:
                        btnDev0.Foreground = Brushes.Red;
                        btnDev0.FontWeight = System.Windows.FontWeights.Heavy;
                        break;
                    case 1:
                        btnDev1.Foreground = Brushes.Red;
                        btnDev1.FontWeight = System.Windows.FontWeights.Heavy;
                        break;
                    case 2:
                        btnDev2.Foreground = Brushes.Red;
                        btnDev2.FontWeight = System.Windows.FontWeights.Heavy;
                        break;
                }
            }
        }

        public void ChangeCallControlAbility(bool callControl)
        {
            this.btnAttachLeft.IsEnabled = callControl;
            this.btnAttachRight.IsEnabled = callControl;
        }

        private void AtMessRedrawing(CallState CallSt, int messNr, string name, string connectionState)
        {
            try
            {
                
                // A null state is ignored. StatesUpdater.ListUpdate applies the state to the rows.
                // Then each row, with its index (0, 1, 2 for three rows), receives the running
                // width and returns the next one. With no rows left, the next auto-hide comes
                // after 10 seconds and the width drops to 486. Exceptions are swallowed.
                if (CallSt == null) return;
                StatesUpdater.ListUpdate(this, CallSt);
                int t = -2;
                foreach (CallStateVisualizator item in InfoRowsList)
                {
                    t = InfoRowsList.IndexOf(item);
                    width = item.Stat_Check(t, width, true);
                }
                if (InfoRowsList.Count == 0)
                {
                    show_timer.Interval = 10000;
                    width = 486;
                }
            }
            catch(Exception ex)
            {
                
            }
        }


        private void RingerStateChanged(CallState CallSt)
        {
            // Only the first row whose roomNr equals CallStateNr changes: an active ringer shows
            // the row and the panel, otherwise the row is collapsed.
            foreach (CallStateVisualizator item in InfoRowsList)
            {
                if (CallSt.CallStateNr == item.roomNr)
                {
                    if (CallSt.ringerActivated)
                    {
                        item.globStPanel.Visibility = Visibility.Visible;
                        this.PanelShowHide(true);
                    }
                    else
                    {
                        item.globStPanel.Visibility = Visibility.Collapsed;
                    }
                    break;
                }
            }
        }

        private void ClearPanel()
        {
            // Runs over a copy of the list, because every row is removed from InfoRowsList.
            foreach (CallStateVisualizator roomToClear in InfoRowsList.ToArray())
            {
                // Each row's panels must still hold at least 6, 2, 3 and 2 children, or
                // RemoveRange throws.
                roomToClear.infoStPanel.Children.RemoveRange(0, 6);
                roomToClear.btnStPanel.Children.RemoveRange(0, 2);
                roomToClear.dkPanel.Children.RemoveRange(0, 3);
                roomToClear.globStPanel.Children.RemoveRange(0, 2);
                mainPanel.Children.Remove(roomToClear.globStPanel);
                roomToClear.yPosition = -2;
                roomToClear.Close();
                InfoRowsList.Remove(roomToClear);


            }
        }

        private bool RowDelete(CallStateVisualizator InfoRow)
        {
            // Matches rows whose status is to_canceling, the same state check_time_over_timer_Tick
            // removes.
            return InfoRow.status == "to_canceling";
        }

        public void PanelShowHide(bool pShowHide)
        {
            PanelShowHide(pShowHide, false);
        }
        public void PanelShowHide(bool pShowHide, bool nfy_icon)
        {
            // Runs on the UI thread through Invoke, so timer threads can call it. With ext_app and
            // keepHidden set, a show is turned into a hide unless it comes from the tray icon.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (settings.ext_app && settings.keepHidden && !nfy_icon)
                {
                    pShowHide = false;
                }

                if (pShowHide)
                {
                    this.Opacity = Convert.ToDouble(settings.trnsy / 100);
                    // A showTime of 0 disables auto-hide; a value of 5 arms show_timer for 5000
                    // ms.
                    if (settings.showTime != 0)
                    {
                        fade = false;
                        show_timer.Interval = 1000 * Convert.ToDouble(settings.showTime);
                        show_timer.Enabled = true;
                        show_timer.Start();
                        show_timer.AutoReset = true;
                    }
                    this.Left = settings.loc_x;
                    this.Top = settings.loc_y;
                    
                    this.WindowState = WindowState.Normal;
                    this.Opacity = Convert.ToDouble(settings.trnsy / 100);
                    this.nIcon.Visibility = Visibility.Collapsed;
                    this.Topmost = true;
                }
                else
                {
                    // Hidden means minimized with opacity 0 and the tray icon visible; showing
                    // collapses the tray icon and restores the saved position.
                    this.WindowState = WindowState.Minimized;
                    this.Opacity = 0;
                    this.nIcon.Visibility = Visibility.Visible;
                    this.Topmost = false;
                }
            }));
        }
        #endregion

        #region Call logs handling

        private void SetupLostGroupsList()
        {
            // Builds a StatesUpdater for the core before the groups check, so it is created even
            // when no groups are configured.
            new StatesUpdater(core);
            if (string.IsNullOrEmpty(core.settings.groups))
                return;
            GetFirstRecordDate();
            this.LostCalls.Items.Clear();
            // For groups "600:700", each listed group that appears in pbx_dss_parms_list with type
            // "group" gets a menu item headed by its number and field 4, tagged with the number
            // for LostCalls_Click. The first record date is loaded and the menu is cleared first,
            // so repeated calls from CoreUpdate do not duplicate items.
            foreach (string groupItem in core.settings.groups.Split(':'))
            {
                if (!string.IsNullOrEmpty(groupItem))
                {
                    foreach (string[] parm in Core.Core.pbx_dss_parms_list)
                        if (parm[2] == "group")//type
                        {
                            MenuItem mi = new MenuItem();
                            if (parm[1] == groupItem)
                            {
                                Image im = new Image();
                                im.Source = new BitmapImage(new Uri(@"pack://application:,,,/CallView;component/Resources/users.png", UriKind.RelativeOrAbsolute));
                                mi.Header = parm[1] + " " + parm[4];
                                mi.Icon = im;
                                mi.Tag = parm[1];
                                mi.Click += new RoutedEventHandler(LostCalls_Click);
                                this.LostCalls.Items.Add(mi);
                            }
                        }
                }
            }
        }

        private DateTime CheckEndTime(DateTime end)
        {
            // Returns the end time unchanged.
            return end;
        }
        public void GetLastArchivationDate()
        {
            // Opens a connection from the settings and stores the result on the core.
            using (NpgsqlConnection conn = Core.PG_Query.OpenConnection(core.settings.pg_ip, core.settings.pg_port, core.settings.calllsDbName, core.settings.pg_login, core.settings.pg_psw))
            {
                core.lastArchivationDate = Core.PG_Query.GetLastArchivationDate(conn);
            }
        }
        public void GetFirstRecordDate()
        {
            using (NpgsqlConnection conn = Core.PG_Query.OpenConnection(core.settings.pg_ip, core.settings.pg_port, core.settings.calllsDbName, core.settings.pg_login, core.settings.pg_psw))
            {
                // The stored date is passed to SetTimeRangeWindow by the log menu handlers.
                core.firstRecordDate = Core.PG_Query.GetFirstRecordDate(conn);
            }
        }

        #endregion

        #region To be encapsulated services


        /// <summary>
        /// Обработчик события вывода контекстного меню разговора
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="e">Аргументы события, обработчик-наследник RoutedEventHandler</param>
        private void ExpandMenu_Click(object sender, RoutedEventArgs e)
        {
            // Opens the sender button's own context menu below it and keeps it open; senders that
            // are not buttons or have no menu are ignored.
            if (sender is System.Windows.Controls.Button && (sender as System.Windows.Controls.Button).ContextMenu != null)
            {
                (sender as System.Windows.Controls.Button).ContextMenu.IsEnabled = true;
                (sender as System.Windows.Controls.Button).ContextMenu.PlacementTarget = sender as System.Windows.Controls.Button;
                (sender as System.Windows.Controls.Button).ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                (sender as System.Windows.Controls.Button).ContextMenu.StaysOpen = true;
                (sender as System.Windows.Controls.Button).ContextMenu.IsOpen = true;
            }
        }

        #endregion

        #region Events

        public event CallViewFormClosedHandler EvtCallViewClosed;
        protected virtual void On_EvtCallViewClosed()
        {
            // Each On_ helper below raises its event only when it has subscribers, so a raise with
            // no subscribers does nothing.
            if (EvtCallViewClosed != null)
                EvtCallViewClosed();
        }
        /// <summary>
        /// Event used to show chat from chat controller
        /// </summary>
        public event ChatOpenRequest ChatOpenRequestEvent;
        protected virtual void On_ChatOpenRequestEvent(ChatCommand chatCommand)
        {
            if (ChatOpenRequestEvent != null)
                ChatOpenRequestEvent(chatCommand);
        }

        /// <summary>
        /// Event used to send test commands
        /// </summary>
        public event TestCommandSendHandler TestCallCommandReceived;
        public void On_TestCallCommandReceived(string command, string state, string data, string number, bool dialer_state)
        {
            if (TestCallCommandReceived != null)
                TestCallCommandReceived(command, state, data, number, dialer_state);
        }

        /// <summary>
        /// Event invoked when a call command is to be sent
        /// </summary>
        public event SendRequestHandler EvtSendCallCommand;
        public void On_CallCommandReceived(CommandState command)
        {
            // HandlersAssignment connects this event to the controller's request transmitter when
            // a controller exists.
            if (EvtSendCallCommand != null)
                EvtSendCallCommand(command);
        }

        /// <summary>
        /// Event invoked when diaher action Ack is received - used to identify lat ack for the dialer and set calls action enabled
        /// </summary>
        public event AckReceivedHandler EvtCmdAckReceived;
        protected virtual void On_EvtCmdAckReceived(CommandState cmd_reply)
        {
            // Fed by AckRecieved; the dialer and DSS panel subscribe when they are set up.
            if (EvtCmdAckReceived != null)
                EvtCmdAckReceived(cmd_reply);
        }

        public event dssVisualizationHandler EvtDeviceStateReceived;
        protected virtual void On_EvtDeviceStateReceived(string device, string deviceCallState, string CallID, string newCallID, string scID)
        {
            // Fed by DeviceStateReceived only while a DSS panel exists; the panel subscribes in
            // SetUp_DSS_Panel.
            if (EvtDeviceStateReceived != null)
                EvtDeviceStateReceived(device, deviceCallState, CallID, newCallID, scID);
        }

        public event LanguageChangedHandler LanguageChangedEvent;
        protected virtual void On_LanguageChangedEvent(CultureInfo language)
        {
            if (LanguageChangedEvent != null)
                LanguageChangedEvent(language);
        }

        public event ReconnectHandler ReconnectEvent;
        public void On_ReconnectEvent()
        {
            // Shows the offline caption and clears rows first. The updated settings are then sent
            // with "SET" while handlers and the controller are still in place, before
            // HandlersAssignment(false) detaches them. DSS panel, chat and dialer are closed, and
            // the core is closed only when it has a controller, unlike CallView_Closing.
            // ReconnectEvent is raised last.
            UpdateCaption("Logged-In as ", "", "offline", "", true);
            ClearPanel();
            if (core.cController != null)
                core.cController.requestTransmitter.SendRequest(null, null, null, SettingsUpdate.Settings_Update(core.settings, core.userDbID, "SET").message);

            HandlersAssignment(false);
            if (dss_panel != null)
            {
                dss_panel.forceClose = true;
                dss_panel.Close();

            }
            if (chatController != null)
            {
                chatController.Close();
                chatController = null;
            }
            if (dialer != null) dialer.Close();
            if (core != null && core.cController != null)
            {
                core.cController.SayByeAndDisconnect();
                core.Close();
            }

            if (ReconnectEvent != null)
                ReconnectEvent();


        }


        #endregion
        #region Window resizing
        private void window_initiateResizeNS(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Marks a height resize started from a horizontal edge.
            isResizing = true;
            resizeType = ResizeType.Height;
        }

        private void window_initiateResizeWE(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Marks a width resize started from a vertical edge.
            isResizing = true;
            resizeType = ResizeType.Width;
        }

        private void window_endResize(object sender, System.Windows.Input.MouseEventArgs e)
        {
            isResizing = false;
            Rectangle senderObj = (Rectangle)sender;
            // Ends the resize and releases the capture taken in window_Resize.
            senderObj.ReleaseMouseCapture();
        }

        private void window_Resize(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Rectangle senderObj = (Rectangle)sender;
            Window resizingObj = this;

            if (isResizing)
            {
                // Capturing the mouse keeps move events coming when the pointer leaves the thin
                // edge rectangle.
                senderObj.CaptureMouse();

                if (resizeType == ResizeType.Width)
                {
                    // The new size is the pointer position plus 5, so a pointer at X 400 gives
                    // width 405; zero or negative results are ignored.
                    double newWidth = e.GetPosition(resizingObj).X + 5;
                    if (newWidth > 0)
                        resizingObj.Width = newWidth;
                }

                if (resizeType == ResizeType.Height)
                {
                    double newHeight = e.GetPosition(resizingObj).Y + 5;
                    if (newHeight > 0)
                        resizingObj.Height = newHeight;
                }
            }
        }
        #endregion
    }
}
