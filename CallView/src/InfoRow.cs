/*
 * Holds the display state of one call: each party's number in raw and display form, state flags,
 * brushes, and the WPF labels, images, buttons and menu items that show them. Setting a party
 * property runs the value through FindName, which uses the Core.Core display flags to return
 * either the bare number or a name joined to the number in "a<b>" form. That name comes from
 * Core.Core.pbx_dss_parms_list or, failing that, from a PostgreSQL lookup. The constructor creates
 * and styles the controls but does not add them to any panel. The static helpers split "a<b>"
 * strings back into a number part and a name part.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CIDLL;
using System.Collections.Generic;
using Core;
using System.Windows.Media.Animation;
using Npgsql;

namespace CallView
    {
    public class InfoRow
        {
        public CallState CurrCallState;
        /// <summary>
        /// Keeps the raw value in called_devDN and the FindName result in called_dev, so the number
        /// survives even when the display form holds a name.
        /// </summary>
        public string Called_dev
            {
            get { return called_dev; }
            set
                {
                called_devDN = value;
                called_dev = this.FindName(value);
                }
            }
        public string called_devDN;
        public string called_dev;
        /// <summary>
        /// Only the FindName result is kept; the raw value is not stored anywhere.
        /// </summary>
        public string MyNamedExt
            {
            get { return myNamedExt; }
            set { myNamedExt = this.FindName(value); }
            }
        public string myNamedExt;
        public CallViewForm callView;
        public string MyExt;
        /// <summary>
        /// Same pattern as Called_dev: the raw value goes to calling_dev_DN and the display form to
        /// calling_dev.
        /// </summary>
        public string Calling_dev
            {
            get { return calling_dev; }
            set
                {
                calling_dev_DN = value;
                calling_dev = this.FindName(value);
                }
            }
        public string calling_dev_DN;
        public string calling_dev;
        /// <summary>
        /// Unlike Calling_dev and Called_dev, the raw value is not kept, so the number can only be
        /// recovered with ExtractNumberOnly.
        /// </summary>
        public string Connected_dev
            {
            get { return connected_dev; }
            set
                {
                connected_dev = this.FindName(value);
                }
            }
        public string connected_dev;
        /// <summary>
        /// The raw value is stored in v_connected_DN alongside the display form.
        /// </summary>
        public string V_connected_dev
            {
            get { return v_connected_dev; }
            set { v_connected_DN = value;
                v_connected_dev = this.FindName(value);
                }
            }
        public string v_connected_DN;
        public string v_connected_dev;
        public string V_alerting_dev
            {
            get { return v_alerting_dev; }
            set { v_alerting_dev = this.FindName(value);
                }
            }
        public string v_alerting_dev;
        public string cos;
        public string dir_zone;
        public string first_sign;
        public string second_sign;
        public string call_subj;
        public string alerting_dev;
        public string all_alerting_devices;
        public string lastRedirDev;
        public string conf_joining_dev;
        public string conf_leaving_dev;
        public string conferencingDev;
        public string addedParty;
        
        public bool no_show = false;
        public bool calling_dev_inc = false;
        public bool called_dev_inc = false;
        public bool connected_dev_inc = false;
        public bool calling_dev_held = false;
        public bool called_dev_held = false;
        public bool connected_dev_held = false;
        public bool calling_dev_dropped = false;
        public bool called_dev_dropped = false;
        public bool connected_dev_dropped = false;
        public bool first_sign_dropped = false;
        public bool second_sign_dropped = false;
        public bool indicator_inc = false;
        public bool indicator_hold = false;
        public bool indicator_held = false;
        public bool indicator_talk = false;
        public byte[] call_ref;
        public string cross_id;
        public string call_id;
        public string status;
        public string CallsInFront;
        public string CallsInConf;
        public List<string> ConfParties;
        public string ParkCell;
        public string local_state;

        public Brush lblCalledDevForeColor;
        public Brush lblCallingDevForeColor;
        public Brush lblConnectedDevForeColor;
        public Brush lblFirstSignForeColor;
        public Brush lblSecondSignForeColor;
        public Brush lblCalledDevBackColor;
        public Brush lblCallingDevBackColor;
        public Brush lblConnectedDevBackColor;
        public Brush lblFirstSignBackColor;
        public Brush lblSecondSignBackColor;
        public Brush lblIndicatorForeColor;
        public Brush lblIndicatorBackColor;
        
        public int roomNr;
        public bool retrieved;
        public MemoryStream DbData;
        public int yPosition;
        public Label lblCallingDev;
        public Label lblCalledDev;
        public Label lblConnectedDev;
        public Label lblFirstSign;
        public Label lblSecondSign;
        public Label lblIndicator;
        public Label lblClock;
        public Image fSign;
        public Image sSign;
        public StackPanel globStPanel;
        public StackPanel infoStPanel;
        public StackPanel btnStPanel;
        public DockPanel dkPanel;
        public TimeSpan t_span;
        public Button btnOpenDbCard;
        public Button btnCopyNumber;
        public MenuItem miAddContactCalling;
        public MenuItem miAddContactCalled;
        public MenuItem miAddContactConnected;
        public MenuItem miCopyContactCalling;
        public MenuItem miCopyContactCalled;
        public MenuItem miCopyContactConnected;
        public Button btnCallAnswCancel;
        public Button btnRedirect;
        public Button btnAction;
        /// <summary>
        /// Holds only the six labels, in on-screen order, while controls_list also holds the two
        /// sign images placed after their labels.
        /// </summary>
        public List<Label> lbl_list;
        public List<UIElement> controls_list;
        public const bool buttons_show = true;

        /// <summary>
        /// Requires a running WPF Application, because resources are looked up through
        /// Application.Current.FindResource, which throws if a key is missing.
        /// </summary>
        public InfoRow()
            {
            lbl_list = new List<Label>();
            controls_list = new List<UIElement>();
            fSign = new Image();
            sSign = new Image();
            lblCallingDev = new Label();
            lblCalledDev = new Label();
            lblConnectedDev = new Label();
            lblFirstSign = new Label(); lblFirstSign.Name = "First";
            lblSecondSign = new Label(); lblSecondSign.Name = "Second";
            lblIndicator = new Label(); lblIndicator.Name = "Indicator";
            // Indicator first, then each party label followed by its sign label; code that walks
            // this list depends on this order.
            lbl_list.AddRange(new Label[] {lblIndicator, lblCallingDev, lblFirstSign, lblCalledDev, lblSecondSign, lblConnectedDev});
            // The same order as lbl_list, with fSign after lblFirstSign and sSign after
            // lblSecondSign.
            controls_list.AddRange(new UIElement[] {lblIndicator, lblCallingDev, lblFirstSign, fSign, lblCalledDev, lblSecondSign, sSign, lblConnectedDev});
            ConfParties = new List<string>();
            this.globStPanel = new StackPanel();
            this.infoStPanel = new StackPanel();
            this.btnStPanel = new StackPanel();
            dkPanel = new DockPanel();
            btnOpenDbCard = new Button();
            btnOpenDbCard.Content = Application.Current.FindResource("CLI_assign").ToString();
            btnOpenDbCard.Name = "btnOpenDbCard";
            btnOpenDbCard.Height = 22;
            btnOpenDbCard.Style = (Style)Application.Current.FindResource("ButtonResourceStyle1");
            btnCopyNumber = new Button();
            btnCopyNumber.Height = 22;
            btnCopyNumber.Width = 22;
            Image Img = new Image();
            Img.Source = new BitmapImage(new Uri("/CallView;component/Resources/copy-img.png", UriKind.Relative));
            btnCopyNumber.Content = Img;
            miAddContactCalling = new MenuItem();
            miAddContactCalled = new MenuItem();
            miAddContactConnected = new MenuItem();
            miCopyContactCalling = new MenuItem();
            miCopyContactCalled = new MenuItem();
            miCopyContactConnected = new MenuItem();
            // All three copy items share one handler, which reads the text to copy from the item's
            // own Header.
            miCopyContactCalling.Click += MiCopyContact_Click;
            miCopyContactCalled.Click += MiCopyContact_Click;
            miCopyContactConnected.Click += MiCopyContact_Click;
            // StaysOpen is false, so the menu closes when the user clicks elsewhere.
            btnCopyNumber.ContextMenu = new ContextMenu();
            btnCopyNumber.ContextMenu.StaysOpen = false;
            btnCopyNumber.ContextMenu.Items.Add(miCopyContactCalling);
            btnCopyNumber.ContextMenu.Items.Add(miCopyContactCalled);
            btnCopyNumber.ContextMenu.Items.Add(miCopyContactConnected);
            btnCopyNumber.ContextMenu.Items.Add(miAddContactCalling);
            btnCopyNumber.ContextMenu.Items.Add(miAddContactCalled);
            btnCopyNumber.ContextMenu.Items.Add(miAddContactConnected);
            btnCopyNumber.ToolTip = Application.Current.FindResource("copy_addContact").ToString();
            // A plain left click opens the same context menu that a right click would.
            btnCopyNumber.Click += BtnCopyNumber_Click;
            btnCallAnswCancel = new Button();
            btnCallAnswCancel.Content = "CALL";
            btnCallAnswCancel.Height = 22;
            btnCallAnswCancel.MinWidth = 64;
            btnCallAnswCancel.Name = "btnCallAnswCancel";
            btnCallAnswCancel.Style = SharedResources.style;
            btnRedirect = new Button();
            btnRedirect.Content = "REDIRECT";
            btnRedirect.MinWidth = 64;
            btnRedirect.Name = "btnRedirect";
            btnRedirect.Style = SharedResources.style;
            btnAction = new Button();
            btnAction.Content = "ACTION";
            btnAction.MinWidth = 64;
            btnAction.Name = "btnAction";
            btnAction.Style = SharedResources.style;
            lblClock = new Label();
            lblClock.FontSize = 12;
            lblClock.Content = "00:00";
            lblClock.Foreground = new SolidColorBrush(Colors.Red);
            // The clock starts at zero, matching the "00:00" already shown in lblClock.
            t_span = new TimeSpan(0, 0, 0);
            }

        /// <summary>
        /// Copies everything after the first space of the clicked item's header, trimmed; for
        /// example, "Calling 1234" gives "1234".
        /// </summary>
        private void MiCopyContact_Click(object sender, RoutedEventArgs e)
            {
            var header = ((MenuItem)sender).Header.ToString();
            System.Windows.Clipboard.SetText(header.Remove(0,header.IndexOf(' ')).Trim());
            }

        private void BtnCopyNumber_Click(object sender, RoutedEventArgs e)
            {
            // Sets PlacementTarget and Placement before IsOpen, so the menu opens directly below
            // the button that was clicked.
            if (sender is Button && (sender as Button).ContextMenu != null)
                {
                (sender as Button).ContextMenu.IsEnabled = true;
                (sender as Button).ContextMenu.PlacementTarget = (sender as Button);
                (sender as Button).ContextMenu.Placement = PlacementMode.Bottom;
                (sender as Button).ContextMenu.IsOpen = true;
                }
            }

        /// <summary>
        /// Turns a raw number into display text according to Core.Core.ShowNamesOnly and
        /// Core.Core.ShowPhonesAndNames.
        /// </summary>
        private string FindName(object val)
            {
            string result = val as string;
            string name=string.Empty;
            // With neither flag set, no lookup is done and only the number part is shown.
            if (!Core.Core.ShowNamesOnly && !Core.Core.ShowPhonesAndNames)
                {
                if (!string.IsNullOrEmpty(result))
                    {
                    if (result.Contains("<"))
                        {
                        //Check for "<" symbol. Not exclusivly from CIDLL singnals, but from a textBox of a DialPanel.
                        result = result.Remove(result.IndexOf("<"));//Trim the name off
                        }
                    }
                // Null or empty input is returned unchanged, and text without "<" is returned as
                // is.
                return result;
                }
            else
                {
                // The first entry whose element [1] equals the number decides the result; entries
                // after it are not checked.
                foreach (var pbx_dss_parms in Core.Core.pbx_dss_parms_list)
                    {
                    if (result == pbx_dss_parms[1])
                        {
                        if (!string.IsNullOrEmpty(pbx_dss_parms[4]))
                            {
                            // Name only gives element [4]; both flags give "name<number>". If
                            // element [4] is empty, or ShowPhonesAndNames is set without
                            // ShowNamesOnly, the bare number is returned.
                            if (Core.Core.ShowNamesOnly && !Core.Core.ShowPhonesAndNames)
                                {
                                return pbx_dss_parms[4];
                                }
                            else if (Core.Core.ShowNamesOnly && Core.Core.ShowPhonesAndNames)
                                {
                                return pbx_dss_parms[4] + "<" + result + ">";
                                }
                            }
                        return result;
                        }
                    }
                // Reached only when no list entry matched; callView must be assigned before a
                // setter is used in this case, because its settings supply the connection
                // parameters.
                name = string.Empty;
                // A new connection is opened and disposed for every such lookup, so each setter
                // call without a list match costs one database round trip.
                using (NpgsqlConnection pg_conn = PG_Query.OpenConnection(callView.core.settings.pg_ip, callView.core.settings.pg_port, callView.core.settings.calllsDbName,
                    callView.core.settings.pg_login, callView.core.settings.pg_psw))
                    {
                    name = PG_Query.GetCustomerName(result, pg_conn);
                    }
                // The database branch puts the number first ("number<name>"), while the list
                // branch puts the name first. ExtractNumberOnly and ExtractNameOnly handle both
                // orders by testing which part is all digits.
                if (Core.Core.ShowNamesOnly && !Core.Core.ShowPhonesAndNames)
                    {
                    if (!string.IsNullOrEmpty(name))
                        {
                        return name;
                        }
                    else
                        return val as string;
                    }
                else if (Core.Core.ShowNamesOnly && Core.Core.ShowPhonesAndNames)
                    {
                    if (!string.IsNullOrEmpty(name))
                        {
                        return result + "<" + name + ">";
                        }
                    // If the lookup finds no name, or ShowPhonesAndNames is set without
                    // ShowNamesOnly, the original value is returned.
                    return val as string;
                    }
                return val as string;
                }
            }

        /// <summary>
        /// Example: "Smith&lt;1234&gt;" splits at the last '&lt;' into "Smith" and "1234"; "Smith"
        /// is not all digits, so "1234" is returned. Both "1234&lt;Smith&gt;" and
        /// "Smith&lt;1234&gt;" therefore give the number.
        /// </summary>
        public static string ExtractNumberOnly(string namedNumber)
            {
            // The text must contain "<" and end with ">" to be split; any other text is returned
            // unchanged.
            if (namedNumber.Contains("<") && namedNumber.Contains(">") && namedNumber.EndsWith(">"))
                {
                string num = string.Empty;
                string name = string.Empty;
                // Splitting at the last '<' keeps any earlier '<' inside the first part.
                int pos = namedNumber.LastIndexOf('<');
                num = namedNumber.Remove(pos);
                name = namedNumber.Remove(0, pos);
                // Removes the trailing '>' and then the leading '<', leaving only the text between
                // them.
                int len = name.Length-1;
                name = name.Remove(len);
                name = name.Remove(0, 1);
                // The first part is tested first, and IsDigits is true for an empty string. So
                // "<1234>" gives an empty result rather than "1234".
                if (IsDigits(num))
                    {
                    return num;
                    }
                else if (IsDigits(name))
                    {
                    return name;
                    }
                else return string.Empty;
                }
            return namedNumber;
            }

        /// <summary>
        /// Mirror of ExtractNumberOnly: it returns the first part that is not all digits, so both
        /// "Smith&lt;1234&gt;" and "1234&lt;Smith&gt;" give "Smith".
        /// </summary>
        public static string ExtractNameOnly(string namedNumber)
            {
            if (namedNumber.Contains("<") && namedNumber.Contains(">") && namedNumber.EndsWith(">"))
                {
                string num = string.Empty;
                string name = string.Empty;
                int pos = namedNumber.LastIndexOf('<');
                num = namedNumber.Remove(pos);
                name = namedNumber.Remove(0, pos);
                int len = name.Length - 1;
                name = name.Remove(len);
                name = name.Remove(0, 1);
                if (!IsDigits(num))
                    {
                    return num;
                    }
                else if (!IsDigits(name))
                    {
                    return name;
                    }
                else return string.Empty;
                }
            // Unlike ExtractNumberOnly, text that is not in "a<b>" form returns empty instead of
            // the input.
            return string.Empty;
            }

        /// <summary>
        /// Returns true for an empty string. char.IsDigit also accepts Unicode decimal digits from
        /// other scripts, not only '0' to '9'.
        /// </summary>
        public static bool IsDigits(string toTest)
            {
            foreach (char c in toTest.ToCharArray())
                {
                if (!char.IsDigit(c))
                    {
                    return false;
                    }
                }
            return true;
            }
        }
    }
