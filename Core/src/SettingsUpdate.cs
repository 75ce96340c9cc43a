/*
 * Builds, but does not send, a SETTUPD message for the given user, with mode as its command. It
 * always writes client type, user ID and own extension. It then adds lists of extensions and
 * groups when those settings are non-empty, and finally the full block of typed user settings
 * unless the mode asks for groups or extensions only. The caller receives the builder and sends
 * it.
 */
using System.Linq;
using System.Windows;
using ComState;
using LaNet.Serialization;
using LaNet.XmlUtils;

namespace Core
{
    public class SettingsUpdate
    {
        /// <summary>
        /// Passed unchanged in both byte-array slots of the header.
        /// </summary>
        private static byte[] empty = { 0, 255, 0, 255, 0 };

        public static xmlBuilder Settings_Update(Settings settings, string curr_user_id, string mode)
        {
            xmlBuilder MessToSend = new xmlBuilder();
            MessToSend.xmlBaseMess(curr_user_id.ToString(), "SETTUPD", mode, empty, empty, 0, "", -1);
            MessToSend.AddNode("Settings", null, "ClientType", null, settings.appVersion);
            MessToSend.AddNode("Settings", null, "UserID", null, curr_user_id);
            MessToSend.AddNode("Settings", null, "MyExt", null, settings.myExt);
            // Commas, dots and semicolons are all treated as ':' separators, so "101,102;103"
            // yields three Ext nodes indexed 0, 1 and 2 with values 101, 102 and 103. Adjacent
            // separators produce empty entries, which are still added.
            if (!string.IsNullOrEmpty(settings.exts))
            {
                MessToSend.AddNode("Settings", null, "Exts", null, "");
                var exts = settings.exts.Replace(',', ':').Replace('.', ':').Replace(';', ':');
                string[] a = exts.Split(':');
                int Count = a.Count();
                for (int i = 0; i < Count; i++)
                {
                    MessToSend.AddNode("Exts", null, "Ext", i.ToString(), a[i]); 
                }
            }
            if (!string.IsNullOrEmpty(settings.groups))
            {
                MessToSend.AddNode("Settings", null, "Groups", null, "");
                // Trim removes whitespace only at the ends of the whole string, so "600, 601"
                // still gives a second group " 601" with its leading space.
                var groups = settings.groups.Replace(',', ':').Replace('.', ':').Replace(';', ':').Trim();
                string[] b = groups.Split(':');
                int Count = b.Count();
                for (int i = 0; i < Count; i++)
                {
                    MessToSend.AddNode("Groups", null, "Group", i.ToString(), b[i]); 
                }
            }
            // SET_GROUPS_ONLY and SET_EXTS_ONLY both skip the user settings, yet each still sends
            // both the Exts and the Groups lists when they are set.
            if (mode != "SET_GROUPS_ONLY" && mode != "SET_EXTS_ONLY") OtherSettings(MessToSend, settings, curr_user_id);
            
            return MessToSend;
        }

        /// <summary>
        /// Appends each user setting under UserSettings with a type name beside its value.
        /// ext_app_parms is read at indexes 0 to 4, so it needs at least five entries or
        /// IndexOutOfRangeException is thrown. ext_app_path and ext_app_on_evt are read through
        /// ToString, so a null value there throws NullReferenceException.
        /// </summary>
        private static void OtherSettings(xmlBuilder MessToSend, Settings settings, string curr_user_id)
        {
            MessToSend.AddNode("UserSettings", null, "UserID", "Int64", curr_user_id);
            MessToSend.AddNode("UserSettings", null, "ShowTime", "Decimal", settings.showTime.ToString());
            MessToSend.AddNode("UserSettings", null, "WindowTrcy", "Decimal", settings.trnsy.ToString());
            MessToSend.AddNode("UserSettings", null, "CloseByClick", "Boolean", settings.click.ToString());
            MessToSend.AddNode("UserSettings", null, "CloseByDoubleClick", "Boolean", settings.dbl_click.ToString());
            MessToSend.AddNode("UserSettings", null, "ShowInternal", "Boolean", settings.sh_int_calls.ToString());
            MessToSend.AddNode("UserSettings", null, "ShowInc", "Boolean", settings.sh_inc_calls.ToString());
            MessToSend.AddNode("UserSettings", null, "ShowOut", "Boolean", settings.sh_oug_calls.ToString());
            MessToSend.AddNode("UserSettings", null, "ShowSettingsAtStart", "Boolean", settings.autorun.ToString());
            MessToSend.AddNode("UserSettings", null, "UseLog", "Boolean", settings.use_log.ToString());
            MessToSend.AddNode("UserSettings", null, "LogPath", "String", settings.log_path);
            MessToSend.AddNode("UserSettings", null, "SoundOnCall", "Boolean", settings.use_sound.ToString());
            MessToSend.AddNode("UserSettings", null, "SoundPath", "String", settings.sound_path);
            MessToSend.AddNode("UserSettings", null, "RunExtApp", "Boolean", settings.ext_app.ToString());
            MessToSend.AddNode("UserSettings", null, "ExtAppPath", "String", settings.ext_app_path.ToString());
            MessToSend.AddNode("UserSettings", null, "RunningDelay", "Decimal", settings.ext_app_delay.ToString());
            MessToSend.AddNode("UserSettings", null, "OnEvent", "String", settings.ext_app_on_evt.ToString());
            // The five ext_app_parms flags map in order to Caller, Callee, DDI, CO and Other.
            MessToSend.AddNode("UserSettings", null, "Caller", "Boolean", settings.ext_app_parms[0].ToString());
            MessToSend.AddNode("UserSettings", null, "Callee", "Boolean", settings.ext_app_parms[1].ToString());
            MessToSend.AddNode("UserSettings", null, "DDI", "Boolean", settings.ext_app_parms[2].ToString());
            MessToSend.AddNode("UserSettings", null, "CO", "Boolean", settings.ext_app_parms[3].ToString());
            MessToSend.AddNode("UserSettings", null, "Other", "Boolean", settings.ext_app_parms[4].ToString());
            MessToSend.AddNode("UserSettings", null, "OtherParm", "String", settings.ext_app_other_param);
            MessToSend.AddNode("UserSettings", null, "KeepHidden", "Boolean", settings.KeepHidden.ToString());
            MessToSend.AddNode("UserSettings", null, "logoutonexit", "Boolean", settings.logoutOnExit.ToString());
            MessToSend.AddNode("UserSettings", null, "UserAppVersion", "String", settings.appVersion);
            MessToSend.AddNode("UserSettings", null, "shownamesonly", "Boolean", settings.ShowNamesOnly.ToString());
            MessToSend.AddNode("UserSettings", null, "showphonesandnames", "Boolean", settings.ShowNumbersAndNames.ToString());
        }
    }
}
