// Stands in for the maker's CommonTypes library: reads an SMS list file, the CSV that CSV_Check has accepted
// (header line, then phone;text;... in the ANSI code page with the culture's list separator).
using System.Globalization;
using System.IO;
using System.Text;

namespace CommonTypes
{
    public static class CSV_Job
    {
        /// <summary>
        /// Adds one Sms per line after the header; without append the list is emptied first.
        /// </summary>
        public static void FromFileToSmsList(string fileName, ref BlockingList<Sms> list, bool append)
        {
            if (list == null) list = new BlockingList<Sms>();
            if (!append) list.Clear();
            char separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator[0];
            using (StreamReader sR = new StreamReader(fileName, Encoding.Default))
            {
                sR.ReadLine();
                int lineNr = 1;
                string line;
                while ((line = sR.ReadLine()) != null)
                {
                    string[] values = line.Split(separator);
                    list.Add(new Sms() { Phone = values[0], Text = values[1], FILELINENUMBER = lineNr });
                    lineNr++;
                }
            }
        }
    }
}
