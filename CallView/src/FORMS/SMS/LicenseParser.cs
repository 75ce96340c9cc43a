/*
 * Turns a licence activation-state XML reply into a tuple of version text, four info numbers and
 * an options array. The constructor walks the children of the first ACTIVATION_STATE_ACK element.
 * A child named with ACTIVATION_STATE_ACK or VALUE sets the version, and every other child adds
 * its inner text and first attribute value. The first four such pairs fill the info array and the
 * next sixteen fill the options in order, so the reply must hold at least twenty of them.
 */
using System;
using System.Collections.Generic;
using LaNet.Settings;

namespace CallView.FORMS.SMS
{
    class LicenseParser
    {
        public LicenseParser(System.Xml.XmlDocument doc, out Tuple<String, int[], Options[]> lcns)
        {
            List<String[]> arrayList = new List<String[]>();
            String version = String.Empty;
            int[] dapatInfo = new int[4];
            LicOptions licOptions = new LicOptions();

            // The // path matches the element at any depth and takes the first match.
            System.Xml.XmlNode xmlNode = doc.DocumentElement.SelectSingleNode("//ACTIVATION_STATE_ACK");
            foreach (System.Xml.XmlNode xn in xmlNode)
            {
                if (!xn.Name.StartsWith("ACTIVATION_STATE_ACK") && !xn.Name.StartsWith("VALUE"))
                {
                    String[] strArr = new String[2];

                    strArr[0] = xn.InnerText;
                    // A child without attributes stores null, which later counts as not trial.
                    if (xn.Attributes.Count != 0)
                        strArr[1] = xn.Attributes[0].Value;
                    else strArr[1] = null;

                    arrayList.Add(strArr);
                }
                else
                {
                    version = xn.InnerText;
                }
            }
            // Convert.ToInt16 throws on text that is not a number or is outside -32768 to 32767,
            // so no tuple is produced in that case.
            for (int i = 0; i < 4; i++) dapatInfo[i] = Convert.ToInt16(arrayList[i][0]);
            for (int i = 0; i < 16; i++)
            {
                licOptions.optionsArray[i].value = Convert.ToInt32(arrayList[i + 4][0]);
                // Only the exact attribute text "1" marks an option as trial.
                licOptions.optionsArray[i].trial = arrayList[i + 4][1] == "1" ? true : false;
            }
            lcns = new Tuple<String, int[], Options[]>(version, dapatInfo, licOptions.optionsArray);
        }

    }
}
