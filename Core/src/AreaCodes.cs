/*
 * Builds a static lookup from number prefixes to area names and resolves a caller number against
 * it. The constructor reads tab-separated lines from rmcode1.txt in the application base directory
 * into the shared areasDic, so an instance must be created before AreaName can find anything.
 * AreaName strips leading characters and then tries ever shorter prefixes of the remaining digits,
 * longest first, returning the first name it finds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Core
{
    public class AreaCodes
    {
        /// <summary>
        /// Shared by every instance; each successful construction replaces it, and it stays empty
        /// until one does.
        /// </summary>
        public static Dictionary<string, string> areasDic = new Dictionary<string, string>();

        StreamReader sr;
        public AreaCodes()
        {
            // When the file is absent, whatever dictionary is already loaded is kept unchanged.
            if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "rmcode1.txt"))
                return;
            sr = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + "rmcode1.txt", Encoding.Default);
            // A fresh dictionary lets a second construction reload without Add throwing on keys
            // from the first load.
            areasDic = new Dictionary<string, string>();
            try
            {
                while (!sr.EndOfStream)
                {
                    string str = sr.ReadLine();
                    // Column 0 is the prefix and column 1 the name; a line with no tab throws
                    // IndexOutOfRangeException and a repeated prefix throws ArgumentException, and
                    // either stops the load after the finally block closes the reader.
                    areasDic.Add(str.Split('\t')[0], str.Split('\t')[1]);
                }
            }
            finally
            {
                sr.Close();
            }
        }

        public static string AreaName(string caller)
        {
            string str = null;
            // Extensions and other numbers too short to hold an area code have no area.
            if (caller.Length < 8) return str;
            // A 10-character number loses its first character, so it then goes through the same
            // steps as a 9-character one.
            caller = caller.Length == 10 ? caller.Remove(0, 1) : caller;
            // Remove(0, 1) drops one more leading character and Remove(n) keeps the next n: for
            // "012345678" the tries are "123456", "12345", "1234", "123", "12", then "1".
            if (areasDic.ContainsKey(caller.Remove(0, 1).Remove(6)))
            {
                str = areasDic[caller.Remove(0, 1).Remove(6)];
                return str;
            }
            else if (areasDic.ContainsKey(caller.Remove(0, 1).Remove(5)))
            {
                str = areasDic[caller.Remove(0, 1).Remove(5)];
                return str;
            }
            else if (areasDic.ContainsKey(caller.Remove(0, 1).Remove(4)))
            {
                str = areasDic[caller.Remove(0, 1).Remove(4)];
                return str;
            }

            else if (areasDic.ContainsKey(caller.Remove(0, 1).Remove(3)))
            {
                str = areasDic[caller.Remove(0, 1).Remove(3)];
                return str;
            }

            else if (areasDic.ContainsKey(caller.Remove(0, 1).Remove(2)))
            {
                str = areasDic[caller.Remove(0, 1).Remove(2)];
                return str;

            }
            else if (areasDic.ContainsKey(caller.Remove(0, 1).Remove(1)))
            {
                str = areasDic[caller.Remove(0, 1).Remove(1)];
                return str;

            }
            else
            {
                foreach (KeyValuePair<string, string> item in areasDic)
                {
                    if (item.Key == caller.Remove(0, 1).Remove(3))
                    {
                        str = item.Value;
                    }
                }
                return str;
            }
        }
    }
}
