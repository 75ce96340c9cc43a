/*
 * Loads settings from settings.xml in the application folder and merges the translation resource
 * dictionary for the chosen culture. It then shows a ConnectionWindow and, once login succeeds and
 * a PostgreSQL connection can be opened, opens the call view. State is shared through static
 * fields (settings, core, the culture list, the event arguments), so order matters: settings must
 * be loaded before the locale is applied, and the core is wired to the static events only after
 * login. A reconnect from the call view repeats the login with a fresh core, and closing the call
 * view shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Markup;
using Core;
using LaNet.Settings;
using System.Linq;
using CallView;
using System.Globalization;
using LaNet.Utilits;
using System.Windows.Controls;
using Npgsql;


namespace Lorravel
{
    public partial class App : Application
    {
        /// <summary>
        /// Raised by the language setter and again after each successful login; the current core
        /// subscribes in LoginCompleted.
        /// </summary>
        public static event EventHandler EvtLanguageChanged;
        public static event ViewUI_Loaded ViewUI_LoadedEvent;

        private static StreamResourceInfo info;
        private static XamlReader reader;
        private static Uri uri;

        //XML
        public static Core.Settings settings;
        /// <summary>
        /// Replaced at startup, by the login window's core in LoginCompleted, and again in
        /// RestartConnection.
        /// </summary>
        public static Core.Core core;

        //CONNECTIONW
        public ConnectionWindow connectionWindow;

        //LANGUAGE
        public static List<CultureInfo> m_Languages = new List<CultureInfo>();

        //EventArgs
        public static ExtendedEventArgs langEventArg;


        //CALLVIEW
        public CallViewForm callView;

        /// <summary>
        /// The getter reads the current thread's UI culture, so it reflects the culture set on the
        /// thread that assigned it.
        /// </summary>
        public static CultureInfo language
        {
            get
            {
                return Thread.CurrentThread.CurrentUICulture;
            }

            set
            {
                if ((value == null))
                    throw new ArgumentNullException("value");
                // Setting the CultureInfo instance already in use returns early, so no dictionary
                // swap happens and EvtLanguageChanged is not raised. The check is by reference: the
                // first set at startup merges the dictionary even when the system culture has the
                // same name.
                if ((value == Thread.CurrentThread.CurrentUICulture))
                    return;

                Thread.CurrentThread.CurrentUICulture = value;

                // The culture name picks the file: ru-RU gives lang.ru-RU.xaml, ro-RO gives
                // lang.ro-RO.xaml, and any other name, en-US included, gives lang.xaml.
                ResourceDictionary dict = new ResourceDictionary();
                switch (value.Name)
                {
                    case"ru-RU":
                        dict.Source = new Uri(String.Format("pack://application:,,,/TranslationTier;component/Resources/lang.{0}.xaml",
                    value.Name), UriKind.Absolute);
                        break;

                    case "ro-RO":
                        dict.Source = new Uri(String.Format("pack://application:,,,/TranslationTier;component/Resources/lang.{0}.xaml",
                    value.Name), UriKind.Absolute);
                        break;
                    default:
                        dict.Source = new Uri("pack://application:,,,/TranslationTier;component/Resources/lang.xaml",
                UriKind.Absolute);
                        break;
                }

                // Every source begins with the same "Resources/lang." prefix, so this finds
                // whichever translation is merged now. Inserting at the old index keeps its place
                // in merge order, where later dictionaries win on duplicate keys.
                ResourceDictionary oldDict = (from d in Current.Resources.MergedDictionaries
                                              where d.Source != null && d.Source.OriginalString.StartsWith("pack://application:,,,/TranslationTier;component/Resources/lang.")
                                              select d).FirstOrDefault();
                if (oldDict != null)
                {
                    int ind = Current.Resources.MergedDictionaries.IndexOf(oldDict);
                    Current.Resources.MergedDictionaries.Remove(oldDict);
                    Current.Resources.MergedDictionaries.Insert(ind, dict);
                }
                else
                {
                    // On the first set no translation is merged yet, so the dictionary goes at the
                    // end.
                    Current.Resources.MergedDictionaries.Add(dict);
                }

                // Evaluation texts are refreshed for the new culture only once Core has loaded
                // them.
                if (Core.Core.evaluations != null)
                {
                    new UpdateDictionaryForEvaluations(Core.Core.evaluations);

                }


                // When nothing is subscribed the event is skipped, but langEventArg still holds
                // the new culture.
                langEventArg = new ExtendedEventArgs(language);
                if (EvtLanguageChanged != null)
                    EvtLanguageChanged(Current, langEventArg);
            }


        }

        public static List<CultureInfo> Languages { get { return m_Languages; } }

        /// <summary>
        /// The list is cleared and refilled so it holds exactly these three cultures;
        /// Application_LoadCompleted reads them by index 0, 1 and 2, so the order must stay.
        /// </summary>
        public App()
        {


            m_Languages.Clear();
            m_Languages.Add(new CultureInfo("en-US"));
            m_Languages.Add(new CultureInfo("ru-RU"));
            m_Languages.Add(new CultureInfo("ro-RO"));
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {

            settings = new Core.Settings();
            // If the file yields no object, the defaults from new Core.Settings() remain in use.
            CfgManager manager = new CfgManager((AppDomain.CurrentDomain.BaseDirectory) + "settings.xml", settings);
            manager.DeserializeObjSettings();
            if (manager.obj_settings != null)
                settings = (Core.Settings)manager.obj_settings;


            // The language dictionary is merged before any window looks a key up: an auto-login
            // asks for "connectingTo" in the ConnectionWindow constructor, before Loaded.
            Application_LoadCompleted(null, null);
            core = new Core.Core();
            // The two branches differ only in the first argument: UseLastLogin passes true to the
            // window.
            if (settings.UseLastLogin)
            {
                connectionWindow = new ConnectionWindow(true, core);
                connectionWindow.LoginCompletedEvent += LoginCompleted;
                connectionWindow.Show();
            }
            else
            {
                connectionWindow = new ConnectionWindow(false, core);
                connectionWindow.LoginCompletedEvent += LoginCompleted;
                connectionWindow.Show();
            }
        }

        /// <summary>
        /// Maps the two-letter locale to a list index; any other value, null included, matches no
        /// case and leaves the culture unchanged, so no translation is merged.
        /// </summary>
        public static void Application_LoadCompleted(Object sender, RoutedEventArgs e)
        {
            switch (settings.locale)
            {
                case "en":
                    language = m_Languages[0];
                    break;

                case "ru":
                    language = m_Languages[1];
                    break;

                case "ro":
                    language = m_Languages[2];
                    break;

            }
        }

        /// <summary>
        /// Here core is the event argument; the handlers are subscribed from it, while App.core
        /// takes the window's core.
        /// </summary>
        private void LoginCompleted(Core.Core core)
        {
            if (connectionWindow != null)
            {
                if (connectionWindow.core != null)
                {
                    App.core = connectionWindow.core;
                    // RestartConnection takes the previous core's handlers off these static events
                    // before a new login subscribes the new core.
                    ViewUI_LoadedEvent += new ViewUI_Loaded(core.ViewUI_Loaded);
                    EvtLanguageChanged += new EventHandler(core.LanguageChanged);
                    // On a failed check the window closes, but connectionWindow stays assigned, no
                    // call view opens, and the handlers stay subscribed.
                    if (!CheckDB_Connection(core))
                    {
                        MessageBox.Show("NO DB CONNECTION!", "CHECK DB CONNECTION");
                        connectionWindow.Close();
                        return;

                    }
                    RunCallview(settings);
                    connectionWindow.Close();
                    connectionWindow = null;

                    // Raised after the call view exists, so the core and view receive the current
                    // culture; the handler added above makes the event non-null.
                    langEventArg = new ExtendedEventArgs(Thread.CurrentThread.CurrentUICulture);
                    EvtLanguageChanged(Current, langEventArg);
                }
                else
                {
                    // A login that ends without a core just closes and drops the window; any
                    // exception from Close is swallowed.
                    try
                    {
                        connectionWindow.Close();
                        connectionWindow = null;
                    }
                    catch
                    {
                    }
                }
            }
        }
        public void RestartConnection()
        {
            // Settings are read again so changes saved during the session apply to the new login.
            CfgManager manager = new CfgManager((AppDomain.CurrentDomain.BaseDirectory) + "settings.xml", settings);
            manager.DeserializeObjSettings();
            if (manager.obj_settings != null)
            {
                settings = (Core.Settings)manager.obj_settings;
            }


            // A fresh Core replaces the static one, and login always starts here with false for
            // the first ConnectionWindow argument. The replaced core leaves the static events first.
            ViewUI_LoadedEvent -= new ViewUI_Loaded(core.ViewUI_Loaded);
            EvtLanguageChanged -= new EventHandler(core.LanguageChanged);
            core = new Core.Core();
            connectionWindow = new ConnectionWindow(false, core);
            connectionWindow.LoginCompletedEvent += LoginCompleted;
            // Any exception from Show is swallowed, leaving the new core and window assigned.
            try
            {
                connectionWindow.Show();
            }
            catch (Exception exc)
            {
            }
        }


        /// <summary>
        /// Returns true only when the connection reached the Open state; the using block disposes
        /// it in either case, so it serves only as a probe.
        /// </summary>
        private bool CheckDB_Connection(Core.Core core)

        {
            using (NpgsqlConnection pg_connection = PG_Query.OpenConnection(core.settings.pg_ip,core.settings.pg_port,core.settings.calllsDbName, core.settings.pg_login, core.settings.pg_psw))
{
                // OpenConnection gives the connection back unopened when it cannot open it, so a
                // connection that is not Open is a failed check.
                if (pg_connection != null)
                {
                 return pg_connection.State == System.Data.ConnectionState.Open;
                }
                return false;
            }
           

        }



        /// <summary>
        /// The first login opens the call view; after a reconnect the open view takes the new core.
        /// </summary>
        private void RunCallview(Core.Settings settings)
        {
            if (callView == null)
            {
                // The view gets the same culture list. Its language choice comes back through
                // App.language, a reconnect runs RestartConnection, and closing it calls Shutdown.
                callView = new CallViewForm(core, m_Languages);
                callView.LanguageChangedEvent += callView_LanguageChangedEvent;
                callView.ReconnectEvent += RestartConnection;
                callView.EvtCallViewClosed += Shutdown;
                callView.Show();
            }
            else
                callView.CoreUpdate(core);
        }

        /// <summary>
        /// Routing the choice through the setter performs the dictionary swap and raises
        /// EvtLanguageChanged.
        /// </summary>
        void callView_LanguageChangedEvent(CultureInfo language)
        {
            App.language = language;
        }

    }
}
