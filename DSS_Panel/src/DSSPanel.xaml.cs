/*
 * Builds a WPF panel of DSS buttons from a saved slot list and keeps it on screen. The constructor
 * loads the slot list and colors through DSS_Config, then calls DSS_block_ini once per ten slots.
 * Each call adds five grid columns, plus ten rows for the first block, and fills each row with a
 * slot-number label, device label, name box and state button, then saves the list. CheckStates
 * copies states from the PBX list by number, ChangeStates updates one device in both lists,
 * SetUpColors repaints every button, and a 300 ms timer makes the buttons of alerting devices
 * blink. Closing only hides the window unless forceClose is set; a forced close writes the window
 * position to the file the constructor reads back.
 */
namespace DSS_Panel
{
    public partial class DssPanel : System.Windows.Window
    {
        /// <summary>
        /// Toggled on each timer tick: alerting buttons show the in-use brush when true and a
        /// transparent background when false.
        /// </summary>
        private bool flag_blink = false;
        /// <summary>
        /// True while one name box is being edited, so a second double-click is ignored until
        /// Return or Escape clears it.
        /// </summary>
        private bool edit_now = false;
        /// <summary>
        /// When false, closing the window only hides it, so the panel and its state survive for the
        /// next show.
        /// </summary>
        public bool forceClose = false;

        public string myExt;
        public string pbxModel;
        private string fileName;
        public Core.Core core;
        /// <summary>
        /// Zero-width focusable button placed in tbAddDss; it takes keyboard focus when a name edit
        /// ends, so the edited name box gives up focus.
        /// </summary>
        private System.Windows.Controls.Button rect;
        /// <summary>
        /// Scratch references reused by every block and row built; they hold only the most recently
        /// created grid parts and controls.
        /// </summary>
        private System.Windows.Controls.ColumnDefinition colDef;
        private System.Windows.Controls.RowDefinition rowDef;
        private System.Windows.Shapes.Rectangle sep_r;

        private System.Windows.Controls.TextBox dss_nm;
        private System.Windows.Controls.Label dss_nr;
        private System.Windows.Controls.Label dss_dn;
        private System.Windows.Controls.Button btn_dss;

        public DssContMenu dscm;
        public DSS_Config dss_cfg;

        private System.Windows.Controls.ToolTip tt_dn;
        private System.Windows.Controls.ToolTip tt_name;
        private System.Windows.Controls.ToolTip tt_btn;

        /// <summary>
        /// WinForms timer driving the blink; its 300 ms interval gives a button 300 ms lit and 300
        /// ms transparent.
        /// </summary>
        private System.Windows.Forms.Timer alerting_timer;

        public ColorSettings colorSettings;
        private System.Data.DataTable rights;
        private CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType MyPortType;

        /// <summary>
        /// A null core leaves the core field unchanged. The rows come from the file named by
        /// contactCenterDssFileName, while pbx_dss_parms_list is kept to look up PBX states by
        /// device number.
        /// </summary>
        public DssPanel(System.Collections.Generic.List<string[]> pbx_dss_parms_list, string myExt, string pbxModel, CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType myPortType, System.Data.DataTable rights, string contactCenterDssFileName = "dss_cfg.xml", Core.Core core = null)
        {
            if (core != null)
            {
                this.core = core;
            }
            MyPortType = myPortType;
            this.rights = rights;
            fileName = contactCenterDssFileName;
            this.pbxModel = pbxModel;
            this.myExt = myExt;
            // dss_cfg supplies both colors and slots; each slot is a five-string array of index,
            // device number, type, state and name, as DSS_block_ini fills it.
            dss_cfg = new DSS_Config(contactCenterDssFileName);
            colorSettings = dss_cfg.colorSettings;
            dss_parms_list = dss_cfg.Start();
            this.pbx_dss_parms_list = pbx_dss_parms_list;

            // Must run before tbAddDss and DSS_MainGrid are used, since those come from the XAML
            // markup.
            InitializeComponent();

            rect = new System.Windows.Controls.Button();
            rect.Width = 0;
            rect.Height = 10;
            rect.Focusable = true;
            
            tbAddDss.Children.Add(rect);
            SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            DSS_MainGrid.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            //Context menu
            dscm = new DssContMenu(dss_parms_list, pbx_dss_parms_list, this);
            tt_dn = new System.Windows.Controls.ToolTip();
            tt_dn.Content = "Press Mouse Right Button to edit.";

            tt_name = new System.Windows.Controls.ToolTip();
            tt_name.Content = "Double click to edit.";

            tt_btn = new System.Windows.Controls.ToolTip();

            // Only whole blocks of ten are built: 23 saved slots give 2 blocks. An empty list
            // builds none and leaves dss_block_nr at -1.
            int row_count = 0;
            if (dss_parms_list.Count != 0)
                row_count = dss_parms_list.Count / 10;

            for (int i = 0; i < row_count; i++)
                DSS_block_ini(i);

            alerting_timer = new System.Windows.Forms.Timer();
            alerting_timer.Tick += new System.EventHandler(alerting_Tick);
            alerting_timer.Interval = 300;
            alerting_timer.Enabled = true;
            alerting_timer.Start();

            Closing += new System.ComponentModel.CancelEventHandler(DSSPanel_Closing);
            // Restores the last forced-close position when the position file exists.
            SetDssPanelPosition();
            new LaNet.FORMS.TopmostSetter(this);
        }

        /// <summary>
        /// Cancelling the close and hiding keeps the window object alive, so later calls to it
        /// still work.
        /// </summary>
        public void DSSPanel_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!forceClose)
            {
                e.Cancel = true;
                this.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                // Only a forced close saves Left and Top to dss_xy.xml, the file
                // SetDssPanelPosition reads when the next panel is built.
                LaNet.FORMS.FormPosition position = new LaNet.FORMS.FormPosition() { X_position = Left, Y_position = Top };
                LaNet.Serialization.ObjectToXmlSerialization.SerializeObjSettings("dss_xy.xml", position);
            }
        }

        /// <summary>
        /// Block n takes grid columns 5n to 5n+4 and slots 10n to 10n+9. Column 5n is a 2-px spacer
        /// holding the separator, followed by slot number, device number, name and button; block 1,
        /// for example, puts its buttons in column 9. Blocks must be built in order 0, 1, 2, …
        /// because column definitions, DevStates and dcsList are appended, not placed by index.
        /// </summary>
        private void DSS_block_ini(int _dss_block_nr)
        {
            System.Windows.GridLengthConverter gl_converter = new System.Windows.GridLengthConverter();
            colDef = new System.Windows.Controls.ColumnDefinition();
            colDef.Width = (System.Windows.GridLength)gl_converter.ConvertFromString("2");
            DSS_MainGrid.ColumnDefinitions.Add(colDef);

            // Block 0 gets no separator, so the first block has nothing to its left.
            if (_dss_block_nr != 0)
            {
                sep_r = new System.Windows.Shapes.Rectangle();
                // Takes the field's value before it is updated at the end of this method, which is
                // the previous block number when blocks are added in order;
                // btnDeleteDssBlock_Click finds separators by dss_block_nr - 1.
                sep_r.Tag = dss_block_nr;
                sep_r.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                sep_r.Fill = System.Windows.Media.Brushes.SaddleBrown;
                sep_r.Stretch = System.Windows.Media.Stretch.Fill;

                System.Windows.Controls.Grid.SetColumn(sep_r, _dss_block_nr * 5);
                System.Windows.Controls.Grid.SetRow(sep_r, 0);
                // The separator spans all ten slot rows of its block.
                System.Windows.Controls.Grid.SetRowSpan(sep_r, 10);
                DSS_MainGrid.Children.Add(sep_r);
            }

            colDef = new System.Windows.Controls.ColumnDefinition();
            colDef.Width = (System.Windows.GridLength)gl_converter.ConvertFromString("34");
            DSS_MainGrid.ColumnDefinitions.Add(colDef);

            colDef = new System.Windows.Controls.ColumnDefinition();
            colDef.Width = (System.Windows.GridLength)gl_converter.ConvertFromString("48");
            DSS_MainGrid.ColumnDefinitions.Add(colDef);

            colDef = new System.Windows.Controls.ColumnDefinition();
            colDef.MinWidth = 120;
            colDef.MaxWidth = 160;
            DSS_MainGrid.ColumnDefinitions.Add(colDef);

            colDef = new System.Windows.Controls.ColumnDefinition();
            colDef.MinWidth = 40;
            DSS_MainGrid.ColumnDefinitions.Add(colDef);

            for (int i = 0; i < 10; i++)
            {
                // Rows are created only with block 0 and shared by every later block; deleting the
                // last block clears them so the next block 0 recreates them.
                if (_dss_block_nr == 0)
                {
                    rowDef = new System.Windows.Controls.RowDefinition();
                    rowDef.MaxHeight = 40;
                    rowDef.Height = new System.Windows.GridLength(38, System.Windows.GridUnitType.Pixel);
                    DSS_MainGrid.RowDefinitions.Add(rowDef);
                }

                // A missing slot is appended blank with its index in field 0. For example,
                // building block 1 over a 10-slot list adds slots 10 to 19.
                if (dss_parms_list.Count <= _dss_block_nr * 10 + i)
                    dss_parms_list.Add(new string[] { (_dss_block_nr * 10 + i).ToString(), "", "", "", "" });
                // cur_tag is a shared buffer; the device label and name box below each get their
                // own copy in Tag, so changing one Tag leaves the other unchanged.
                System.Array.Copy(dss_parms_list[_dss_block_nr * 10 + i], cur_tag, 5);

                btn_dss = new System.Windows.Controls.Button();
                // The button's Tag is the integer slot index, which handlers use to find the
                // button and the matching DevStates and dcsList entries.
                btn_dss.Tag = _dss_block_nr * 10 + i;
                btn_dss.Focusable = false;
                btn_dss.Background = System.Windows.Media.Brushes.Green;
                btn_dss.Height = 12;
                btn_dss.Width = 28;
                btn_dss.FontSize = 6;
                btn_dss.ContextMenu = dscm.DSSContMenu;
                DSS_MainGrid.Children.Add(btn_dss);

                dss_nr = new System.Windows.Controls.Label();
                dss_nr.Name = "DssNr";
                dss_nr.BorderBrush = System.Windows.Media.Brushes.Transparent;
                // The slot-number label ignores the mouse, so clicks reach the control beneath it.
                dss_nr.IsHitTestVisible = false;
                dss_nr.MaxHeight = 24;
                dss_nr.Height = 24;
                dss_nr.MaxWidth = 24;
                dss_nr.Content = (_dss_block_nr * 10 + i).ToString();
                dss_nr.Margin = new System.Windows.Thickness(0, 0, 10, 0);
                dss_nr.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                DSS_MainGrid.Children.Add(dss_nr);

                dss_dn = new System.Windows.Controls.Label();
                dss_dn.Name = "DssDN";
                dss_dn.Background = System.Windows.Media.Brushes.LightCyan;
                dss_dn.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                dss_dn.MaxHeight = 24;
                dss_dn.MaxWidth = 48;
                dss_dn.Width = double.NaN;
                dss_dn.Margin = new System.Windows.Thickness(0, 0, 2, 0);
                dss_dn.Tag = new string[5];
                System.Array.Copy(cur_tag, (string[])(dss_dn.Tag), 5);
                dss_dn.Content = dss_parms_list[_dss_block_nr * 10 + i][1] + ":";
                dss_dn.ToolTip = tt_dn;
                dss_dn.ContextMenu = dscm.DSSContMenu;
                DSS_MainGrid.Children.Add(dss_dn);

                // Every new slot starts idle: DevStates holds "canceling", and its call list holds
                // one entry with a null call ID, which DeviceStateReceived fills on the first call
                // event.
                DevStates.Add("canceling");
                DevCallStates dcs = new DevCallStates();
                dcs.devCallStates.Add(new string[] { "canceling", null });
                dcs.device = dss_parms_list[_dss_block_nr * 10 + i][1];
                dcsList.Add(dcs);

                dss_nm = new System.Windows.Controls.TextBox();
                dss_nm.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                dss_nm.Focusable = false;
                dss_nm.BorderBrush = System.Windows.Media.Brushes.Transparent;
                dss_nm.Background = System.Windows.Media.Brushes.Transparent;
                dss_nm.Tag = new string[5];
                System.Array.Copy(cur_tag, (string[])(dss_nm.Tag), 5);
                dss_nm.Height = 20;
                dss_nm.Margin = new System.Windows.Thickness(1);
                dss_nm.ToolTip = tt_name;

                // Runs over the whole list each row, so field 3 holds the PBX state before the
                // button is colored below.
                CheckStates();

                // The type in field 2 picks the base brush. A state of "ous" or "notExists" in
                // field 3 then overrides it because those checks come last. A type matching none
                // of these keeps the green set above.
                if (dss_parms_list[_dss_block_nr * 10 + i][2] == "station") { btn_dss.Background = dss_parms_list[_dss_block_nr * 10 + i][1] == myExt ? colorSettings.myExtIdleBrush : colorSettings.extIdleBrush; }
                if (dss_parms_list[_dss_block_nr * 10 + i][2] == "networkInterface") { btn_dss.Background = colorSettings.coLineBrush; }
                if (dss_parms_list[_dss_block_nr * 10 + i][2] == "group") { btn_dss.Background = colorSettings.groupBrush; }
                if (dss_parms_list[_dss_block_nr * 10 + i][2] == "none" || string.IsNullOrEmpty(dss_parms_list[_dss_block_nr * 10 + i][2])) { btn_dss.Background = colorSettings.noneBrush; }
                if (dss_parms_list[_dss_block_nr * 10 + i][2] == "onetouch") { btn_dss.Background = colorSettings.oneTouchBrush; }
                if (dss_parms_list[_dss_block_nr * 10 + i][2] == "feature") { btn_dss.Background = colorSettings.featureBrush; }

                if (dss_parms_list[_dss_block_nr * 10 + i][3] == "ous") { btn_dss.Background = colorSettings.ousBrush; }
                if (dss_parms_list[_dss_block_nr * 10 + i][3] == "notExists") { btn_dss.Background = colorSettings.notExistsBrush; }

                // Remembers which button is the user's own extension; if the number appears in
                // several slots, the last one wins.
                if (dss_parms_list[_dss_block_nr * 10 + i][1] == myExt)
                    MyExt_btnTag = _dss_block_nr * 10 + i;

                dss_nm.Text = cur_tag[4];

                DSS_MainGrid.Children.Add(dss_nm);

                int col_block = _dss_block_nr * 5;
                System.Windows.Controls.Grid.SetColumn(dss_nr, col_block + 1);
                System.Windows.Controls.Grid.SetRow(dss_nr, i);
                System.Windows.Controls.Grid.SetColumn(dss_dn, col_block + 2);
                System.Windows.Controls.Grid.SetRow(dss_dn, i);
                System.Windows.Controls.Grid.SetColumn(dss_nm, col_block + 3);
                System.Windows.Controls.Grid.SetRow(dss_nm, i);
                System.Windows.Controls.Grid.SetColumn(btn_dss, col_block + 4);
                System.Windows.Controls.Grid.SetRow(btn_dss, i);

                dss_nm.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(dss_nm_DoubleClick);
                btn_dss.Click += new System.Windows.RoutedEventHandler(btn_dss_Click);
            }

            dss_block_nr = _dss_block_nr;
            // Saves the list including any blank slots padded in above.
            dss_cfg.Save(dss_parms_list);
        }

        /// <summary>
        /// Repaints every slot button after colors change. Stations, trunks and groups get their
        /// idle brush when DevStates is "canceling" and the in-use brush otherwise; one-touch and
        /// feature keys keep a fixed brush; "ous" or "notExists" overrides all of these. When no
        /// rule matches a slot's type, the brush from the previous slot carries over.
        /// </summary>
        private void SetUpColors()
        {
            System.Windows.Media.SolidColorBrush color = new System.Windows.Media.SolidColorBrush(new System.Windows.Media.Color());
            foreach (string[] item in dss_parms_list)
            {
                // List IndexOf compares arrays by reference, so it returns this slot's own
                // position.
                int index = dss_parms_list.IndexOf(item);
                if (string.IsNullOrEmpty(item[2]) || item[2].ToUpper() == "NONE")
                    color = DevStates[index] == "canceling" ? colorSettings.noneBrush : colorSettings.noneBrush;
                if (item[2] == "station")
                    color = item[1] == myExt ? DevStates[index] == "canceling" ? colorSettings.myExtIdleBrush : colorSettings.myExtInUseBrush : DevStates[index] == "canceling" ? colorSettings.extIdleBrush : colorSettings.inUseBrush;
                if (item[2] == "networkInterface")
                    color = DevStates[index] == "canceling" ? colorSettings.coLineBrush : colorSettings.inUseBrush;
                if (item[2] == "group")
                    color = DevStates[index] == "canceling" ? colorSettings.groupBrush : colorSettings.inUseBrush;
                if (item[2] == "onetouch")
                    color = colorSettings.oneTouchBrush;
                if (item[2] == "feature")
                    color = colorSettings.featureBrush;
                if (item[3] == "ous")
                    color = colorSettings.ousBrush;
                if (item[3] == "notExists")
                    color = colorSettings.notExistsBrush;

                foreach (var itemChild in DSS_MainGrid.Children)
                {
                    if (itemChild is System.Windows.Controls.Button)
                    {
                        System.Windows.Controls.Button tt = (System.Windows.Controls.Button)itemChild;
                        if ((int)tt.Tag == dss_parms_list.IndexOf(item))
                            tt.Background = color;
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the default position when the file is absent or deserializes to null.
        /// </summary>
        private void SetDssPanelPosition()
        {
            if (System.IO.File.Exists("dss_xy.xml"))
            {
                LaNet.FORMS.FormPosition position = (LaNet.FORMS.FormPosition)LaNet.Serialization.ObjectToXmlSerialization.DeserializeObjSettings("dss_xy.xml", typeof(LaNet.FORMS.FormPosition));
                if (position != null)
                {
                    Left = position.X_position;
                    Top = position.Y_position;
                }
            }
        }

        /// <summary>
        /// For each configured slot, copies field 3 from the first PBX entry with the same device
        /// number. If there is no match, stations, groups and trunks become "notExists", while
        /// one-touch, feature and none slots become "ins". A slot with an empty type is set to
        /// "ins" even when a PBX match was found.
        /// </summary>
        private void CheckStates()
        {
            foreach (string[] item in dss_parms_list)
            {
                bool haveNumber = false;
                foreach (string[] item_ in pbx_dss_parms_list)
                {
                    if (item_[1] == item[1]) //if number is exists so set state
                    {
                        item[3] = pbx_dss_parms_list[pbx_dss_parms_list.IndexOf(item_)][3];
                        haveNumber = true;
                        break;
                    }
                }
                //if number is not exists, State = not exists
                if (haveNumber == false && (item[2].ToLower() == "station" || item[2].ToLower() == "group" || item[2].ToLower() == "networkinterface"))
                    item[3] = "notExists";
                //if other features is not exists so state is normal
                if ((haveNumber == false && (item[2].ToLower() == "onetouch" || item[2].ToLower() == "feature" || item[2].ToLower() == "none")) || item[2] == "")
                    item[3] = "ins";
            }
        }

        /// <summary>
        /// Writes the state to every slot with this device number in both lists. It returns the
        /// position of the last matching slot in dss_parms_list, or -1 when no slot has the device.
        /// </summary>
        private int ChangeStates(string device, string state)
        {
            int index = -1;

            foreach (string[] item_ in dss_parms_list)
            {
                if (item_[1] == device)
                {
                    item_[3] = state;
                    index = dss_parms_list.IndexOf(item_);
                }
            }
            foreach (string[] item_ in pbx_dss_parms_list)
            {
                if (item_[1] == device)
                {
                    item_[3] = state;
                }
            }

            return index;
        }

        /// <summary>
        /// For every slot whose DevStates starts with "alerting", flips its button between the
        /// in-use brush (the own-extension variant for MyExt_btnTag) and transparent. Other buttons
        /// are left as they are.
        /// </summary>
        private void alerting_Tick(object sender, System.EventArgs e)
        {
            flag_blink = !flag_blink;
            int count = DevStates.Count;
            for (int i = 0; i < count; i++)
            {
                if (DevStates[i].StartsWith("alerting"))
                {
                    foreach (var itemChild in DSS_MainGrid.Children)
                    {
                        if (itemChild is System.Windows.Controls.Button)
                        {
                            System.Windows.Controls.Button tt = (System.Windows.Controls.Button)itemChild;
                            // The button is found by its integer Tag equal to the slot index.
                            if ((int)tt.Tag == i)
                            {
                                if (flag_blink)
                                    tt.Background = i == MyExt_btnTag ? colorSettings.myExtInUseBrush : colorSettings.inUseBrush;
                                if (!flag_blink)
                                    tt.Background = System.Windows.Media.Brushes.Transparent;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
