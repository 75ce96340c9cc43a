/*
 * Shows a call report (outgoing, incoming, or lost and not served calls) for a group or agent over
 * a time interval in a WPF DataGrid, and acts on the selected row. The constructor and RefreshUI
 * query PostgreSQL into dtPrimary, clone its schema into dtResult, fill dtResult through
 * DT_Helpers.FormatFillDataTable with colWidths, and then SetupUI binds dtResult to the grid and
 * fills the header labels. Selecting a row puts its id and phone numbers into button Tags and menu
 * headers, which the callback, mark, comment, contact, SMS and customer card handlers read back
 * later. Filtering arrives through a static MenuItemHelpers event that refills dtResult from
 * dtPrimary. Column widths travel through colWidths and a "<grid name>.cws" file on load, refresh,
 * filter and close.
 */
using CallView.FORMS.CustomerCard;
using CallView.FORMS.SMS;
using Core;
using Npgsql;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using CallView.FORMS.TablesForm.V6;
using Core.PG.V6;

namespace CallView.FORMS.TablesForm.V6
{
    /// <summary>
    /// Логика взаимодействия для TableV6Form.xaml
    /// </summary>
    public partial class TableV6Form : Window
    {
        #region Fields
        Binding colorBinding = new Binding();
        /// <summary>
        /// Column width list shared by FormatFillDataTable and ParametersHelpers; saving before a
        /// rebuild and reapplying after it keeps user-set widths across refreshes and filters.
        /// </summary>
        List<string> colWidths = new List<string>();
        DivertTypesDictionary ddic = new DivertTypesDictionary();
        public Core.Core core { get; set; }

        #endregion

        #region Vars

        /// <summary>
        /// Default only: the constructor replaces it with core.settings.tableTimeFormat before any
        /// label is formatted.
        /// </summary>
        public string timeFormat = "yyyy-MM-dd HH:mm:ss";
        public int indexOfEvaluationColumn = -1;

        /// <summary>
        /// Window title, looked up as an application resource keyed by the report enum's name.
        /// </summary>
        private String titleFirstPart;
        

        /// <summary>
        /// Group device passed by the caller; used as-is for lost calls and shown in lblGroupDN.
        /// </summary>
        private string group;
        /// <summary>
        /// Quoted, comma-separated list built from core.settings.groups; it is empty when that
        /// setting is null.
        /// </summary>
        private string groups;
        private string agent;
        /// <summary>
        /// Quoted list of core.settings.myExt followed by core.settings.exts when those are set;
        /// the agent report queries use it instead of the agent parameter.
        /// </summary>
        private string agents;
        /// <summary>
        /// Table bound to the grid. Search marks rows deleted in it, and the filter handler clears
        /// and refills it.
        /// </summary>
        private DataTable dtResult;
        /// <summary>
        /// Unfiltered query result; the filter handler always starts from this table, so filters
        /// replace one another rather than stack.
        /// </summary>
        private DataTable dtPrimary;
        DGW_Helpers dGW_Helpers;

        /// <summary>
        /// Working area of the screen the window is on; the setup methods derive MaxWidth and
        /// MaxHeight from it.
        /// </summary>
        private System.Drawing.Rectangle warea;

        public CallViewForm callView;
        private NpgsqlConnection conn;
        DateTime start;
        DateTime end;
        /// <summary>
        /// Both report kinds are kept so RefreshUI can repeat the same queries. When both are set,
        /// each setup runs, and the group one overwrites dtResult and the title last.
        /// </summary>
        AgentPropsEnum reportType;
        GroupPropsEnum gReportType;


        #endregion


        public TableV6Form(CallViewForm callView, Core.Core core, string group, string agent, DateTime start, DateTime end,
            NpgsqlConnection conn, AgentPropsEnum reportType, GroupPropsEnum gReportType)
        {
            this.conn = conn;
            this.callView = callView;
            this.core = core;

            // групповое устройство + группы-сокращения
            
            this.group = group;

            // устройство агента, похищаемая группа.
            this.agent = agent;
            this.start = start;
            this.end = end;
            this.reportType = reportType;
            this.gReportType = gReportType;

            // Settings hold ':' separated lists, so "100:200" becomes "100,200" before
            // GetQuotedGroups quotes each entry.
            groups = callView.core.settings.groups != null
                         ? Core.PG.Helpers.GetDeviceData.GetQuotedGroups(callView.core.settings.groups.Replace(":", ","))
                         : string.Empty;
            agents = Core.PG.Helpers.GetDeviceData.GetQuotedGroups(callView.core.settings.myExt.Replace(":", ","));
            if (!string.IsNullOrEmpty(callView.core.settings.exts))
            {
                // Extra extensions are appended after a comma so the agent queries see both lists
                // as one.
                agents = agents + "," + Core.PG.Helpers.GetDeviceData.GetQuotedGroups(callView.core.settings.exts.Replace(":", ","));
            }

            timeFormat = core.settings.tableTimeFormat;
            
            // Must run before any named control (lblAgent, reportDataGrid, btnFilter) is touched
            // below.
            InitializeComponent();
            
            lblAgent.Visibility = string.IsNullOrEmpty(agent) ? Visibility.Collapsed : Visibility.Visible;

            // подписка на событие
            core.ClosingCallViewEvent += Core_ClosingSupervisorEvent;
            // The event is static, so it holds this window until Window_Closing unsubscribes it;
            // every open report receives it, and the handler ignores menus that are not its own.
            MenuItemHelpers.FilterArgumentsReadyEvent += MenuItemHelpers_FilterArgumentsReadyEvent;

            

            // The using disposes only the DataTable created here; the setup methods assign a new
            // clone to dtResult, so the table that SetupUI binds is a different instance unless
            // both report types are None.
            using (dtResult = new DataTable())
            {
                // Created before the tables are built, because the grid's AutoGeneratingColumn and
                // LoadingRow handlers delegate to it as soon as a view is bound.
                dGW_Helpers = new DGW_Helpers(reportDataGrid, this);

                // получаем размеры экрана
                warea = WindowsHelper.CurrentScreen(this).WorkingArea;              

                // настраиваем связку выбранных столбцов и отбираем подходящие из общей таблицы
                // затем сохраняем итоговую таблицу в объект 'dtResult'

                if (reportType != AgentPropsEnum.None)
                {
                    // Needs warea already set, since the setup sets the window's maximum size from
                    // it.
                    SetupTableByAgentReportType(group, agent, start, end, conn, reportType);
                }

                if (gReportType != GroupPropsEnum.None)
                {
                    SetupTableByGroupReportType(group, agent, start, end, conn, gReportType);
                }
                

                // Runs after the setups so it binds the final dtResult and titles the window from
                // whichever report kind is set.
                SetupUI(group, agent, start, end, reportType, gReportType);
            }
        }

        private void SetupUI(string group, string agent, DateTime start, DateTime end, AgentPropsEnum reportType, GroupPropsEnum gReportType)
        {
            // Resetting to an empty array first detaches the grid from any earlier view before the
            // new DefaultView is bound.
            reportDataGrid.ItemsSource = new object[] { };
            reportDataGrid.ItemsSource = dtResult.DefaultView;
            // The grid's Name becomes "outgoingCalls", "incomingCalls" or "lostCalls". Handlers
            // compare it with "outgoingCalls" to choose calledDev or callingDev as the remote
            // number, and the .cws width file is named after it.
            reportDataGrid.Name = dtResult.TableName;

            // If both enums are set, the group title is assigned last and wins. FindResource
            // throws when no resource matches the enum name.
            if (reportType != AgentPropsEnum.None)
                titleFirstPart = Application.Current.FindResource(reportType.ToString()).ToString();

            if (gReportType != GroupPropsEnum.None)
                titleFirstPart = Application.Current.FindResource(gReportType.ToString()).ToString();

            Title = titleFirstPart;

            // The device and the quoted group list are joined with no separator.
            lblGroupDN.Content = group + groups;
            lblGroupName.Content = GetFromDN.GetName(group, "group");
            if (!string.IsNullOrEmpty(agent))
            {
                lblAgentDN.Content = agent;

                lblAgentName.Content = GetFromDN.GetName(agent, "station");
            }
            // For example "2024-01-01 00:00:00 --- 2024-01-02 00:00:00" with the default format.
            lblIntervalValue.Content = start.ToString(timeFormat) + " --- " + end.ToString(timeFormat);
        }

        #region Set Tables

        /// <summary>
        /// Agent reports query with the groups and agents fields built in the constructor, not with
        /// the group and agent parameters. Clone copies only the schema, and FormatFillDataTable
        /// copies the rows using colWidths.
        /// </summary>
        private void SetupTableByAgentReportType(string group, string agent, DateTime start, DateTime end,
                                                      NpgsqlConnection conn, AgentPropsEnum reportType)
        {
            switch (reportType)
            {
                case AgentPropsEnum.Outbound:
                    using (dtPrimary = new DataTable())
                    {
                        PG_Agent.GetTableOutCallsByAgent(groups, agents, start, end, conn, ref dtPrimary);                        
                        dtResult = dtPrimary.Clone();
                        dtResult.TableName = "outgoingCalls";                        
                        DT_Helpers.FormatFillDataTable(colWidths, dtPrimary, ref dtResult);
                        
                        // The filter button's Tag carries the table name, and it is set before
                        // SetFilterOptions builds the filter options for this window.
                        btnFilter.Tag = dtResult.TableName;
                        MenuItemHelpers.SetFilterOptions(btnFilter, this);
                    }
                    // Maximum size is the working area minus 10 px in width and 30 px in height; a
                    // 1920×1040 area gives 1910×1010. Outbound also starts at a width of 1020.
                    this.MaxWidth = warea.Width - 10;
                    this.MaxHeight = warea.Height - 30;
                    this.Width = 1020;
                    break;
                case AgentPropsEnum.Inbound:
                    using (dtPrimary = new DataTable())
                    {
                        PG_Global.GetTableAllIncCallsByAgent(groups, agents, start, end, conn, ref dtPrimary);
                        dtResult = dtPrimary.Clone();
                        dtResult.TableName = "incomingCalls";
                        DT_Helpers.FormatFillDataTable(colWidths, dtPrimary, ref dtResult);

                        btnFilter.Tag = dtResult.TableName;
                        MenuItemHelpers.SetFilterOptions(btnFilter, this);
                    }
                    // Only the inbound report makes the filter button visible here; the outbound
                    // case leaves its visibility as set in XAML.
                    btnFilter.Visibility = Visibility.Visible;
                    this.MaxWidth = warea.Width - 10;
                    this.MaxHeight = warea.Height - 30;
                    break;
            }
        }

        /// <summary>
        /// Only GroupPropsEnum.Lost builds a table. Any other value leaves dtResult as it was, so
        /// the grid shows the previous or placeholder table.
        /// </summary>
        private void SetupTableByGroupReportType(string group, string agent, DateTime start, DateTime end,
                                          NpgsqlConnection conn, GroupPropsEnum reportType)
        {
            switch (reportType)
            {
                case GroupPropsEnum.Lost:
                 
                        using (dtPrimary = new DataTable())
                        {
                            PG_Group.GetGroupLostAndNotServed(group, agent, start, end, conn, ref dtPrimary);
                            // Applied to dtPrimary before Clone, so dtResult's schema and rows
                            // come from the modified table.
                            DT_Modifications.SetActiveRingers(dtPrimary, group);
                            dtResult = dtPrimary.Clone();
                            dtResult.TableName = "lostCalls";
                            
                            DT_Helpers.FormatFillDataTable(colWidths, dtPrimary, ref dtResult);

                            btnFilter.Tag = dtResult.TableName;
                            MenuItemHelpers.SetFilterOptions(btnFilter, this);                        
                        }

                    this.MaxWidth = warea.Width - 10;
                    this.MaxHeight = warea.Height - 30;
                    break;
                default:
                    break;
            }
        }


        #endregion

        /// <summary>
        /// Opens a new connection from the settings instead of reusing the conn field, and disposes
        /// it when the rebuild ends. Queries use the current start and end, so a range chosen in
        /// btnChangeTimeRange_Click shows up here.
        /// </summary>
        private void RefreshUI()
        {
                // The finally below restores the cursor even if the query throws.
                Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Empties the grid before querying so the old view is not shown while dtResult is
                // replaced.
                reportDataGrid.ItemsSource = new object[] {};
                using (NpgsqlConnection conn = Core.PG_Query.OpenConnection(core.settings.pg_ip, core.settings.pg_port,
                                                                            core.settings.calllsDbName,
                                                                            core.settings.pg_login, core.settings.pg_psw))
                {
                    if (reportType != AgentPropsEnum.None)
                    {
                        SetupTableByAgentReportType(group, agent, start, end, conn, reportType);
                    }

                    if (gReportType != GroupPropsEnum.None)
                    {
                        SetupTableByGroupReportType(group, agent, start, end, conn, gReportType);
                    }


                    SetupUI(group, agent, start, end, reportType, gReportType);                
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
         }


        #region Events
        /// <summary>
        /// Widths are saved first because RefreshUI rebinds the grid and regenerates its columns;
        /// they are reapplied afterwards from the same list.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // сохраняем параметры столбцов в файл и список
            ParametersHelpers.SaveTableParameters(this, reportDataGrid, colWidths);
            
            // обновляем данные
            RefreshUI();
            
            // восстанавливаем параметры столбцов             
            ParametersHelpers.SetColumnsWidthFromList(this, reportDataGrid, colWidths);
        }

        /// <summary>
        /// The Tag holds the selected row's remote number, set in
        /// reportDataGrid_SelectedCellsChanged; an empty Tag means there is nothing to dial.
        /// </summary>
        private void btnCallBack_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            if (string.IsNullOrEmpty(button.Tag.ToString()))
                return;

            string number;

            if (button.Tag.ToString().Length > 5)
                number = button.Tag.ToString();
            else
                number = button.Tag.ToString();


            // An existing dialer window is restored and reloaded with the number. Otherwise
            // SetUpDialer creates one, which is then kept on top.
            if (callView.dialer != null)
            {
                callView.dialer.WindowState = WindowState.Normal;
                callView.dialer.Reload(callView.core, number, string.Empty);
            }
            else
            {
                callView.SetUpDialer(number);
                callView.dialer.Topmost = true;
            }
        }

        private void btnMarkAsCalledBack_Click(object sender, RoutedEventArgs e)
        {
            // The evaluation menu items are rebuilt each time, before the menu opens.
            MenuItemHelpers.SetEvaluationMenuItems(this);
            OpenButtonContextMenu(sender);

        }

        private void btnContact_Click(object sender, RoutedEventArgs e)
        {
            OpenButtonContextMenu(sender);
        }

        private void btnAssign_Click(object sender, RoutedEventArgs e)
        {
            // Modal dialog for the selected number, which btnAssign.Tag holds.
            AssignBox selectAgentBox = new AssignBox(btnAssign.Tag.ToString(), callView);
            selectAgentBox.ShowDialog();
        }

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            // Widths are saved before the filter menu opens because the filter handler reapplies
            // them from colWidths after rebuilding the table.
            ParametersHelpers.SaveTableParameters(this, reportDataGrid, colWidths);
            OpenButtonContextMenu(sender);
        }

        private void btnCallsColor_Click(object sender, RoutedEventArgs e)
        {
            OpenButtonContextMenu(sender);
        }

        /// <summary>
        /// Only one range window at a time: when callView.strw is already set, the click does
        /// nothing. The window's start and end are copied back whether or not the user cancelled,
        /// and the grid is not reloaded until the next refresh.
        /// </summary>
        private void btnChangeTimeRange_Click(object sender, RoutedEventArgs e)
        {
            if (callView.strw == null)
            {
                callView.strw = new SetTimeRangeWindow(false, core.firstRecordDate, core.settings.tableTimeFormat);
                callView.strw.Topmost = true;
                callView.strw.mShowDialog(start, end, -1, -1);

                if (start != callView.strw.mstatStart)
                    start = callView.strw.mstatStart;

                if (end != callView.strw.mstatEnd)
                    end = callView.strw.mstatEnd;

                // On cancel the window is closed here; in both cases the shared reference is
                // cleared so the next click can open a new one.
                if (callView.strw.cancel == true)
                {
                    callView.strw.Close();
                    callView.strw = null;
                }

                else callView.strw = null;
            }
            else { }

        }

        private void BtnColumnsVisibility_Click(object sender, RoutedEventArgs e)
        {
            OpenButtonContextMenu(sender);
        }

        /// <summary>
        /// RejectChanges first undoes pending changes such as an earlier search's deletions, so
        /// each search starts from the full table and an empty box shows every row. A row survives
        /// if its number column contains the text (case-sensitive) or its contact contains it
        /// ignoring case; "123" keeps callingdev "5551234". ToList runs the whole filter before any
        /// Delete, so an exception such as a missing column deletes nothing.
        /// </summary>
        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            dtResult.RejectChanges();
            if (string.IsNullOrEmpty(txbSearch.Text))
                return;
            try
            {
                dtResult.Rows.Cast<DataRow>()
                            .Where(t => !t[reportDataGrid.Name == "outgoingCalls" ? "calleddev" : "callingdev"].ToString().Contains(txbSearch.Text) && !t["contact"].ToString().ToLower().Contains(txbSearch.Text.ToLower()))
                            .ToList()
                            .ForEach(t => t.Delete());
                
            }
            catch
            {
            }
        }

        /// <summary>
        /// Enter is routed by focus: in the search box it runs the search, in the comment box it
        /// applies the comment.
        /// </summary>
        private void EnterKeyOnSearchTextbox(object sender, ExecutedRoutedEventArgs e)
        {
            if (txbSearch.IsKeyboardFocused || txbSearch.IsFocused)
            {
                BtnSearch_Click(sender, e);
            }

            if (txbxEvaluationComment.IsKeyboardFocused || txbxEvaluationComment.IsFocused)
            {
                ApplyComment_Executed(sender, e);
            }

        }

        /// <summary>
        /// Opens the button's own ContextMenu below it. Senders that are not Buttons, such as the
        /// MenuItems passed from itemMarkAs_Click and itemComment_Click, are ignored.
        /// </summary>
        static void OpenButtonContextMenu(object sender)
        {
            if (sender is Button)
            {
                (sender as Button).ContextMenu.IsEnabled = true;
                (sender as Button).ContextMenu.PlacementTarget = sender as Button;
                (sender as Button).ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                (sender as Button).ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Makes the three coloring items act as a radio group: all are cleared, then the clicked
        /// one is checked.
        /// </summary>
        private void UncheckColorsMenu(object sender)
        {
            coloringMiNotColored.IsChecked = false;
            coloringMiBackground.IsChecked = false;
            coloringMiForeground.IsChecked = false;
            ((MenuItem) sender).IsChecked = true;
        }

        public void itemMarkAs_Click(object sender, RoutedEventArgs e)
        {
            OpenButtonContextMenu(sender);
            
            // The row id from the last selection; Convert.ToInt64 turns a null Tag into 0.
            long id = Convert.ToInt64(btnMarkAsCalledBack.Tag);
            DateTime date = DateTime.Now;
            string comment = string.Empty;
            try
            {
                // The clicked item's Tag is both the resource key for the comment text and the
                // mark value passed below; when no such resource exists the comment stays empty.
                comment = Application.Current.FindResource((e.OriginalSource as MenuItem).Tag.ToString()).ToString();
            }
            catch
            {
            }
            // dtResult is passed by ref, so the call can update or replace the bound table.
            Core.PG_Query.SetLostCallsCalledBackByAgent(ref dtResult, group, core.settings.myExt, (e.OriginalSource as MenuItem).Tag.ToString(), comment, date, id, core);

        }

        private void itemComment_Click(object sender, RoutedEventArgs e)
        {
            OpenButtonContextMenu(sender);
            try
            {
                dpEvaluationComment.Visibility = Visibility.Visible;
                txbxEvaluationComment.Focus();
            }
            catch { }
        }

        private void CommentNewLine_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (txbxEvaluationComment.IsKeyboardFocused || txbxEvaluationComment.IsFocused)
            {
                // Inserts CRLF at the caret and then moves the caret to the end of the text: caret
                // 3 in "abcdef" gives "abc\r\ndef" with the caret at 8.
                int pos = txbxEvaluationComment.CaretIndex;
                txbxEvaluationComment.Text = txbxEvaluationComment.Text.Insert(pos, "\r\n");
                txbxEvaluationComment.CaretIndex = txbxEvaluationComment.Text.Length;
            }

        }

        private void HideCommentTextbox_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            dpEvaluationComment.Visibility = Visibility.Collapsed;
            // Returns focus to the grid so the keyboard shortcuts work again.
            reportDataGrid.Focus();
        }

        private void ApplyComment_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Comments are kept only for reports other than outgoing calls (see OpenCommentTextbox_Executed).
            if (reportDataGrid.Name == "outgoingCalls") return;
            dpEvaluationComment.Visibility = Visibility.Collapsed;
            // With no row selected the Tag is null and -1 is sent as the id.
            long id = btnMarkAsCalledBack.Tag == null ? -1 : Convert.ToInt64(btnMarkAsCalledBack.Tag);
            DateTime date = DateTime.Now;
            
            // No mark value is sent, only a comment; blank text is replaced by the
            // "commentRemoved" resource text.
            Core.PG_Query.SetLostCallsCalledBackByAgent(ref dtResult, group, core.settings.myExt, null, 
                !string.IsNullOrWhiteSpace(txbxEvaluationComment.Text) ? txbxEvaluationComment.Text : Application.Current.FindResource("commentRemoved").ToString(),
                date, id, core);
            reportDataGrid.Focus();
        }

        #region Contacts Event Handlers
        private void miContact0_Click(object sender, RoutedEventArgs e)
        {
            // Both contact items share this call; Actions works out which number to add from the
            // sender.
            Actions.AddToServerPhonesList(this, sender, e);
        }

        private void miContact1_Click(object sender, RoutedEventArgs e)
        {
            Actions.AddToServerPhonesList(this, sender, e);
        }

        private void MiCustomerCard_Click(object sender, RoutedEventArgs e)
        {
            // The Tag holds the selected remote number, set on selection.
            CallView.FORMS.CustomerCard.CustomerCard customerCard = new CallView.FORMS.CustomerCard.CustomerCard(callView.webDataGetter, ((MenuItem)sender).Tag.ToString(), core,0, Guid.Empty, true);
            
            customerCard.Show();
        }
        #endregion

        private void coloringMiNotColored_Click(object sender, RoutedEventArgs e)
        {
            UncheckColorsMenu(sender);

            // The mode is set on Core.CallColors rather than on this window.
            Core.CallColors.Mode = ColorModes.NONE;
        }

        private void coloringMiBackground_Click(object sender, RoutedEventArgs e)
        {
            UncheckColorsMenu(sender);
            Core.CallColors.Mode = ColorModes.BACKGROUND;
        }

        private void coloringMiForeground_Click(object sender, RoutedEventArgs e)
        {
            // Only foreground mode clears the alternating row background; the other modes do not
            // restore it.
            reportDataGrid.AlternatingRowBackground = Brushes.Transparent;
            UncheckColorsMenu(sender);

            Core.CallColors.Mode = ColorModes.FOREGROUND;
        }


        private void miSmsContact0_Click(object sender, RoutedEventArgs e)
        {
            string number = string.Empty;
            if (sender is MenuItem)
            {
                // The number is the last space-separated word of the header built on selection, so
                // "Send SMS 5551234" gives "5551234". A blank number leaves the header ending in a
                // space, the last word is empty, and no window opens.
                number = ((MenuItem)sender).Header.ToString().Split(' ').ToList().Last();
                if (!string.IsNullOrEmpty(number))
                {
                    SmsWindow sms = new SmsWindow(callView, Left, Top, Top, number, null, true);
                    sms.Show();
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The width file is looked up by grid name in the current directory. Without it, the
            // current layout is saved, default widths are taken from dtResult, and they are
            // applied.
            if (File.Exists(reportDataGrid.Name + ".cws"))
            {
                ParametersHelpers.SetColumnsWidthFromList(this, reportDataGrid, colWidths);
            }
            else
            {
                ParametersHelpers.SaveTableParameters(this, reportDataGrid, colWidths);
                ParametersHelpers.PopulateColumnsWidthList(dtResult, colWidths);
                ParametersHelpers.SetColumnsWidthFromList(this, reportDataGrid, colWidths);
            }

        }

        /// <summary>
        /// Teardown order: unsubscribe both events so the static event and the core stop reaching
        /// this window, save widths, unbind and dispose the tables, then drop the grid handlers and
        /// references.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            core.ClosingCallViewEvent -= Core_ClosingSupervisorEvent;
            MenuItemHelpers.FilterArgumentsReadyEvent -= MenuItemHelpers_FilterArgumentsReadyEvent;

            ParametersHelpers.SaveTableParameters(this, reportDataGrid, colWidths);

            reportDataGrid.ItemsSource = null;
            dtPrimary.Dispose();
            dtResult.Dispose();
            reportDataGrid.AutoGeneratingColumn -= reportDataGrid_AutoGeneratingColumn;
            reportDataGrid.SelectedCellsChanged -= reportDataGrid_SelectedCellsChanged;
            reportDataGrid = null;
            conn = null;
            callView = null;           
            core = null;
            dtResult = null;
        }

        private void Window_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Windows shown as topmost lose that once the mouse enters them.
            Topmost = false;
        }

        #region DataGridEvents

        private void reportDataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            dGW_Helpers.reportDataGrid_AutoGeneratingColumn(sender, e);
        }

        private void DataGrid_OnLoadingRow(object sender, DataGridRowEventArgs e)
        {
            dGW_Helpers.DataGrid_OnLoadingRow(sender, e);
        }

        private void reportDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Any exception is swallowed and the buttons keep their previous state. For example,
            // when the selection only shrinks, AddedCells is empty and Last() throws.
            try
            {
                DataGrid dg = (DataGrid) sender;

                if (dg.SelectedItems.Count != 0)
                {
                    
                    btnCallBack.Visibility = Visibility.Visible;
                    // Marking and commenting apply only to incoming and lost calls.
                    btnMarkAsCalledBack.Visibility = dg.Name == "outgoingCalls" ? Visibility.Collapsed : Visibility.Visible;
                    btnAssign.Visibility = Visibility.Visible;
                    // Every value below comes from the row of the last added cell; for outgoing
                    // calls the remote number is calledDev, otherwise it is callingDev.
                    btnMarkAsCalledBack.Tag = Convert.ToInt64(((DataRowView)e.AddedCells.Last().Item).Row["id"]);
                    btnCallBack.Tag =
                        dg.Name == "outgoingCalls"
                            ? ((DataRowView)e.AddedCells.Last().Item).Row["calledDev"].ToString()
                            : ((DataRowView)e.AddedCells.Last().Item).Row["callingDev"].ToString();
                    btnAssign.Tag =
                        dg.Name == "outgoingCalls"
                            ? ((DataRowView)e.AddedCells.Last().Item).Row["calledDev"].ToString()
                            : ((DataRowView)e.AddedCells.Last().Item).Row["callingDev"].ToString();

                    // Both numbers are kept so the contact menu can offer either one.
                    btnContact.Tag = new[]
                    {
                        ((DataRowView) e.AddedCells.Last().Item).Row["callingDev"].ToString(),
                        ((DataRowView) e.AddedCells.Last().Item).Row["calledDev"].ToString()
                    };


                    miContact0.Header = Application.Current.FindResource("addNumber") + ": " +
                                        ((DataRowView) e.AddedCells.Last().Item).Row["callingDev"].ToString() + " " +
                                        Application.Current.FindResource("toCallCenterContacts");
                    miContact1.Header = Application.Current.FindResource("addNumber") + ": " +
                                        ((DataRowView) e.AddedCells.Last().Item).Row["calledDev"].ToString() + " " +
                                        Application.Current.FindResource("toCallCenterContacts");

                    miSmsContact0.Header = Application.Current.FindResource("sendSMS") + " " +
                                           (dg.Name == "outgoingCalls"
                                                ? ((DataRowView) e.AddedCells.Last().Item).Row["calledDev"]
                                                : ((DataRowView) e.AddedCells.Last().Item).Row["callingDev"]);

                    
                    miCustomerCard0.Header = Application.Current.FindResource("OpenCustomerCard") + " " +
                                             (dg.Name == "outgoingCalls"
                                                 ? ((DataRowView) e.AddedCells.Last().Item).Row["calledDev"]
                                                 : ((DataRowView) e.AddedCells.Last().Item).Row["callingDev"]);

                    miCustomerCard0.Tag =
                        dg.Name == "outgoingCalls"
                            ? ((DataRowView) e.AddedCells.Last().Item).Row["calledDev"].ToString()
                            : ((DataRowView) e.AddedCells.Last().Item).Row["callingDev"].ToString();

                    // The SMS button is shown only when core.lcns exists and entry 8 of its Item3
                    // is nonzero; otherwise its visibility is not changed here.
                    if (callView.core.lcns != null && callView.core.lcns.Item3[8].value != 0)
                    {
                        btnSendSMS.Tag = dg.Name == "outgoingCalls"
                                             ? ((DataRowView) e.AddedCells.Last().Item).Row["calledDev"].ToString()
                                             : ((DataRowView) e.AddedCells.Last().Item).Row["callingDev"].ToString();
                        btnSendSMS.Visibility = Visibility.Visible;
                    }
                    btnAssign.Visibility = Visibility.Visible;
                    btnContact.Visibility = Visibility.Visible;

                    // Prefilling the search box means a search narrows the table to the selected
                    // number.
                    txbSearch.Text = dg.Name == "outgoingCalls"
                                         ? ((DataRowView) e.AddedCells.Last().Item).Row["calledDev"].ToString()
                                         : ((DataRowView) e.AddedCells.Last().Item).Row["callingDev"].ToString();

                    // Loads the row's stored evaluation comment so the comment box can edit it;
                    // outgoing rows and rows without a comment get an empty box.
                    if (dg.Name != "outgoingCalls"
                        && ((DataRowView) e.AddedCells.Last().Item).Row["subjectvecallresult"] != DBNull.Value)
                    {
                        txbxEvaluationComment.Text = ((DataRowView) e.AddedCells.Last().Item).Row["subjectvecallresult"].ToString();
                    }
                    else
                    {
                        txbxEvaluationComment.Text = string.Empty;
                    }

                    // The tooltip is built once, on the first selection, with text chosen by the
                    // grid name at that time.
                    if (reportDataGrid.ToolTip == null)
                    {
                        reportDataGrid.ToolTip = new ToolTip
                                                     {
                                                         Content = "[Left Alt + D] - " + Application.Current.FindResource("ttDialNumber") + (dg.Name == "outgoingCalls" ? "" : ",\r\n[Left Alt + C] - " + Application.Current.FindResource("ttAddEvaluationComment"))
                                                     };
                    }
                }
                else
                {
                    // With nothing selected the row-dependent buttons are hidden, though their
                    // Tags keep the last values.
                    btnCallBack.Visibility = Visibility.Hidden;
                    btnMarkAsCalledBack.Visibility = Visibility.Hidden;
                    btnAssign.Visibility = Visibility.Hidden;
                    btnContact.Visibility = Visibility.Hidden;
                    btnSendSMS.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception)
            {
            }
        }


        #endregion

        #region KeyBindings
        private void OpenCommentTextbox_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Alt+C opens the comment box only when a row is selected and the report is not
            // outgoing calls.
            if (reportDataGrid.SelectedItems.Count != 0 && reportDataGrid.Name != "outgoingCalls")
            {
                dpEvaluationComment.Visibility = Visibility.Visible;
                txbxEvaluationComment.Focus();
            }
        }

        private void OpenDialer_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (reportDataGrid.SelectedItems.Count != 0)
            {
                // Alt+D reuses the callback handler with btnCallBack as the sender, because that
                // handler reads the number from its sender's Tag.
                btnCallBack_Click(btnCallBack, null);
            }
        }
        #endregion


        #endregion

        #region Core Event Handlers

        private void Core_ClosingSupervisorEvent()
        {
            // Closing runs Window_Closing, which removes this subscription.
            this.Close();
        }

        private void MenuItemHelpers_FilterArgumentsReadyEvent(CallDomainFilterTypes domainArg, CallResultFilterTypes resultArg, object menu)
        {
            // Every open report hears the static event; only the one whose filter menu was used applies it.
            if (menu != btnFilter.ContextMenu) return;
            // Lost-call reports also carry the group and agent so the filter can use them.
            var fa = new FilterArguments { CallDomainFilterType = domainArg, CallStateFilterType = resultArg };
            if (gReportType == GroupPropsEnum.Lost)
            {
                fa.group = group;
                fa.agent = agent;
            }
            var filter = new Filters(dtPrimary, fa);
            // The filtered copy of dtPrimary for the CallState section refills the cleared
            // dtResult; the grid is then rebound and the widths saved on opening the menu are
            // reapplied.
            dtResult.Clear();
            DT_Helpers.FormatFillDataTable(colWidths,
                filter.ApplyFilter(dtPrimary, FilterSection.CallState).Copy(), ref dtResult);

            SetupUI(group, agent, start, end, reportType, gReportType);
            ParametersHelpers.SetColumnsWidthFromList(this, reportDataGrid, colWidths);

        }

        #endregion

    }
}
