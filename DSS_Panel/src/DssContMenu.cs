/*
 * Provides the right-click menu for DSS panel keys and an editor overlay that assigns a key to an
 * extension, CO line, group or one-touch entry, or clears it. Edit copies the target label's
 * five-field tag into initial_tag and overlays an editor on DSS_MainGrid. Choosing a category
 * fills a device list from avail_dev_list, and picking a device writes straight into the label's
 * tag. FindDN rejects a DN already held by another key, and a 300 ms timer then flashes that key's
 * number label. Apply commits the tag into initial_tag and dss_parms_list, saves through dss_cfg
 * and, through To PBX, raises a CheckPassword command; Cancel restores the label from initial_tag.
 * Clear and Ins/Ous act on the layout row whose index equals the key number; Ins/Ous sends its
 * command through the CommandSending event.
 */
using ComState;
using Core;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.ComponentModel;
using System.Timers;

using System.Windows.Media.Effects;


namespace DSS_Panel
{
    /// <summary>
    /// Holds one editing session at a time: parent, initial_tag, blankingDssNr and the editor
    /// controls are fields shared by all handlers, and each Edit reassigns them.
    /// </summary>
    public class DssContMenu
    {
        private DssPanel dssPanel;

        private MenuItem itemEdit;
        private MenuItem itemClear { get; set; }
        private MenuItem itemInsOus;
        private MenuItem itemExit { get; set; }

        /// <summary>
        /// Category picker whose items are the strings of dssCategoryList, so SelectedItem is set
        /// and read by string value.
        /// </summary>
        private ComboBox dss_ContMenu_ItemsCategory;
        /// <summary>
        /// Device list for the chosen category, bound to selectedDN; hidden until FillListBox shows
        /// it, and hidden again after a pick or a first Cancel.
        /// </summary>
        private ListBox dss_ContMenu_ItemsExt;
        private DataTemplate template;

        private TextBox dss_NameBox;

        private Border dpBorder;
        private DockPanel dpEdit;
        private StackPanel spEdit;
        private DockPanel dpHeaderAndCloseButton;
        private Button btnHeaderCloseButton;

        private StackPanel spBtns;
        private Button btnApply;
        private Button btnToPBX;
        private Button btnCancel;

        /// <summary>
        /// Fires every 300 ms on a thread-pool thread for the whole life of the object; each tick
        /// flips blanker and flashes the number label named by blankingDssNr.
        /// </summary>
        private System.Timers.Timer Blanking;
        /// <summary>
        /// Key number of the key that already holds the chosen DN; while it is non-null a conflict
        /// is being shown and Apply does nothing.
        /// </summary>
        private string blankingDssNr = null;

        /// <summary>
        /// Set by To PBX so the shared Apply path also raises a CheckPassword command; reset once
        /// that command is sent.
        /// </summary>
        bool to_pbx = false;

        /// <summary>
        /// Snapshot of the edited label's tag: [0] key number, [1] DN, [2] device type, [3] ins/ous
        /// state, [4] name. Cancel restores from it, and Apply overwrites it with the committed
        /// values first.
        /// </summary>
        String[] initial_tag = new String[5];

        /// <summary>
        /// Filled with matching device rows during a category scan and emptied again at the end of
        /// FillListBox.
        /// </summary>
        private List<string[]> choosed_parms_list;
        /// <summary>
        /// Display strings built by ChoosedDeviceList; cleared at the start of every scan.
        /// </summary>
        private List<string> choosedDN;
        /// <summary>
        /// DeviceInfo items shown in the device list; the same list instance is cleared and
        /// refilled for each category.
        /// </summary>
        private List<DeviceInfo> selectedDN;

        private List<string> dssCategoryList = new List<string>();

        /// <summary>
        /// Saved key layout; each row's [0] is the key number, and Ins/Ous and Clear use that
        /// number as the row index.
        /// </summary>
        private List<string[]> dss_parms_list;
        /// <summary>
        /// Device rows from the PBX: [1] DN, [2] type, [3] state, [4] name; group rows also read
        /// [9].
        /// </summary>
        private List<string[]> avail_dev_list;

        /// <summary>
        /// The DssDN label being edited; its string[] Tag is changed live while the editor is open.
        /// </summary>
        private Label parent;
        private Label spEditHeader, spEditName;

        /// <summary>
        /// Colour chosen by the last category scan; a scan that matches no row leaves the previous
        /// value in place.
        /// </summary>
        private SolidColorBrush dss_btnColor;

        /// <summary>
        /// Blink phase, flipped on every tick even when nothing is flashing.
        /// </summary>
        private bool blanker = false;

        



        /// <summary>
        /// PlacementTarget tells the handlers whether a key button or its DssDN label was
        /// right-clicked.
        /// </summary>
        public ContextMenu DSSContMenu { get; protected set; }

        /// <summary>
        /// Builds the menu, disables Ins/Ous for users without the pbxsettingscontrol right, and
        /// starts the blink timer. The lists passed in here are replaced from dssPanel on every
        /// Edit.
        /// </summary>
        public DssContMenu(List<string[]> _dss_parms_list, List<string[]> _avail_dev_list, DssPanel _dssPanel)
        {
            dssPanel = _dssPanel;

            dssCategoryList = new List<string>();
            // The Function entry has no case in ChoosedDeviceList, so choosing it only empties the
            // device list.
            dssCategoryList.AddRange(new[] { "None", "EXT", "CO Line", "Group", "Function", "OneTouch" });


            dss_parms_list = _dss_parms_list;
            avail_dev_list = _avail_dev_list;

            choosedDN = new List<string>();
            selectedDN = new List<DeviceInfo>();

            DSSContMenu = new ContextMenu();
            
            itemEdit = new MenuItem();
            itemEdit.Header = "Edit";
            itemClear = new MenuItem();
            itemClear.Header = "Clear";
            itemExit = new MenuItem();
            itemExit.Header = "Exit";
            itemInsOus = new MenuItem();
            itemInsOus.Header = "Ins/Ous";

            // Reads the first row of the rights table; the same check is repeated in the Ins/Ous
            // handler, for the To PBX button, and in Apply on the To PBX path.
            if (!Convert.ToBoolean(dssPanel.core.settings.Rigths.Rows[0]["pbxsettingscontrol"]))
            {
                itemInsOus.IsEnabled = false;
                
            }

            DSSContMenu.Items.Add(itemEdit);
            DSSContMenu.Items.Add(itemClear);
            DSSContMenu.Items.Add(itemInsOus);
            DSSContMenu.Items.Add(itemExit);

            itemEdit.Click += itemEdit_Click;
            itemClear.Click += itemClear_Click;
            itemExit.Click += itemExit_Click;
            itemInsOus.Click += itemInsOus_Click;

            choosed_parms_list = new List<string[]>();

            // 300 ms per tick gives a 600 ms red/transparent cycle.
            Blanking = new System.Timers.Timer(300);
            Blanking.AutoReset = true;
            Blanking.Enabled = true;
            Blanking.Start();
            Blanking.Elapsed += Blanking_Elapsed;


        }


        /// <summary>
        /// Resolves the label to edit, snapshots its tag, paints the key number red and builds the
        /// editor overlay in the panel grid. InitCategory at the end selects the label's current
        /// category, which fires SelectionChanged and fills the device list.
        /// </summary>
        private void itemEdit_Click(object sender, RoutedEventArgs e)
        {
            // Re-read here so each edit sees the panel's current layout and device state.
            dss_parms_list = dssPanel.dss_parms_list;
            avail_dev_list = dssPanel.pbx_dss_parms_list;

            // A right-click on a key button is mapped to the DssDN label whose Tag[0] equals the
            // button's Tag; otherwise the target is that label itself. If no label matches, parent
            // keeps its previous value.
            if (DSSContMenu.PlacementTarget is Button)
            {
                Button bt = (Button)DSSContMenu.PlacementTarget;
                foreach (var item in dssPanel.DSS_MainGrid.Children)
                {
                    if (item is Label && ((Label)item).Name == "DssDN" && ((string[])((Label)item).Tag)[0] == bt.Tag.ToString())
                    {
                        parent = (Label)item;
                        break;
                    }
                }
            }
            else
            {
                parent = (Label)DSSContMenu.PlacementTarget;
            }



            // A copy, not an alias, so changes made to parent.Tag while the editor is open can be
            // undone by Cancel. It must run before PositionCalc, which reads initial_tag[0].
            Array.Copy((String[])parent.Tag, 0, initial_tag, 0, 5);

            //Blank same DSS button number at the DSS PANEL ****
            foreach (var item in dssPanel.DSS_MainGrid.Children)
            {
                // blankingDssNr is not set here, so this label stays steadily red instead of
                // flashing; Cancel turns it back to transparent.
                if (item is Label && (string)((Label)item).Content == ((String[])parent.Tag)[0] && !((Label)item == parent))
                {
                    ((Label)item).Background = Brushes.Red;
                    break;
                }
            }
            //--

            dpBorder = new Border();
            dpBorder.Background = Brushes.LightSteelBlue;
            dpBorder.BorderThickness = new Thickness(2);
            dpBorder.BorderBrush = Brushes.Blue;
            dpBorder.VerticalAlignment = VerticalAlignment.Stretch;
            dpBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
            dpBorder.Padding = new Thickness(3, 1, 3, 1);
            dpBorder.CornerRadius = new CornerRadius(3);
            PositionCalc(dpBorder);

            // Edit Window
            dpEdit = new DockPanel();
            dpEdit.Background = Brushes.LightSteelBlue;

            dpBorder.Child = dpEdit;

            spEdit = new StackPanel();
            spEdit.Background = Brushes.LightSteelBlue;
            spEdit.Orientation = Orientation.Vertical;


            dpHeaderAndCloseButton = new DockPanel();
            dpHeaderAndCloseButton.Background = Brushes.Wheat;
            dpHeaderAndCloseButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            // The close button is added last and fills the remaining width, while its right
            // alignment and fixed size keep it at the far edge.
            dpHeaderAndCloseButton.LastChildFill = true;

            btnHeaderCloseButton = new Button();
            Image imgHeaderCloseButton = new Image();
            // The close icon is loaded from the assembly's resources through a pack URI.
            imgHeaderCloseButton.Source = new BitmapImage(new Uri("pack://application:,,,/DSS_Panel;component/Resources/cross-button.png"));
            btnHeaderCloseButton.Content = imgHeaderCloseButton;
            btnHeaderCloseButton.Width = 20;
            btnHeaderCloseButton.Height = 20;
            btnHeaderCloseButton.HorizontalAlignment = HorizontalAlignment.Right;


            spEditHeader = new Label();
            spEditHeader.Content = "Select Category";
            

            dpHeaderAndCloseButton.Children.Add(spEditHeader);
            dpHeaderAndCloseButton.Children.Add(btnHeaderCloseButton);
            
            spEdit.Children.Add(dpHeaderAndCloseButton);

            dss_ContMenu_ItemsCategory = new ComboBox();
            dss_ContMenu_ItemsCategory.ItemsSource = dssCategoryList;
            spEdit.Children.Add(dss_ContMenu_ItemsCategory);

            dss_ContMenu_ItemsExt = new ListBox();
            dss_ContMenu_ItemsExt.Name = "AvailableDN";
            dss_ContMenu_ItemsExt.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            // Caps the height so long device lists scroll inside the overlay.
            dss_ContMenu_ItemsExt.MaxHeight = 145;

            // Each row is a TextBlock bound to deviceFullName, backgroundStateColor and stateColor
            // of its DeviceInfo item.
            FrameworkElementFactory tb = new FrameworkElementFactory(typeof(TextBlock));
            tb.SetValue(TextBlock.TextProperty, new Binding("deviceFullName"));            
            tb.SetValue(TextBlock.BackgroundProperty, new Binding("backgroundStateColor"));
            tb.SetValue(TextBlock.ForegroundProperty, new Binding("stateColor"));
            tb.SetValue(TextBlock.FontSizeProperty, 12.0);

            template = new DataTemplate
            {
                VisualTree = tb
            };
            dss_ContMenu_ItemsExt.ItemTemplate = template;
            dss_ContMenu_ItemsExt.Visibility = Visibility.Hidden;
            spEdit.Children.Add(dss_ContMenu_ItemsExt);


            spEditName = new Label();
            spEditName.Content = "Edit Name:";
            spEdit.Children.Add(spEditName);


            dss_NameBox = new TextBox();
            dss_NameBox.Background = Brushes.LightCyan;
            // Prefilled with the current name; the None category later clears it.
            dss_NameBox.Text = initial_tag[4];
            spEdit.Children.Add(dss_NameBox);


            spBtns = new StackPanel();
            spBtns.Orientation = Orientation.Horizontal;
            spBtns.MaxHeight = 80;

            btnApply = new Button();
            btnApply.Content = "Apply";
            btnApply.MaxHeight = 22;
            btnApply.MaxWidth = 50;
            btnApply.Margin = new Thickness(3, 0, 0, 5);
            btnApply.VerticalAlignment = VerticalAlignment.Bottom;
            spBtns.Children.Add(btnApply);

            btnToPBX = new Button();
            btnToPBX.Content = "To PBX";
            btnToPBX.MaxHeight = 22;
            btnToPBX.Margin = new Thickness(10, 0, 0, 5);
            btnToPBX.VerticalAlignment = VerticalAlignment.Bottom;
            if (!Convert.ToBoolean(dssPanel.core.settings.Rigths.Rows[0]["pbxsettingscontrol"]))
            {
                btnToPBX.IsEnabled = false;
            }
            spBtns.Children.Add(btnToPBX);

            btnCancel = new Button();
            btnCancel.Content = "Cancel";
            btnCancel.MaxHeight = 22;
            btnCancel.Margin = new Thickness(10, 0, 0, 5);
            btnCancel.VerticalAlignment = VerticalAlignment.Bottom;
            // IsCancel lets Escape trigger btnCancel_Click, whose first press only closes an open
            // device list.
            btnCancel.IsCancel = true;
            spBtns.Children.Add(btnCancel);

            dpEdit.Children.Add(spEdit);
            DockPanel.SetDock(spEdit, Dock.Top);

            

            // With LastChildFill off, the button row stays docked at the bottom instead of
            // stretching into the free space.
            dpEdit.LastChildFill = false;
            dpEdit.Children.Add(spBtns);
            DockPanel.SetDock(spBtns, Dock.Bottom);

            // The overlay becomes a child of the panel grid itself; Cancel removes it again.
            dssPanel.DSS_MainGrid.Children.Add(dpBorder);



            //EVENTS --=====================
            dss_ContMenu_ItemsCategory.Focus();

            // Wired before InitCategory, so its SelectedItem assignment already runs SelectCat.
            dss_ContMenu_ItemsCategory.SelectionChanged += dss_ContMenu_ItemsCategory_SelectionChanged;
            dss_ContMenu_ItemsCategory.DropDownOpened += dss_ContMenu_ItemsCategory_DropDownOpened;

            dss_NameBox.KeyDown += dss_NameBox_KeyDown;

            dss_ContMenu_ItemsExt.MouseDoubleClick += dss_ContMenu_ItemsExt_MouseDoubleClick;
            dss_ContMenu_ItemsExt.KeyDown += dss_ContMenu_ItemsExt_KeyDown;

            btnHeaderCloseButton.Click += BtnHeaderCloseButton_Click;

            btnApply.Click += btnApply_Click;
            btnToPBX.Click += btnToPBX_Click;
            btnCancel.Click += btnCancel_Click;

            InitCategory();
        }

        


        //INIT CATEGORY & LIST =======================.
        private void InitCategory()
        {

            // Maps the stored device type to a combo entry. Any other value, such as "none" or
            // "onetouch", leaves the combo unselected; opening the drop-down then selects None,
            // which clears the label's fields.
            switch (((String[])parent.Tag)[2])
            {
                case "station":

                    dss_ContMenu_ItemsCategory.SelectedItem = "EXT";
                    break;
                case "networkInterface":

                    dss_ContMenu_ItemsCategory.SelectedItem = "CO Line";
                    break;
                case "group":

                    dss_ContMenu_ItemsCategory.SelectedItem = "Group";
                    break;
                // An empty type selects None, whose scan clears fields 1–4 of the tag and empties
                // the name box.
                case "":

                    dss_ContMenu_ItemsCategory.SelectedItem = "None";

                    break;
            }


        }
        //POSITION OF Edit WINDOW ALLIGN DSS BUTTON NO ______________
        private void PositionCalc(UIElement element)
        {
            // Places the overlay beside the key. Keys come in blocks of ten; block c goes to grid
            // column 5c+2, and keys 5–9 of a block use row 0 instead of row 5, spanning 5 rows and
            // 3 columns. Example: key 23 gives block 2, remainder 3, column 12, row 5; key 17
            // gives column 7, row 0. A number of 60 or more ends the loop with column 6, giving
            // column 32, row 5.
            int colRemainder=0;// mod 10
            int i = Convert.ToInt16(initial_tag[0]);//dss btn no 
            int lowerlimit, upperlimit;
            int column = 0;

            for (column = 0; column < 6; column++)
            {
                lowerlimit = column * 10; upperlimit = (column + 1) * 10;
                if(i >= lowerlimit & i< upperlimit) { colRemainder = i - lowerlimit; break; }
            }

            Grid.SetColumn(element, column * 5 +2);
            Grid.SetRow(element, 5);
            if (colRemainder > 4) Grid.SetRow(element, 0);
            Grid.SetRowSpan(element, 5);
            Grid.SetColumnSpan(element, 3);
        }




        //===INS/OUS=======================================================
        private void itemInsOus_Click(object sender, RoutedEventArgs e)
        {
            // Returns at once for users without the pbxsettingscontrol right.
            if (!Convert.ToBoolean(dssPanel.core.settings.Rigths.Rows[0]["pbxsettingscontrol"])) { return; }

            //check ongoing data transfer.
            CommandState _dss_cmd = new CommandState();
            _dss_cmd.sender = CmdSender.CmdSenderCategory.DSS;
            _dss_cmd.Command = CommandsTypes.CmdsType.DataTransferDevicesListUpdated;
            _dss_cmd.CmdCat = CommandsTypes.CmdCategory.NetSettings;
            // CheckSystemDataLocked is given a DSS NetSettings command of type
            // DataTransferDevicesListUpdated; when it reports isLocked, a warning is shown and no
            // command is sent.
            CheckSystemDataLocked cs = new CheckSystemDataLocked(_dss_cmd, dssPanel.core);
            //check end.

            if (cs.isLocked)//If_file_exchange_in_progress... 
            {
                MessageBox.Show(Application.Current.FindResource("youCannotPerform").ToString(), "WARNING",MessageBoxButton.OK,MessageBoxImage.Warning);
                return;
            }


            // A button's Tag is its index into dss_parms_list; a label's Tag holds it as its first field.
            int idx = DSSContMenu.PlacementTarget is Button ? (int)((Button)DSSContMenu.PlacementTarget).Tag : Convert.ToInt32(((String[])((Label)DSSContMenu.PlacementTarget).Tag)[0]);

            CommandState dss_cmd = new CommandState();
            dss_cmd.CmdCat = CommandsTypes.CmdCategory.NetSettings;
            // A row whose state is "ous" sends Username; any other state sends AgentCentral. Both
            // carry the row's DN as dialed. The row comes from dss_parms_list as last assigned,
            // which Edit refreshes.
            dss_cmd.Command = dss_parms_list[idx][3] == "ous" ? CommandsTypes.CmdsType.Username : CommandsTypes.CmdsType.AgentCentral;
            dss_cmd.sender = CmdSender.CmdSenderCategory.DSS;
            dss_cmd.dialed = dss_parms_list[idx][1];

            On_Command_Sending(dss_cmd);
        }



        private void ItemReminder_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ItemChangeCos_Click(object sender, RoutedEventArgs e)
        {

        }

        private void itemExit_Click(object sender, RoutedEventArgs e)
        {
            // Only requests a focus move to the previous element; no editor state is touched.
            DSSContMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));

        }


        //BLINKING DSS BUTTON NUMBER FROM THE DSSPANEL.
        private void Blanking_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Timers.Timer raises Elapsed off the UI thread, so the label changes go through the
            // panel's Dispatcher; Invoke blocks the timer thread until they are done.
            dssPanel.Dispatcher.Invoke(new Action(() =>
            {
                blanker = !blanker;

                // blanker has already flipped, so the phase keeps running while nothing flashes.
                if (blankingDssNr == null) return;

                foreach (var item in dssPanel.DSS_MainGrid.Children)
                {
                    // Only the first matching label flashes, and the edited label itself is never
                    // touched, even if its content equals the number.
                    if (item is Label && (string)((Label)item).Content == blankingDssNr && !((Label)item == parent))
                    {
                        if (blanker) ((Label)item).Background = Brushes.Red;
                        if (!blanker) ((Label)item).Background = Brushes.Transparent;
                        break;
                    }
                }
            }));

        }


        //DEVICES LIST
        private List<string> ChoosedDeviceList(string choice)
        {
            // Rebuilds the list for one category from avail_dev_list and records the key colour in
            // dss_btnColor; FillListBox then paints the key and shows the list. Each matching row
            // overwrites the label's Tag[2] with its type, so after a scan with matches the tag
            // holds the category's type before any device is picked.
            choosedDN.Clear();
            selectedDN.Clear();

            switch (choice)
            {
                case "EXT":
                    foreach (string[] item in avail_dev_list)
                    {
                        if (item[2] == "station")
                        {

                            if (!string.IsNullOrEmpty(dssPanel.pbxModel) && dssPanel.pbxModel.StartsWith("NSX"))
                            {
                                if (item[0] == null) continue; //IPO_LIC EXT IS STATION BUT HAS NO SIPUSERNAME INFO(NEITHER IS CO LINE INFO)...SO TO SEE ONLY  ACTUAL EXTS NOT THE LIC INTS
                            }
                            
                            choosed_parms_list.Add(item);

                            // Example: a row with DN 201, name Reception and state ins becomes
                            // "201:  Reception:  ins".
                            choosedDN.Add(item[1] + ":  " + item[4] + ":  " + item[3]);                           

                            DeviceInfo di = new DeviceInfo(item[1], item[4], item[3]);
                            selectedDN.Add(di);

                            ((String[])parent.Tag)[2] = item[2];
                            // The last matching row decides the colour: the user's own extension
                            // gets myExtIdleBrush, any other station gets extIdleBrush.
                            dss_btnColor = item[1] == dssPanel.myExt ? dssPanel.colorSettings.myExtIdleBrush : dssPanel.colorSettings.extIdleBrush;
                        }
                    }
                    break;

                case "CO Line":
                    foreach (string[] item in avail_dev_list)
                    {
                        if (item[2] == "networkInterface")
                        {
                            choosed_parms_list.Add(item);

                            choosedDN.Add(item[1]);

                            DeviceInfo di = new DeviceInfo(item[1], item [4], item[3]);
                            selectedDN.Add(di);

                            ((String[])parent.Tag)[2] = item[2];

                            dss_btnColor = dssPanel.colorSettings.coLineBrush;

                        }
                    }
                    break;

                case "Group":
                    foreach (string[] item in avail_dev_list)
                    {
                        if (item[2] == "group")
                        {
                            choosed_parms_list.Add(item);

                            choosedDN.Add(item[1]);

                            DeviceInfo di = new DeviceInfo(item[1], item[4], string.IsNullOrEmpty(item[9])); // item5 =sipstate, item9=sipusername, isLogouted .. if item9 is  null then agent logouted is true
                            selectedDN.Add(di);


                            ((String[])parent.Tag)[2] = item[2];

                            dss_btnColor = dssPanel.colorSettings.groupBrush;

                        }

                    }
                    break;

                case "OneTouch":

                    // Each element is an assignment, so building the array also writes OT,
                    // onetouch and two empty strings into the label's tag. tempOne becomes
                    // {"OT","onetouch","",""}, and selectedDN stays empty, so the list shows no
                    // rows.
                    string[] tempOne = new string[4] { ((String[])parent.Tag)[1] = "OT", ((String[])parent.Tag)[2] = "onetouch", ((String[])parent.Tag)[3] = "", ((String[])parent.Tag)[4] = "" };
                    choosed_parms_list.Add(tempOne);
                    choosedDN.Add(tempOne[1]);
                    dss_btnColor = dssPanel.colorSettings.oneTouchBrush;
                    break;
                // Writes the cleared values into the live tag; Cancel brings the old ones back
                // from initial_tag.
                case "None":

                    ((String[])parent.Tag)[1] = "";
                    ((String[])parent.Tag)[2] = "none";
                    ((String[])parent.Tag)[3] = "";
                    ((String[])parent.Tag)[4] = "";

                    parent.Content=":";// the dss number field

                    dss_NameBox.Text = "";//the edit name box

                    dss_btnColor = dssPanel.colorSettings.noneBrush;
                    break;
                // Function and any other value change nothing but the emptied lists.
                default:
                    break;
            }

            FillListBox();

            return choosedDN;
        }


        /// <summary>
        /// Paints the key button whose Tag equals the label's number with dss_btnColor, then
        /// rebinds the device list, sorts it by deviceDN and shows it.
        /// </summary>
        private void FillListBox()
        {
            foreach (var item in dssPanel.DSS_MainGrid.Children)
            {
                if (item is Button)
                {
                    Button bt = (Button)item;
                    if ((int)bt.Tag == Convert.ToInt16(((String[])parent.Tag)[0])) bt.Background = dss_btnColor;
                }
            }

            // selectedDN is the same List changed in place and raises no change notifications, so
            // the source is set to null first to make the list box read it again.
            dss_ContMenu_ItemsExt.ItemsSource = null;
            dss_ContMenu_ItemsExt.ItemsSource = selectedDN;

            ICollectionView view = CollectionViewSource.GetDefaultView(dss_ContMenu_ItemsExt.ItemsSource);

            // The sort description is added to the default view of selectedDN on every fill.
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription("deviceDN", System.ComponentModel.ListSortDirection.Ascending));

            dss_ContMenu_ItemsExt.Visibility = Visibility.Visible;

            choosed_parms_list.Clear();
        }

        private void dss_NameBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter writes the name into the live tag at once; Apply reads the name box anyway,
            // and Cancel restores the old name from initial_tag.
            if (e.Key == Key.Return) ((String[])parent.Tag)[4] = dss_NameBox.Text;
        }

        /// <summary>
        /// Makes the label's current tag the committed state: fields 1–3 and the name box go into
        /// initial_tag, which is then copied back into the tag. Because initial_tag now holds the
        /// new values, the btnCancel_Click that Apply calls afterwards restores these rather than
        /// the old ones.
        /// </summary>
        private void Parms_Applying()
        {
            //Apply
            initial_tag[1] = ((String[])parent.Tag)[1];
            initial_tag[2] = ((String[])parent.Tag)[2];
            initial_tag[3] = ((String[])parent.Tag)[3];
            initial_tag[4] = dss_NameBox.Text;
            Array.Copy(initial_tag, ((String[])parent.Tag), 5);
            parent.Background = Brushes.LightCyan;
            parent.Focusable = false;

            foreach (var item in dssPanel.DSS_MainGrid.Children)
            {
                if (item is TextBox)
                {
                    TextBox tt = (TextBox)item;
                    // Updates the name TextBox of the same key; each such TextBox's Tag is a
                    // string array whose [0] is the key number.
                    if (((string[])tt.Tag)[0] == initial_tag[0]) { tt.Text = initial_tag[4]; }
                }
            }

        }

        private void spEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                parent.Background = Brushes.LightCyan;
                dssPanel.DSS_MainGrid.Children.Remove(dpEdit);
            }
        }


        private void dss_ContMenu_ItemsCategory_DropDownOpened(object sender, EventArgs e)
        {
            // With nothing selected, index 0 (None) is chosen, which fires SelectionChanged.
            // Otherwise the current category is scanned again, so opening the drop-down refreshes
            // the list from avail_dev_list.
            if (dss_ContMenu_ItemsCategory.SelectedItem == null) { dss_ContMenu_ItemsCategory.SelectedIndex = 0; return; }

            SelectCat(dss_ContMenu_ItemsCategory.SelectedItem.ToString());
        }

        private void dss_ContMenu_ItemsCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also runs for the SelectedItem set by InitCategory and for the index set when the
            // drop-down first opens.
            SelectCat(dss_ContMenu_ItemsCategory.SelectedItem.ToString());

        }

        private void dss_ContMenu_ItemsExt_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter on the list picks the focused item, like a double-click.
            if (e.Key == Key.Return) DN_Selected(e);

        }

        private void dss_ContMenu_ItemsExt_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DN_Selected(e);
        }


        /// <summary>
        /// Applies the picked device to the label. If FindDN reports the DN on no other key, the
        /// tag is completed from the device row; otherwise the header shows the other key's number
        /// and that key's label flashes.
        /// </summary>
        private void DN_Selected(object _e)
        {
            RoutedEventArgs e = (RoutedEventArgs)_e;
            if (!(e.OriginalSource is ListBoxItem || e.OriginalSource is TextBlock )) return;   //e.OriginalSource :ListBoxItem or  TextBlock 

            // Content, DN and name are written before the conflict check, so after a conflict the
            // label shows the rejected DN until Cancel restores it.
            parent.Content = ((DeviceInfo)dss_ContMenu_ItemsExt.SelectedItem).deviceDN;
            ((String[])parent.Tag)[1] = ((DeviceInfo)dss_ContMenu_ItemsExt.SelectedItem).deviceDN;
            ((String[])parent.Tag)[4] = ((DeviceInfo)dss_ContMenu_ItemsExt.SelectedItem).deviceName; //NAME

            dss_ContMenu_ItemsExt.Visibility = Visibility.Hidden;
            string[] temp = FindDN(((String[])parent.Tag)[1]);//id,  exist..

            if (temp[4] != "ALREADYEXISTS")
            {

                // Fields 1–4 come from the device row: DN, type, state and name.
                Array.Copy(temp, 1, (String[])parent.Tag, 1, 4);
                dss_NameBox.Text = ((String[])parent.Tag)[4];

                string spTempHeader = spEditHeader.Content.ToString();

                spTempHeader = spTempHeader.Split(':')[0];
                // Example: "Available EXTs" becomes "Selected EXT", then "Selected EXT: 201".
                // TrimEnd removes every trailing s.
                spTempHeader = spTempHeader.Replace("Available", "Selected").TrimEnd('s');
                spEditHeader.Content = spTempHeader + ": " + ((String[])parent.Tag)[1];

                //REMOVE ONGOING BLANK FROM THE SAME LABEL
                foreach (var item in dssPanel.DSS_MainGrid.Children)
                {
                    if (item is Label && (string)((Label)item).Content == blankingDssNr && ((Label)item).Name == "DssNr")
                    {
                        ((Label)item).Background = Brushes.Transparent;
                        break;
                    }
                }
                // Clearing blankingDssNr stops the flashing and lets Apply proceed again.
                blankingDssNr = null;
                //---------
                
                CheckState();
            }
            else
            {
                spEditHeader.Content = "ALREADY EXISTS AT BUTTON No: " + temp[0];

                //Blank same DSS button number at the DSS PANEL ****
                foreach (var item in dssPanel.DSS_MainGrid.Children)
                {
                    if (item is Label && (string)((Label)item).Content == temp[0] && !((Label)item == parent))
                    {
                        ((Label)item).Background = Brushes.Red;
                        // blankingDssNr is set only when a number label with this content is
                        // found; Apply stays blocked while it is set.
                        blankingDssNr = temp[0];
                        break;
                    }
                }
                //--

            }
        }

        /// <summary>
        /// Resets the list, titles the header "Available &lt;category&gt;s" (DN_Selected rewrites
        /// it later), scans the category again and recolours the key through CheckState.
        /// </summary>
        private void SelectCat(string selected_item)
        {
            dss_ContMenu_ItemsExt.ItemsSource = null;
            spEditHeader.Content = "Available " + selected_item + "s";
            ChoosedDeviceList(selected_item);
            CheckState();
        }
        /// <summary>
        /// Returns a five-field record for a DN: another key's saved row with ALREADYEXISTS in [4],
        /// else the first five fields of the device row, else five empty strings. A saved row for
        /// the key being edited does not count as a conflict.
        /// </summary>
        private string[] FindDN(string _dn)
        {
            string[] temp = new string[5] { "", "", "", "", "" };

            bool dn_exists = false;

            // The saved layout is searched before the device list, so a DN that is already
            // assigned to another button is reported as a conflict.
            foreach (string[] item in dss_parms_list)
            {
                if (item[1] == _dn && item[0] != initial_tag[0])
                {
                    temp = new string[5] { item[0], "", "", "", "ALREADYEXISTS" };
                    dn_exists = true;
                    break;
                }
            }

            if (dn_exists) return temp;

            foreach (string[] item in avail_dev_list)
            {
                if (item[1] == _dn)
                {

                    // Device rows are longer than five fields; only [0]..[4] are copied.
                    Array.Copy(item, temp, 5);
                    break;
                }
            }
            // With no match the empty record is returned, and DN_Selected copies those empty
            // strings into the tag.
            return temp;
        }

        

        /// <summary>
        /// Recolours the edited key from its DN's device row. The type colour is set first, then
        /// notExists and then ous override it, so ous wins. If no row matches, the colour stays and
        /// Tag[3] ends as "ins" whenever the list is not empty; if the first row matches and is not
        /// ous, Tag[3] keeps its old value.
        /// </summary>
        private void CheckState()
        {
            foreach (var item in dssPanel.DSS_MainGrid.Children)
            {
                if (item is Button)
                {
                    Button bt = (Button)item;
                    if ((int)bt.Tag == Convert.ToInt16(((String[])parent.Tag)[0]))
                    {

                        foreach (string[] item2 in avail_dev_list)
                        {

                            // Rows before the matching one set the state to "ins"; the search
                            // stops at the matching row, so no later row can undo its "ous".
                            if (item2[1] == ((String[])parent.Tag)[1])
                            {

                                if (item2[2] == "station") bt.Background = item2[1] == dssPanel.myExt ? dssPanel.colorSettings.myExtIdleBrush : dssPanel.colorSettings.extIdleBrush;
                                if (item2[2] == "networkInterface") bt.Background = dssPanel.colorSettings.coLineBrush;
                                if (item2[2] == "group") bt.Background = dssPanel.colorSettings.groupBrush;
                                if (item2[2] == "none" | string.IsNullOrEmpty(item2[2])) bt.Background = dssPanel.colorSettings.noneBrush;
                                if (item2[3] == "notExists") bt.Background = dssPanel.colorSettings.notExistsBrush;

                                if (item2[3] == "ous")
                                {
                                    ((String[])parent.Tag)[3] = "ous";
                                    bt.Background = dssPanel.colorSettings.ousBrush;
                                }
                                break;


                            }
                            else
                            {
                                ((String[])parent.Tag)[3] = "ins";
                            }

                        }

                    }
                }

            }

        }

        /// <summary>
        /// Commits the edit. It refuses while a conflict is flashing, copies the tag into the
        /// matching dss_parms_list row, adds the To PBX command when flagged, saves the layout and
        /// closes the editor.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {

            if (blankingDssNr != null) return;

            Parms_Applying();

            foreach (string[] _item in dss_parms_list)
            {
                // Every row with this key number is updated, not only the first.
                if (_item[0] == initial_tag[0])// dssnr
                {
                    Array.Copy(initial_tag, _item, 5);
                }
            }



            if (to_pbx)
            {

                // Without the right, Apply returns here, before saving and before closing the
                // editor.
                if (!Convert.ToBoolean(dssPanel.core.settings.Rigths.Rows[0]["pbxsettingscontrol"])) { return; }


                CommandState dss_cmd = new CommandState();
                dss_cmd.CmdCat = CommandsTypes.CmdCategory.NetSettings;
                dss_cmd.Command = CommandsTypes.CmdsType.CheckPassword;
                dss_cmd.sender = CmdSender.CmdSenderCategory.DSS;
                // dialed carries the DN, Arg01 the name and Arg02 the device type.
                dss_cmd.dialed = initial_tag[1];
                dss_cmd.Arg01 = initial_tag[4];
                dss_cmd.Arg02 = initial_tag[2];

                On_Command_Sending(dss_cmd);

                to_pbx = false;
            }


            parent.Background = Brushes.LightCyan;

            // Saves the whole list through dss_cfg after the row was updated above.
            dssPanel.dss_cfg.Save(dss_parms_list);

            // e.OriginalSource is Apply or To PBX here, so btnCancel_Click skips its
            // hide-the-list-only branch and closes the overlay. It restores from initial_tag,
            // which Parms_Applying has already set to the new values.
            btnCancel_Click(sender, e);//reuse...

        }

        private void btnToPBX_Click(object sender, RoutedEventArgs e)
        {
            // Goes through Apply, so both buttons share the conflict check and the save; the flag
            // adds the command step.
            to_pbx = true;

            btnApply_Click(sender, e);
        }

        private void BtnHeaderCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Hiding the list first makes the first test in btnCancel_Click false, so its cast of
            // the null e is never evaluated.
            dss_ContMenu_ItemsExt.Visibility = Visibility.Hidden;
            btnCancel_Click(null, null);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // While the device list is open, the first press only hides it and keeps the editor;
            // calls that come through Apply or To PBX always close.
            if (dss_ContMenu_ItemsExt.Visibility == Visibility.Visible && (((Button)e.OriginalSource != btnApply) && ((Button)e.OriginalSource != btnToPBX)))//cancel the choosing DN...
            {
                dss_ContMenu_ItemsExt.Visibility = Visibility.Hidden;
                return;
            }


            // The label text and tag are restored from the fields captured when the editor opened.
            parent.Content = initial_tag[1] + ":";
            Array.Copy(initial_tag, (String[])parent.Tag, 5);

            foreach (var item in dssPanel.DSS_MainGrid.Children)
            {
                // Turns the key-number label painted red in Edit back to transparent.
                if (item is Label && (string)((Label)item).Content == ((String[])parent.Tag)[0] && !((Label)item == parent))
                {
                    ((Label)item).Background = Brushes.Transparent;
                    break;
                }
            }

            
            // Recolours the key from the restored DN, replacing any preview colour FillListBox
            // set.
            CheckState();

            // Every DssDN and DssNr label in the grid is reset, not only those of the edited key.
            foreach (var item in dssPanel.DSS_MainGrid.Children)
            {
                if (item is Label && ((Label)item).Name == "DssDN")
                {
                    ((Label)item).Background = Brushes.LightCyan;
                }


                if (item is Label && ((Label)item).Name == "DssNr")
                {
                    ((Label)item).Background = Brushes.Transparent;
                }
            }

            blankingDssNr = null;

            // Removing dpBorder takes the whole editor off the grid, since dpEdit is its child.
            dssPanel.DSS_MainGrid.Children.Remove(dpBorder);
            dssPanel.DSS_MainGrid.Children.Remove(dpEdit);

        }



        //--------------Clear DSS BUTTON ON CONTEXT MENU
        private void itemClear_Click(object sender, RoutedEventArgs e)
        {
            // Resolves the target the same way as Edit. Only Tag[0] is copied, so
            // initial_tag[1..4] keep what an earlier edit left, or null if no edit has run yet.
            if (DSSContMenu.PlacementTarget is Button)
            {
                Button bt = (Button)DSSContMenu.PlacementTarget;
                foreach (var item in dssPanel.DSS_MainGrid.Children)
                {
                    if (item is Label && ((Label)item).Name == "DssDN" && ((string[])((Label)item).Tag)[0] == bt.Tag.ToString())
                    {
                        parent = (Label)item;
                        break;
                    }
                }
            }
            else
            {
                parent = (Label)DSSContMenu.PlacementTarget;
            }

            Array.Copy((String[])parent.Tag, 0, initial_tag, 0, 1);
        
            // Only Cancel aborts; an OK result clears the key.
            MessageBoxResult res =  MessageBox.Show("Do you really want to clear this record?", "Record clearing", MessageBoxButton.OKCancel);
            
            if (res == MessageBoxResult.Cancel) return;
            
            parent.Content = ":";
            
            //name box cleaning
            foreach (var item in dssPanel.DSS_MainGrid.Children)
            {
                if (item is TextBox)
                {
                    TextBox tt = (TextBox)item;
                    if (((String[])tt.Tag)[0] == initial_tag[0]) {tt.Text = ""; }
                }
            }


            //BTN Color to gray
            int _dss_btn = -1;
            // Finds the key button for this number, greys it and keeps its Tag as the row index
            // for SetToNone; the index stays -1 if no button matches.
            foreach (var item in dssPanel.DSS_MainGrid.Children)
            {
                if (item is Button)
                {
                    Button bt = (Button)item;
                    if ((int)bt.Tag == Convert.ToInt16(((String[])parent.Tag)[0]))
                    {
                        bt.Background = dssPanel.colorSettings.noneBrush;
                        _dss_btn = (int)bt.Tag;
                    }
                }
            }
            //--

            foreach (string[] _items in dss_parms_list)
            {
                // This copy also carries initial_tag fields 1–4. SetToNone then overwrites those
                // four fields in the row at _dss_btn, which is this same row when row index and
                // key number agree.
                if (_items[0] == initial_tag[0])
                {
                    Array.Copy(initial_tag, _items, 5);
                }
            }
            //--
            parent.Background = Brushes.LightCyan;
            SetToNone(_dss_btn);
            // The label keeps the cleared record too, so the editor does not bring the old DN back.
            if (_dss_btn != -1) Array.Copy(dss_parms_list[_dss_btn], (String[])parent.Tag, 5);
            
            // Saves at once, since Clear has no Apply step.
            dssPanel.dss_cfg.Save(dss_parms_list);
        }


        /// <summary>
        /// Sets a layout row to the None state by index: empty DN, state and name, and type "none".
        /// An index of -1 means no key button was found, and nothing changes.
        /// </summary>
        private void SetToNone(int idx)
        {
            if (idx == -1) return;
            dss_parms_list[idx][1] = "";
            dss_parms_list[idx][2] = "none";
            dss_parms_list[idx][3] = "";
            dss_parms_list[idx][4] = "";
        }

        /// <summary>
        /// Raised for the Ins/Ous and To PBX commands.
        /// </summary>
        public event CommandSendingHandler CommandSending;
        /// <summary>
        /// Does nothing when no handler is subscribed; being virtual, a derived class can change
        /// how commands are sent.
        /// </summary>
        public virtual void On_Command_Sending(CommandState dss_cmd)
        {
            if (CommandSending != null)
            {
                CommandSending(dss_cmd);
            }
        }







    }


}
