/*
 * Holds the application's configuration as one mutable object, made of mostly public fields with
 * defaults and wrapper properties that assign those fields and raise PropertyChanged only when the
 * new value differs, so bound views refresh without redundant notifications. Writing a field
 * directly skips the notification, while its property gives binding-friendly access to the same
 * storage. The constructor fills in window geometry, empty lists, version text and the customer
 * card settings. Clone returns a copy whose flag array and card settings are separate from the
 * original's. Several members are plain auto-properties that raise no event at all.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LaNet.Utilits;

namespace Core
{
    /// <summary>
    /// Implements ICloneable through Clone and INotifyPropertyChanged through PropertyChanged and
    /// On_PropertyChanged. Each notifying setter compares with != first, so assigning the current
    /// value raises nothing, and for strings that includes assigning null when the field is already
    /// null.
    /// </summary>
    public class Settings : ICloneable, INotifyPropertyChanged
    {
        #region ********************** Другие переменные ********************
        /// <summary>
        /// Initialized by calling EnrDcr.EnrResult once for each new instance, before the
        /// constructor body runs; Clone copies the resulting reference and does not call it again.
        /// </summary>
        public string psw = EnrDcr.EnrResult("password");
        public string psw_name = string.Empty;
        public string locale = "en";
        /// <summary>
        /// A .NET custom format string: two-digit day and month, four-digit year, then a 24-hour
        /// clock with seconds.
        /// </summary>
        public string tableTimeFormat = "dd-MM-yyyy HH:mm:ss";
        public bool usePg = false;
        public string pg_ip = "127.0.0.1";
        /// <summary>
        /// Has no initializer, so it starts at 0 unless assigned later.
        /// </summary>
        public int pg_port;
        public bool pg_use_public_ip = false;
        public string pg_public_ip = "10.0.1.1";
        public string mainDbName = "Braleriodb", calllsDbName = "calls";
        public string pg_login = "postgres",
                  pg_psw;
        public string db_path, dbNetPath;
        public string work_log = null;
        public bool log_errors_only = true;

        public string login = string.Empty;
        /// <summary>
        /// Wraps the useLastLogin auto-property declared further down. The two names differ only in
        /// case, and only this one notifies, so assigning useLastLogin directly changes the value
        /// silently.
        /// </summary>
        public bool UseLastLogin { get { return useLastLogin; } set { if (value != useLastLogin) { useLastLogin = value; On_PropertyChanged(this, new PropertyChangedEventArgs("UseLastLogin")); } } }
        /// <summary>
        /// -1 marks a dimension as unset; the constructor replaces each -1 with a default, so a new
        /// instance starts at position 152, 64 with size 1190 by 910.
        /// </summary>
        public double loc_x = -1, loc_y = -1, size_w = -1, size_h = -1;
        public string myExt = "222", coAccess = "0";
        public string exts = "", groups = "";

        /// <summary>
        /// Setting "222" on a new instance raises nothing, because the setter compares with the
        /// field first and "222" is already its default.
        /// </summary>
        public string MyExt
        {
            get
            {
                return myExt;
            }
            set
            {
                if (value != myExt)
                {
                    myExt = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("MyExt"));
                }
            }
        }

        public string Groups
        {
            get
            {
                return groups;
            }
            set
            {
                if (value != groups)
                {
                    groups = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("Groups"));
                }
            }
        }

        public string Exts
        {
            get
            {
                return exts;
            }
            set
            {
                if (value != exts)
                {
                    exts = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("Exts"));
                }
            }
        }

        /// <summary>
        /// Its backing field logoutOnExit is declared further down; C# lets a property use a field
        /// declared after it.
        /// </summary>
        public bool LogoutOnExit
        {
            get
            {
                return logoutOnExit;
            }

            set
            {
                if (value != logoutOnExit)
                {
                    logoutOnExit = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("LogoutOnExit"));
                }
            }
        }

        public string allowedGroups = "", allowedExts = "";
        public string svrIP = "192.168.1.4",
                      svrPort = "12001";
        /// <summary>
        /// A new instance has Click false and Dbl_click true; the two flags are independent, and
        /// nothing here keeps them exclusive.
        /// </summary>
        public bool click;
        public bool dbl_click = true;
        public bool sh_int_calls, sh_inc_calls, sh_oug_calls;
        public bool use_log;

        public bool Click
        {
            get
            {
                return click;
            }
            set
            {
                if (value != click)
                {
                    click = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("Click"));
                }
            }
        }

        public bool Dbl_click
        {
            get
            {
                return dbl_click;
            }
            set
            {
                if (value != dbl_click)
                {
                    dbl_click = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("Dbl_click"));
                }
            }
        }
        public bool Sh_int_calls
        {
            get
            {
                return sh_int_calls;
            }
            set
            {
                if (value != sh_int_calls)
                {
                    sh_int_calls = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("Sh_int_calls"));
                }
            }
        }

        public bool Sh_inc_calls
        {
            get
            {
                return sh_inc_calls;
            }
            set
            {
                if (value != sh_inc_calls)
                {
                    sh_inc_calls = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("Sh_inc_calls"));
                }
            }
        }
        public bool Sh_oug_calls
        {
            get
            {
                return sh_oug_calls;
            }
            set
            {
                if (value != sh_oug_calls)
                {
                    sh_oug_calls = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("Sh_oug_calls"));
                }
            }
        }

        /// <summary>
        /// Starts null, so Log_path = "" raises PropertyChanged ("" != null), while Log_path = null
        /// on a new instance does not.
        /// </summary>
        public string log_path = null;

        public string Log_path
        {
            get
            {
                return log_path;
            }
            set
            {
                if (value != log_path)
                {
                    log_path = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("Log_path"));
                }
            }
        }

        public bool Use_log
        {
            get
            {
                return  use_log;
            }
            set
            {
                if (value != use_log)
                {
                    use_log = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("Use_log"));
                }
            }
        }

        public string ext_app_other_param = "";

        public string Ext_app_other_param
        {
            get
            {
                return ext_app_other_param;
            }
            set
            {
                if (value != ext_app_other_param)
                {
                    ext_app_other_param = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("Ext_app_other_param"));
                }
            }
        }

        /// <summary>
        /// Reads use_sound and sound_path, declared further down with false and null as their
        /// starting values.
        /// </summary>
        public bool Use_sound
        {
            get
            {
                return use_sound;
            }

            set
            {
                if (value != use_sound)
                {
                    use_sound = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("Use_sound"));
                }
            }
        }

        public string Sound_path
        {
            get
            {
                return sound_path;
            }
            set
            {
                if (value != sound_path)
                {
                    sound_path = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("Sound_path"));
                }
            }
        }


        public bool UseFade
        {
            get
            {
                return useFade;
            }
            set
            {
                if (value != useFade)
                {
                    useFade = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("UseFade"));
                }
            }
        }

        public int ext_app_on_evt = 0;
        /// <summary>
        /// Decimal != compares numeric value and ignores scale, so setting 1.0m when the field
        /// holds 1m raises nothing and keeps the stored 1m.
        /// </summary>
        public decimal Ext_app_delay
        {
            get
            {
                return ext_app_delay;
            }
            set
            {
                if (value != ext_app_delay)
                {
                    ext_app_delay = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("Ext_app_delay"));
                }
            }
        }
        public decimal showTime = 10;

        /// <summary>
        /// Starts at 80 from the initializer of trnsy below.
        /// </summary>
        public decimal Trnsy
        {
            get
            {
                return trnsy;
            }
            set
            {
                if (value != trnsy)
                {
                    trnsy = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("Trnsy"));
                }
            }
        }





        public decimal ShowTime
        {
            get
            {
                return showTime;
            }

            set
            {
                if (value != showTime)
                {
                    showTime = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("ShowTime"));
                }
            }
        }

        /// <summary>
        /// Initial values for Trnsy and Ext_app_delay. Field initializers all run before the
        /// constructor body, so placing them below the properties changes nothing.
        /// </summary>
        public decimal trnsy = 80, ext_app_delay = 0;

        public bool useFade = true;

        public bool autorun = false;
        public bool logoutOnExit = false;
        public bool othersClose = false;
        public int max_rows = 5;
        public bool ext_app;
        public string ext_app_path;

        public bool Ext_app
        {
            get
            {
                return ext_app;
            }

            set
            {
                if (value != ext_app)
                {
                    ext_app = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("Ext_app"));
                }
            }
        }

        public string Ext_app_path
        {
            get
            {
                return ext_app_path;
            }
            set
            {
                if (value != ext_app_path)
                {
                    ext_app_path = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("Ext_app_path"));
                }
            }
        }

        public bool KeepHidden
        {
            get
            {
                return keepHidden;
            }

            set
            {
                if (value != keepHidden)
                {
                    keepHidden = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("KeepHidden"));
                }
            }
        }

        public bool use_sound=false; public string sound_path = null;
        /// <summary>
        /// Fixed at five slots. The Ext_app_parms setter copies into this same array and never
        /// replaces it, so the length stays five and anyone holding the reference sees later
        /// changes.
        /// </summary>
        public bool[] ext_app_parms = new bool[5];
        /// <summary>
        /// These auto-properties raise no PropertyChanged, and ShowNamesOnly and
        /// ShowNumbersAndNames are separate flags with no link between them here.
        /// </summary>
        public bool ShowNamesOnly { get; set; }
        public bool ShowNumbersAndNames { get; set; }
        public int ServerVersion { get; set; }
        public bool keepHidden=false;
        public bool async=false;
        public bool debug = false, netQuery = false;
        /// <summary>
        /// Stays null until assigned, since the constructor does not create it.
        /// </summary>
        public DataTable Rigths { get; set; }
        public List<string> loginsList { get; set; }
        public string lastLogin { get; set; }
        public string lastIp { get; set; }
        public int lastPort { get; set; }
        public List<string> validIPs { get; set; }
        public List<int> validPorts { get; set; }
        public bool useLastLogin { get; set; }
        public string lastPsw { get; set; }
        public bool[] Ext_app_parms
        {
            get { return ext_app_parms; }
            set
            {
                // SequenceEqual throws ArgumentNullException for a null value. Arrays of different
                // lengths count as different, so passing three elements raises the event even when
                // they match the first three slots.
                if (!ext_app_parms.SequenceEqual(value))
                {
                    // Copies the smaller of the two lengths into the existing array: a
                    // three-element value overwrites slots 0 to 2 and leaves 3 and 4 as they were,
                    // and a seven-element value drops its last two.
                    Array.Copy(value, ext_app_parms, Math.Min(value.Length, ext_app_parms.Length));
                    On_PropertyChanged(this, new PropertyChangedEventArgs("Ext_app_parms"));
                }
            }
        }

        /// <summary>
        /// An int that starts at 0 from the ext_app_on_evt initializer.
        /// </summary>
        public int Ext_app_on_evt
        {
            get
            {
                return ext_app_on_evt;
            }

            set
            {
                if (value != ext_app_on_evt)
                {
                    ext_app_on_evt = value;
                    On_PropertyChanged(this, new PropertyChangedEventArgs("Ext_app_on_evt"));
                }
            }
        }

        /// <summary>
        /// Plain public fields with no property wrappers, so changing them raises no notification.
        /// </summary>
        public int HeartBeatingTime = 30, hotTime = 90, criticalTime = 10, current_calls_rows = 500;

        /// <summary>
        /// The constructor appends the executable's file version to this prefix. If the file has no
        /// version resource, FileVersion is null and the string stays as the bare prefix.
        /// </summary>
        public string appVersion = "SelteRix_";

        public Settings()
        {
            // Reads the version resource of an executable in the application's base directory.
            // GetVersionInfo throws FileNotFoundException when that file is absent, so
            // construction fails there.
            var fvi = FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Bralerio Agent Pro.exe"));
            if (loc_x == -1) loc_x = 152;
            if (loc_y == -1) loc_y = 64;
            if (size_h == -1) size_h = 910;
            if (size_w == -1) size_w = 1190;
            // Goes through the setter: an all-false array equals the initial one, so nothing is
            // copied or raised and the field keeps the array from its initializer.
            Ext_app_parms = new bool[5];
            ext_app_path = string.Empty;
            // The lists start empty rather than null, while Rigths and the string auto-properties
            // such as lastLogin and lastPsw stay null.
            loginsList = new List<string>();
            validIPs = new List<string>();
            validPorts = new List<int>();
            this.appVersion += fvi.FileVersion;
            // Each instance gets its own CustomerCardSettings, and Clone needs this to be
            // non-null.
            this.CustomerCardSetts = new CustomerCardSettings();
            ShowUndefinedPhonesInStationsList = false;
            OrderOfParameters = true;
        }

        #endregion

        /// <summary>
        /// MemberwiseClone makes a shallow copy; ext_app_parms and CustomerCardSetts are copied on
        /// their own. The copy shares the lists and Rigths with the original, so changing an element
        /// through one shows in the other. The PropertyChanged delegate is copied too, so setters on
        /// the copy notify the original's subscribers.
        /// </summary>
        public object Clone()
        {
            Settings t = (Settings)this.MemberwiseClone();
            // Without this the copy would share the array, and since the Ext_app_parms setter
            // writes into the array in place, a change made through one object would show in the
            // other.
            t.ext_app_parms = (bool[])ext_app_parms.Clone();
            // Throws NullReferenceException if CustomerCardSetts was set to null after
            // construction.
            t.CustomerCardSetts = CustomerCardSetts.Clone();
            return t;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given sender and args; the parameter named propertyName
        /// is actually the whole args object. Each notifying setter here passes this and a new args
        /// object carrying its own property name. Being virtual, it lets a subclass intercept
        /// notifications.
        /// </summary>
        public virtual void On_PropertyChanged(object sender, PropertyChangedEventArgs propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(sender, propertyName);
        }
        /// <summary>
        /// Plain auto-properties without notification; the constructor sets the first to false and
        /// OrderOfParameters to true.
        /// </summary>
        public bool ShowUndefinedPhonesInStationsList { get; set; }
        public bool OrderOfParameters { get; set; }
        public CustomerCardSettings CustomerCardSetts { get; set; }
    }
}
