/*
 * Window that sends either one SMS typed by the user or a list loaded from a CSV file, and shows
 * status from server replies. The constructor hooks main-form closing, creates the form's shared
 * SMS controller if none exists, fills the contact picker and subscribes to the controller's reply
 * event. A fresh window ID is sent with single messages so that their replies can be matched to
 * this window. Both close paths, Cancel and Window_Closing, remove the reply subscription and the
 * closing hook.
 */
using CommonTypes;
using LaNet.Contact;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace CallView.FORMS.SMS
{
    /// <summary>
    /// Interaction logic for SmsWindow.xaml
    /// </summary>
    public partial class SmsWindow : Window
    {
        ObservableCollection<SpeedDialContact> contactList = new ObservableCollection<SpeedDialContact>();
        private CallViewForm callView;

        /// <summary>
        /// Messages loaded from the CSV file and shown in lvSmsList. It is null until the first
        /// successful load.
        /// </summary>
        BlockingList<Sms> smsList;

        /// <summary>
        /// Sent as the originator of single messages. Replies whose Originator equals its string
        /// form update this window's status labels.
        /// </summary>
        Guid windowID;

        /// <summary>
        /// Caller's screen position and parent bottom edge, read only when the window loads in
        /// order to place it.
        /// </summary>
        double loc_x;
        double loc_y;
        double parent_bottom;

        public SmsWindow(CallViewForm callView, double loc_x, double loc_y, double parent_bottom, String smsNumber = null, SpeedDialContact contact = null, Boolean singleOnly = false)
        {
            this.loc_x = loc_x;
            this.loc_y = loc_y;
            this.parent_bottom = parent_bottom;

            this.callView = callView;
            InitializeComponent();
            SetupHandlers();
            // The controller lives on the form, so the first window creates it and later windows
            // reuse it.
            if (callView.smsController == null)
            {
                callView.smsController = new SMS_Controller(callView);
            }

            this.contactList.Clear();
            // The picker lists local speed-dial contacts first, then the shared ones.
            this.contactList = new ObservableCollection<SpeedDialContact>(Core.Core.localSpeedDial.Concat(Core.Core.speedDial));
            this.cmbxContacts.ItemsSource = contactList;
            this.cmbxContacts.DisplayMemberPath = "DisplayString";
            windowID = Guid.NewGuid();
            // Subscribed after the controller exists and windowID is set, because the handler
            // compares replies against that ID.
            callView.smsController.events.Server_SMS_ReplyEvent += new Server_SMS_Replies(events_Server_SMS_ReplyEvent);
            if (smsNumber != null)
            {
                // SetCurrentValue sets the text without replacing any binding on the property.
                txbPhone.SetCurrentValue(System.Windows.Controls.TextBox.TextProperty, smsNumber);
            }
            if (contact != null)
            {
                // A contact as DataContext changes how btnSend_Click reads the phone number.
                txbPhone.DataContext = contact;
            }
            if (singleOnly)
            {
                // singleOnly hides the list tab, leaving only the single-message part.
                tpList.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void SetupHandlers()
        {
            // Closing the main form closes this window through the core's event.
            callView.core.ClosingCallViewEvent += new Core.ClosingAll(Close);
        }

        private void RemoveHandlers()
        {
            callView.core.ClosingCallViewEvent -= new Core.ClosingAll(Close);
        }

        private void StartSingleSMS(string phone, string messText)
        {
            if (callView.smsController != null)
                callView.smsController.SetupSingleSMS(phone, messText, windowID);
        }

        /// <summary>
        /// Receives every reply of the shared controller, including replies for other windows. A
        /// loaded message with the same SmsID takes the new state. The status labels change only
        /// when the reply's Originator is this window's ID.
        /// </summary>
        void events_Server_SMS_ReplyEvent(string status, CommonTypes.Sms sms, long dbID)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (sms != null)
                {
                    if (smsList != null)
                    {
                        foreach (Sms smsInList in smsList)
                        {
                            if (smsInList.SmsID == sms.SmsID)
                            {
                                smsList[smsList.IndexOf(smsInList)].SmsCurrentState = sms.SmsCurrentState;
                                CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(lvSmsList.ItemsSource);
                                view.SortDescriptions.Add(new SortDescription("FILELINENUMBER", ListSortDirection.Ascending));
                                break;
                            }
                        }
                    }
                }
                // The catch absorbs a null sms and a status key with no matching resource. In both
                // cases the labels stay as they were.
                try
                {
                    if (sms.Originator == windowID.ToString())
                    {
                        lblStatus.Visibility = System.Windows.Visibility.Visible;                        
                        lblStatusValue.Content = Application.Current.FindResource(status);
                        lblStatusValue.Tag = status;
                        lblStatusValue.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                catch
                {

                }
            });
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            lblStatus.Visibility = System.Windows.Visibility.Collapsed;
            lblStatusValue.Visibility = System.Windows.Visibility.Collapsed;
            lblStatusValue.Content = string.Empty;

            string r = "\r\n";
            rtbMessText.SelectAll();
            // Selecting everything and reading the selection gives the plain text. TrimEnd then
            // drops any mix of trailing CR and LF characters, such as the paragraph break at the
            // end.
            string mess = rtbMessText.Selection.Text.TrimEnd(r.ToArray());

            SpeedDialContact contact = new SpeedDialContact();
            if (txbPhone.DataContext == null)
                contact.ContactPhone = txbPhone.Text;
            else
            {
                // For a contact with a nonzero SerialNumber, the number is the box text before the
                // first '<', so "12345<x>" gives "12345". Otherwise the contact's own ContactPhone
                // is used and the box text is ignored.
                if ((txbPhone.DataContext as SpeedDialContact).SerialNumber != 0)
                {
                    contact.ContactPhone = txbPhone.Text.Split('<')[0];
                }
                else
                {
                    contact.ContactPhone = (txbPhone.DataContext as SpeedDialContact).ContactPhone;
                }
            }
            // Inner line breaks are removed only for the empty-text check. The message that is
            // sent keeps them.
            string cV = Checker.CheckValues(contact.ContactPhone, mess.Replace("\r\n", ""), null, null);
            if (cV != null)
            {
                MessageBox.Show(cV, Application.Current.FindResource("CheckSMS") as string);
                return;
            }
            StartSingleSMS(contact.ContactPhone, mess);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            callView.smsController.events.Server_SMS_ReplyEvent -= new Server_SMS_Replies(events_Server_SMS_ReplyEvent);
            RemoveHandlers();
            Close();
        }

        private void btnSelectCustomer_Click(object sender, RoutedEventArgs e)
        {
            cmbxContacts.Visibility = System.Windows.Visibility.Visible;
            // Shows the hidden picker already open. Choosing a contact or leaving the picker hides
            // it again.
            cmbxContacts.IsDropDownOpen = true;
        }

        private void cmbxContacts_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A null selection keeps the current contact but still hides the picker.
            if (cmbxContacts.SelectedItem != null)
            {
                txbPhone.DataContext = (SpeedDialContact)cmbxContacts.SelectedItem;
            }

                cmbxContacts.Visibility = System.Windows.Visibility.Collapsed;
                cmbxContacts.IsDropDownOpen = false;
        }

        private void btnLoadList_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
            if (openFileDialog.ShowDialog() == true)
            {
                // Only a file with no errors is loaded. Otherwise the reported rows are shown,
                // counting the header as row 0.
                List< CsvErrorDescription> errorList = CSV_Check.CheckFile(openFileDialog.FileName);
                if (errorList.Count == 0)
                {
                    errorList = CSV_Check.CheckFile(openFileDialog.FileName);
                    // An existing list is reused. It is passed by ref, so FromFileToSmsList can
                    // add to it or replace it.
                    if (smsList == null)
                    {
                        smsList = new BlockingList<Sms>();
                }
                CommonTypes.CSV_Job.FromFileToSmsList(openFileDialog.FileName, ref smsList, false);
                lvSmsList.ItemsSource = smsList;
                CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(lvSmsList.ItemsSource);
                view.SortDescriptions.Add(new SortDescription("FILELINENUMBER", ListSortDirection.Ascending));
                }
                else
                {
                    StringBuilder errorSB = new StringBuilder("Missing data :\r\n");
                    foreach (CsvErrorDescription err in errorList)
                    {
                        errorSB.AppendLine("Row Number: " + err.RowNr +" " +  err.MissMatchedField);
                    }
                    MessageBox.Show(errorSB.ToString(), "Errors found!");
                }


            }
        }

        private void btnListSend_Click(object sender, RoutedEventArgs e)
        {
            // Each loaded message goes to the controller separately. Nothing happens before a list
            // is loaded.
            if (smsList != null)
            {
                foreach (Sms currentSms in smsList)
                {
                    if (callView.smsController != null)
                        callView.smsController.SetupSingleSMS(currentSms);
                }
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            callView.smsController.events.Server_SMS_ReplyEvent -= new Server_SMS_Replies(events_Server_SMS_ReplyEvent);
            RemoveHandlers();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Places the window 350 above loc_y when loc_y is over 380, so loc_y 500 gives Top
            // 150. Otherwise it goes 120 below the parent's bottom. Left is always loc_x plus 20.
            if (loc_y > 380)
                Top = loc_y - 350;
            else
            {
                Top = parent_bottom + 120;
            }
            Left = loc_x + 20;
        }

        private void cmbxContacts_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the picker hides it without changing the chosen contact.
            cmbxContacts.Visibility = System.Windows.Visibility.Collapsed;
            cmbxContacts.IsDropDownOpen = false;
        }        
    }
}
