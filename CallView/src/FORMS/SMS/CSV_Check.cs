/*
 * Checks a delimited SMS list file before it is loaded and returns a list of row errors, which is
 * empty when the file passes. CheckFile takes the separator from the current culture's list
 * separator. GetFields then reads the header line into the static fieldNames. After that,
 * CheckFile reads the file again from the start, skips the header and checks that the first two
 * columns of each later row are not empty. The static fields are reset at the start of every
 * CheckFile call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;

namespace CallView.FORMS.SMS
{
    public class CSV_Check
    {
        /// <summary>
        /// Header column names from the first line. This is null when the header has fewer than
        /// three columns, which CheckFile reports as an error.
        /// </summary>
        private static string[] fieldNames;
        private static List<CsvErrorDescription> errorList;
        private static char ciSeparator;

        public static List<CsvErrorDescription> CheckFile(string fileName)
        {
            // Only the first character of the culture's list separator is used. A comma-separated
            // file read where that separator is a semicolon splits into one column and fails the
            // header check.
            ciSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator[0];
            errorList = new List<CsvErrorDescription>();
            GetFields(fileName, ciSeparator);
            
            // A header with fewer than three columns gives a single error at row 0, and no data
            // row is read.
            if (fieldNames == null) 
            {
                CsvErrorDescription error = new CsvErrorDescription() { RowNr = 0, MissMatchedField = "No fields" };
                errorList.Add(error);
                return errorList;
            }

            using (StreamReader sR = new StreamReader(fileName, Encoding.Default))
            {
                int lineNr = 0;
                while (!sR.EndOfStream)
                {
                    string currLine = sR.ReadLine();
                    if (lineNr != 0)
                    {
                        string[] values = currLine.Split(ciSeparator);
                        if (string.IsNullOrEmpty(values[0]))
                        {
                            CsvErrorDescription error = new CsvErrorDescription() { RowNr = lineNr, MissMatchedField = "Field: " + fieldNames[0] };
                            errorList.Add(error);
                        }
                        // A row without a separator splits into one value. The length test stops
                        // values[1] from being read out of range, and such a row is reported
                        // against the second column.
                        if (values.Length < 2 || string.IsNullOrEmpty(values[1]))
                        {
                            CsvErrorDescription error = new CsvErrorDescription() { RowNr = lineNr, MissMatchedField = "Field: " + fieldNames[1] };
                            errorList.Add(error);
                        }
                        // Returns once more than ten errors exist. A row can add two errors, so 11
                        // or 12 may come back.
                        if (errorList.Count > 10)
                            return errorList;
                    }
                    lineNr++;
                }
            }
            return errorList;
        }

        static int fields = 0;
        private static void GetFields(string fileName, char separator)
        {
            using (StreamReader sR = new StreamReader(fileName, Encoding.Default))
            {
                string fieldLine = sR.ReadLine();
                // An empty file gives a null first line, which counts as zero columns and so as no
                // fields.
                fields = fieldLine == null ? 0 : fieldLine.Split(separator).Length;
                if (fields >= 3)
                {
                    fieldNames = new string[fields];
                    Array.Copy(fieldLine.Split(separator), fieldNames, fields);
                }
                else
                {
                    fieldNames =null;
                }
            }
        }
    }
}
