/*
 * Validates single-SMS input and enables or disables the SMS menu item from the licence state.
 * CheckValues returns a localized message from the application resources, or null when the input
 * passes. CheckLicenseItems stores the form, subscribes to the core's licence reply and sends the
 * activation-state request. The handler unsubscribes on the first reply, parses it and updates the
 * menu on the form's UI thread.
 */
using System;
using CRM_Types;
using System.Windows;
using LaNet.Settings;
using LaNet.XmlUtils;

namespace CallView.FORMS.SMS
{
    class Checker
    {
        private static CallViewForm callView;

        /// <summary>
        /// messID and replyVariants are not read. The phone is checked before the text, so only the
        /// first failure is returned.
        /// </summary>
        public static string CheckValues(string phone, string text, string messID, string replyVariants)
        {
            if (!CheckPhone(phone)) return Application.Current.FindResource("wrongPhone") as string;
            else if (string.IsNullOrEmpty(text)) return Application.Current.FindResource("messTextEmty") as string;
            else return null;
        }

        /// <summary>
        /// Accepts only one or more ASCII digits, so "+123" or "12 34" are rejected.
        /// </summary>
        private static bool CheckPhone(string phone)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^[0-9]+$");
            if (regex.IsMatch(phone))
            {
                return true;
            }
            return false;
        }

        public static void CheckLicenseItems(CallViewForm _callView)
        {
            callView = _callView;
            // The handler is attached before the request is sent so that the reply can be caught.
            // Without a controller no request is sent, and the menu item keeps its current state.
            callView.core.LicenseDataReceivedEvent += new Core.LicenseDataReceived(core_LicenseDataReceivedEvent);
            if (callView.core.cController != null)
                callView.core.cController.requestTransmitter.SendRequest("SETUP", "ACTIVATE_KEY_STATE_REQUEST", "", "");
        }

        private static void core_LicenseDataReceivedEvent(System.Xml.XmlDocument doc)
        {
            // Detaching first means each CheckLicenseItems call handles exactly one licence reply.
            callView.core.LicenseDataReceivedEvent -= new Core.LicenseDataReceived(core_LicenseDataReceivedEvent);
            String res = xmlParser.FindNode(doc, "ACTIVATION_STATE_ACK", null, null, "VALUE", null, null);
            if (res != null)
            {
                LicenseParser parser = new LicenseParser(doc, out callView.core.lcns);
                callView.Dispatcher.Invoke(() =>
                {
                    // Option slot 8 of the parsed licence gates SMS: a value of 0 disables the
                    // menu item and any other value enables it. Dispatcher.Invoke is used because
                    // WPF controls may only be changed on their own thread.
                    if (callView.core.lcns.Item3[8].value == 0)
                    {
                        callView.miSMS.IsEnabled = false;
                    }
                    else
                    {
                        callView.miSMS.IsEnabled = true;
                    }
                });
            }
        }
    }
}
