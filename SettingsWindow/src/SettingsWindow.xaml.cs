/*
 * Lets the user edit a copy of the application's settings in a WPF window and, on Apply, check the
 * monitored groups and extensions before handing the copy back to Core. The constructor clones
 * core.settings into the settings field, fills the show-mode combo, and binds most controls to
 * that copy, with two text boxes enabled according to Core.Core.rights. The file buttons write
 * chosen paths into the copy, and Close drops it. Apply runs CheckDeviceExists, CheckAllowedExts
 * and CheckAllowedGroups in that order, then maps the combo choice onto two flags. It then clones
 * the copy into core.settings, saves it, closes the window and raises UserChangedSettingsEvent.
 */
using Core;
using LaNet.FORMS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace SettingsWindow
{
    /// <summary>
    /// Parameterless callback type for UserChangedSettingsEvent, so handlers get no values and have
    /// to read any new settings from Core.
    /// </summary>
    public delegate void UserChangedSettings();

    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Shared application core; its settings are read when the window opens and replaced by a
        /// clone of the working copy on Apply.
        /// </summary>
        Core.Core core;
        /// <summary>
        /// Working copy that every binding in SetUpBindings uses as its source; edits land here and
        /// reach core only through btnApply_Click.
        /// </summary>
        Settings settings { get; set; }
        /// <summary>
        /// Three localized labels whose positions 0, 1 and 2 are the indexes SetupShowModes selects
        /// and btnApply_Click maps back onto ShowNamesOnly and ShowNumbersAndNames.
        /// </summary>
        List<string> ShowModes { get; set; }

        public SettingsWindow(Core.Core core)
        {
            this.core = core;
            settings = new Settings();
            // Cloning keeps control edits off core.settings, so closing without Apply discards
            // them.
            settings = (Settings)core.settings.Clone();
            // Must run before SetupShowModes and SetUpBindings, which use the controls it creates.
            InitializeComponent();
            SetupShowModes();
            // Both event combos list the call events by index, as CallEventsToRunCard numbers them.
            cmbOnEvent.ItemsSource = cmbRunCardOnEvent.ItemsSource = Enum.GetNames(typeof(CallEventsToRunCard));
            SetUpBindings();
            new TopmostSetter(this);
        }

        /// <summary>
        /// Fills cmbxShowNames and selects the entry that matches the copy's two display flags.
        /// </summary>
        void SetupShowModes()
        {
            ShowModes = new List<string>()
            {
                Application.Current.FindResource("showNamesOnly").ToString(),
                Application.Current.FindResource("showPhonesOnly").ToString(),
                Application.Current.FindResource("showPhonesNames").ToString()
            };
            cmbxShowNames.ItemsSource = ShowModes;
            if (settings.ShowNamesOnly)
            {
                cmbxShowNames.SelectedIndex = 0;
            }
            // Tested after the names-only check so it overrides it: ShowNumbersAndNames true gives
            // index 2 whatever ShowNamesOnly is, both false give 1, and names-only alone gives 0.
            // Apply writes 0, 1 and 2 back as (true, false), (false, false) and (true, true), so a
            // round trip keeps the selection.
            if (settings.ShowNumbersAndNames)
            {
                cmbxShowNames.SelectedIndex = 2;
            }
            else if (!settings.ShowNamesOnly)
            {
                cmbxShowNames.SelectedIndex = 1;
            }

        }

        /// <summary>
        /// Binds controls to properties of the working copy by name; a misspelt path does not
        /// throw, and the control just stays unbound. Most bindings leave Mode at the property
        /// default, which is two-way for TextBox.Text, CheckBox.IsChecked and
        /// ComboBox.SelectedIndex. Text boxes push their text to settings when they lose focus.
        /// </summary>
        void SetUpBindings()
        {
            Binding bind_MyExt = new Binding();
            bind_MyExt.Path = new PropertyPath("MyExt");
            bind_MyExt.Source = settings;
            tbxMyExt.SetBinding(TextBox.TextProperty, bind_MyExt);

            Binding bind_Groups = new Binding();
            bind_Groups.Path = new PropertyPath("Groups");
            bind_Groups.Source = settings;
            tbxGroups.SetBinding(TextBox.TextProperty, bind_Groups);
            Binding bind_rights_Group = new Binding();
            bind_rights_Group.Path = new PropertyPath("editmonitoredgroups");
            bind_rights_Group.Source = Core.Core.rights;
            // IsEnabled follows the editmonitoredgroups flag of the static rights object, so
            // without that right the groups box is shown but cannot be edited; its text is still
            // checked on Apply.
            tbxGroups.SetBinding(TextBox.IsEnabledProperty, bind_rights_Group);

            Binding bind_Exts = new Binding();
            bind_Exts.Path = new PropertyPath("Exts");
            bind_Exts.Source = settings;
            tbxExts.SetBinding(TextBox.TextProperty, bind_Exts);
            Binding bind_rights_Exts = new Binding();
            bind_rights_Exts.Path = new PropertyPath("editmonitoredexts");
            bind_rights_Exts.Source = Core.Core.rights;
            // Same gating for the extensions box, driven by editmonitoredexts.
            tbxExts.SetBinding(TextBox.IsEnabledProperty, bind_rights_Exts);

            // useAutologin
            Binding autcheck = new Binding("UseLastLogin");
            autcheck.Source = settings;
            useAutologin.SetBinding(CheckBox.IsCheckedProperty, autcheck);

            Binding logoutonexit = new Binding("LogoutOnExit");
            logoutonexit.Source = settings;
            logoutOnExit.SetBinding(CheckBox.IsCheckedProperty, logoutonexit);

            Binding bind_Trnsy = new Binding("Trnsy");
            bind_Trnsy.Mode = BindingMode.TwoWay;
            bind_Trnsy.Source = settings;
            // Set to two-way explicitly so changes in the up-down reach Trnsy; ShowTime below is
            // bound the same way.
            wndTrcyUpDown.SetBinding(Xceed.Wpf.Toolkit.DecimalUpDown.ValueProperty, bind_Trnsy);

            Binding bind_UseFade = new Binding();
            bind_UseFade.Path = new PropertyPath("UseFade");
            bind_UseFade.Source = settings;
            chbxUseFade.SetBinding(CheckBox.IsCheckedProperty, bind_UseFade);

            Binding bind_byClick = new Binding();
            bind_byClick.Path = new PropertyPath("Click");
            bind_byClick.Source = settings;
            chbxCloseByClick.SetBinding(CheckBox.IsCheckedProperty, bind_byClick);

            Binding bind_byDblClick = new Binding();
            bind_byDblClick.Path = new PropertyPath("Dbl_click");
            bind_byDblClick.Source = settings;
            chbxCloseByDoubleClick.SetBinding(CheckBox.IsCheckedProperty, bind_byDblClick);

            Binding bind_showInt = new Binding();
            bind_showInt.Path = new PropertyPath("Sh_int_calls");
            bind_showInt.Source = settings;
            chbxShowInternal.SetBinding(CheckBox.IsCheckedProperty, bind_showInt);

            Binding bind_showInc = new Binding();
            bind_showInc.Path = new PropertyPath("Sh_inc_calls");
            bind_showInc.Source = settings;
            chbxShowIncoming.SetBinding(CheckBox.IsCheckedProperty, bind_showInc);

            Binding bind_showOug = new Binding();
            bind_showOug.Path = new PropertyPath("Sh_oug_calls");
            bind_showOug.Source = settings;
            chbxShowOutgoing.SetBinding(CheckBox.IsCheckedProperty, bind_showOug);

            Binding bind_showTime = new Binding("ShowTime");
            bind_showTime.Mode = BindingMode.TwoWay;
            bind_showTime.Source = settings;
            showTimeUpDown.SetBinding(Xceed.Wpf.Toolkit.DecimalUpDown.ValueProperty, bind_showTime);

            Binding bind_callslog = new Binding();
            bind_callslog.Path = new PropertyPath("Use_log");
            bind_callslog.Source = settings;
            chbxUseCallsLog.SetBinding(CheckBox.IsCheckedProperty, bind_callslog);

            Binding bind_logpath = new Binding();
            bind_logpath.Path = new PropertyPath("Log_path");
            bind_logpath.Source = settings;
            tbxCallLogFile.SetBinding(TextBox.TextProperty, bind_logpath);



            Binding bind_sound = new Binding();
            bind_sound.Path = new PropertyPath("Use_sound");
            bind_sound.Source = settings;
            chbxUseSound.SetBinding(CheckBox.IsCheckedProperty, bind_sound);

            Binding bind_soundpath = new Binding();
            bind_soundpath.Path = new PropertyPath("Sound_path");
            bind_soundpath.Source = settings;
            tbxSoundFile.SetBinding(TextBox.TextProperty, bind_soundpath);


            Binding bind_extapp = new Binding();
            bind_extapp.Path = new PropertyPath("Ext_app");
            bind_extapp.Source = settings;
            chbxExternalApp.SetBinding(CheckBox.IsCheckedProperty, bind_extapp);

            Binding bind_extpath = new Binding();
            bind_extpath.Path = new PropertyPath("Ext_app_path");
            bind_extpath.Source = settings;
            tbxAppFile.SetBinding(TextBox.TextProperty, bind_extpath);

            Binding bind_appevnt = new Binding();
            bind_appevnt.Path = new PropertyPath("Ext_app_on_evt");
            bind_appevnt.Source = settings;
            // The value stored in Ext_app_on_evt is the combo position, not the event name.
            cmbOnEvent.SetBinding(ComboBox.SelectedIndexProperty, bind_appevnt);

            Binding bind_appdelay = new Binding();
            bind_appdelay.Path = new PropertyPath("Ext_app_delay");
            bind_appdelay.Source = settings;
            startDelayUpDown.SetBinding(Xceed.Wpf.Toolkit.DecimalUpDown.ValueProperty, bind_appdelay);

            Binding bind_otherparam = new Binding();
            bind_otherparam.Path = new PropertyPath("Ext_app_other_param");
            bind_otherparam.Source = settings;
            tbxOtherParam.SetBinding(TextBox.TextProperty, bind_otherparam);

            Binding bind_params = new Binding();
            bind_params.Path = new PropertyPath("Ext_app_parms");
            bind_params.Source = settings;
            Binding bind_caller = new Binding("Ext_app_parms[0]");
            bind_caller.Source = settings;
            // Each of the five check boxes binds to one slot of Ext_app_parms by index: 0
            // chbxCaller, 1 chbxCalle, 2 chbxDDI, 3 chbxCO and 4 chbxUseOtherParam. An index the
            // array does not have leaves that box unbound without an error.
            chbxCaller.SetBinding(CheckBox.IsCheckedProperty, bind_caller);

            Binding bind_calle = new Binding("Ext_app_parms[1]");
            bind_calle.Source = settings;
            chbxCalle.SetBinding(CheckBox.IsCheckedProperty, bind_calle);

            Binding bind_ddi = new Binding("Ext_app_parms[2]");
            bind_ddi.Source = settings;
            chbxDDI.SetBinding(CheckBox.IsCheckedProperty, bind_ddi);

            Binding bind_co = new Binding("Ext_app_parms[3]");
            bind_co.Source = settings;
            chbxCO.SetBinding(CheckBox.IsCheckedProperty, bind_co);

            Binding bind_useotherparam = new Binding("Ext_app_parms[4]");
            bind_useotherparam.Source = settings;
            chbxUseOtherParam.SetBinding(CheckBox.IsCheckedProperty, bind_useotherparam);

            Binding bind_keepHidden = new Binding();
            bind_keepHidden.Path = new PropertyPath("KeepHidden");
            bind_keepHidden.Source = settings;
            chbxKeepHidden.SetBinding(CheckBox.IsCheckedProperty, bind_keepHidden);

            // cards:
            Binding bind_minimalistMode = new Binding();
            // Dotted path into the nested CustomerCardSetts object held by the working copy; the
            // other card bindings below use the same form.
            bind_minimalistMode.Path = new PropertyPath("CustomerCardSetts.MinimalistMode");
            bind_minimalistMode.Source = settings;
            chbxMinimalistMode.SetBinding(CheckBox.IsCheckedProperty, bind_minimalistMode);

            Binding bind_openAtCall = new Binding();
            bind_openAtCall.Path = new PropertyPath("CustomerCardSetts.OpenAtCall");
            bind_openAtCall.Source = settings;
            chbxOpenAtCall.SetBinding(CheckBox.IsCheckedProperty, bind_openAtCall);

            Binding bind_closeAfter = new Binding();
            bind_closeAfter.Path = new PropertyPath("CustomerCardSetts.CloseAfter");
            bind_closeAfter.Source = settings;
            chbxCloseAfter.SetBinding(CheckBox.IsCheckedProperty, bind_closeAfter);

            Binding bind_closeInterval = new Binding();
            bind_closeInterval.Path = new PropertyPath("CustomerCardSetts.CloseInterval");
            bind_closeInterval.Source = settings;
            upDownCloseTime.SetBinding(Xceed.Wpf.Toolkit.DecimalUpDown.ValueProperty, bind_closeInterval);

            Binding bind_runCardOnEvt = new Binding();
            bind_runCardOnEvt.Path = new PropertyPath("CustomerCardSetts.RunCardOnEvt");
            bind_runCardOnEvt.Source = settings;
            // As with cmbOnEvent, the run-card event is stored as the combo position.
            cmbRunCardOnEvent.SetBinding(ComboBox.SelectedIndexProperty, bind_runCardOnEvt);

            Binding bind_getDataFromWebServer = new Binding();
            bind_getDataFromWebServer.Path = new PropertyPath("CustomerCardSetts.GetDataFromWebServer");
            bind_getDataFromWebServer.Source = settings;
            chbxGetDataFromWebServer.SetBinding(CheckBox.IsCheckedProperty, bind_getDataFromWebServer);

            Binding bind_runOnCallFromSipIVR = new Binding();
            bind_runOnCallFromSipIVR.Path = new PropertyPath("CustomerCardSetts.RunOnCallFromSipIVR");
            bind_runOnCallFromSipIVR.Source = settings;
            chbxRunOnSipIVR.SetBinding(CheckBox.IsCheckedProperty, bind_runOnCallFromSipIVR);


            Binding bind_showUndefinedPhones = new Binding();
            bind_showUndefinedPhones.Path = new PropertyPath("ShowUndefinedPhonesInStationsList");
            bind_showUndefinedPhones.Source = settings;
            chbxShowInsOnly.SetBinding(CheckBox.IsCheckedProperty, bind_showUndefinedPhones);

            Binding bind_orderOfParms = new Binding();
            bind_orderOfParms.Path = new PropertyPath("OrderOfParameters");
            bind_orderOfParms.Source = settings;
            // Only rbtPhoneName is bound. rbtNamePhone is set once from the inverse of
            // OrderOfParameters and has no binding, so checking it changes settings only if that
            // also unchecks rbtPhoneName.
            rbtPhoneName.SetBinding(RadioButton.IsCheckedProperty, bind_orderOfParms);
            rbtNamePhone.IsChecked = !settings.OrderOfParameters;
        }

        /// <summary>
        /// Lets the user pick a call log file; the path goes into the copy and is kept only if
        /// Apply follows.
        /// </summary>
        private void btnCallLogFile_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*"; // Filter files by extension

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results 
            if (result == true)
            {
                settings.Log_path = dlg.FileName;
                // Both the bound Log_path and the log_path member get the path; a cancelled dialog
                // leaves both as they were.
                settings.log_path = dlg.FileName;
            }
        }

        private void btnSoundFile_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Wav files (*.wav)|*.wav|All files (*.*)|*.*"; // Filter files by extension

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results 
            if (result == true)
            {
                settings.Sound_path = dlg.FileName;
                // As for the log file, both Sound_path and sound_path get the chosen path.
                settings.sound_path = dlg.FileName;
            }
        }

        private void btnAppFile_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Exe files (*.exe)|*.exe|All files (*.*)|*.*"; // Filter files by extension

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results 
            if (result == true)
            {
                settings.Ext_app_path = dlg.FileName;
                // Both Ext_app_path and ext_app_path get the chosen executable path.
                settings.ext_app_path = dlg.FileName;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes without copying the working copy back and without raising
            // UserChangedSettingsEvent, so every edit made since the window opened is dropped.
            this.Close();
        }

        /// <summary>
        /// Stops at the first failed check with a message and leaves the window open so the user
        /// can correct the entry.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Device existence is checked before the allow-lists, so an unknown number is reported
            // even when it is also not allowed.
            string missingDevice = CheckDeviceExists();
            if (!String.IsNullOrEmpty(missingDevice))
            {
                // The allowed extensions follow on their own line, as in the messages below.
                MessageBox.Show("Device " + missingDevice + " doesn't exists!" + "\r\n" + core.settings.allowedExts, Application.Current.FindResource("CHECKALLOWED").ToString());
                return;
            }
            else if (!CheckAllowedExts())
            {
                // The allowed list is appended after a line break so the user sees which values
                // would pass.
                MessageBox.Show(Application.Current.FindResource("notAllowedExts").ToString() + "\r\n" + core.settings.allowedExts, Application.Current.FindResource("CHECKALLOWED").ToString());
                return;
            }
            else if (!CheckAllowedGroups())
            {
                MessageBox.Show(Application.Current.FindResource("notAllowedGroups").ToString() + "\r\n" + core.settings.allowedGroups, Application.Current.FindResource("CHECKALLOWED").ToString());
                return;
            }
            // Index -1 (nothing selected) leaves both display flags as they were in the copy.
            if (cmbxShowNames.SelectedIndex != -1)
            {
                switch (cmbxShowNames.SelectedIndex)
                {
                    case 0:
                        settings.ShowNamesOnly = true;
                        settings.ShowNumbersAndNames = false;
                        break;
                    case 1:
                        settings.ShowNamesOnly = false;
                        settings.ShowNumbersAndNames = false;
                        break;
                    case 2:
                        settings.ShowNamesOnly = true;
                        settings.ShowNumbersAndNames = true;
                        break;
                }
            }
            // Core gets its own clone, so later edits to this window's copy cannot reach it;
            // SaveSettings then works on the new object.
            core.settings = (Settings)settings.Clone();
            core.SaveSettings();
            // The event fires after the window is closed and after core.settings has been replaced
            // and saved, so handlers see the new values.
            this.Close();
            On_UserChangedSettings();
        }

        /// <summary>
        /// True when the box is empty, when no allow-list is configured, or when every entry is in
        /// the list. Entries are split on , ; . and :, the allow-list on : only, and compared as
        /// exact strings. For example '101,102' against '101:102:103' passes, '101;104' fails on
        /// 104, and '101, 102' fails because ' 102' keeps its space.
        /// </summary>
        bool CheckAllowedExts()
        {
            if (String.IsNullOrEmpty(tbxExts.Text)) return true;
            if (String.IsNullOrEmpty(core.settings.allowedExts)) return true;
            // else
            string[] src = tbxExts.Text.Replace(",",":").Replace(";",":").Replace(".",":").Split(':');
            string[] dest = core.settings.allowedExts.Split(':');
            for (int i = 0; i < src.Length; i++)
            {
                if (!dest.Contains(src[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// Same test as CheckAllowedExts, applied to the groups box and
        /// core.settings.allowedGroups.
        /// </summary>
        bool CheckAllowedGroups()
        {
            if (String.IsNullOrEmpty(tbxGroups.Text)) return true;
            if (String.IsNullOrEmpty(core.settings.allowedGroups)) return true;
            // else
            string[] src = tbxGroups.Text.Replace(",", ":").Replace(";", ":").Replace(".", ":").Split(':');
            string[] dest = core.settings.allowedGroups.Split(':');
            for (int i = 0; i < src.Length; i++)
            {
                if (!dest.Contains(src[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first entry from the groups and extensions boxes that has no match in the
        /// second field of any Core.Core.pbx_dss_parms_list row, or an empty string when every
        /// entry matches. Both boxes are joined with ':' and then split on ',', ';', '.' and ':';
        /// empty entries, such as those of an empty box, are skipped.
        /// </summary>
        string CheckDeviceExists()
        {
            bool flag = false;
            string reterr = "";
            // For example, groups '' and extensions '101,102' give ':101,102', then ['101',
            // '102']; if no row has '102' as its second field, '102' is returned.
            foreach (string ext in (tbxGroups.Text + ":" + tbxExts.Text).Replace(",", ":").Replace(";", ":").Replace(".", ":").Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries))
            {
                flag = false;
                reterr = ext;
                // Linear scan of every row for each entry, comparing the row's second field
                // exactly, so case and spaces must match.
                foreach (string[] item in Core.Core.pbx_dss_parms_list)
                {
                    if (item[1] == ext)
                    {
                        flag = true;
                        break;
                    }
                }
                // Returning at the first miss means each Apply reports only one missing device.
                if (!flag)
                {
                    return ext;
                }
            }
            // Reaching this point means every entry matched, or there was no entry; in the
            // latter case reterr is still empty.
            if (flag)
            {
                return string.Empty;
            }
            else
            {
                return reterr;
            }
        }

        /// <summary>
        /// function to transfer new settings to main class.
        /// without this function Save button immediately hide the window and set proper settings to main form.
        /// </summary>
        public event UserChangedSettings UserChangedSettingsEvent;

        /// <summary>
        /// Raises UserChangedSettingsEvent when it has subscribers; btnApply_Click is its only
        /// caller here.
        /// </summary>
        protected virtual void On_UserChangedSettings()
        {
            if (UserChangedSettingsEvent != null)
                UserChangedSettingsEvent();
        }
    }
}
