/*
 * Drives a call-time customer card window: it takes an incoming phone number, normalises it, and
 * shows the matching contact and company with their banks and accounts. It edits, searches and
 * deletes them through the ContactUI and CompanyUI helpers and the core's contact, company and
 * bank models. The window remembers its position in card.cws and stacks later cards 80 units lower
 * per call state number. It can start collapsed, can close itself after a configured number of
 * minutes, and stays topmost only for its first second. While it is topmost, settings are not
 * saved. On close it unhooks its event handlers and raises EventCustomerCardClosed with its
 * info-row id.
 */
using CallView.Utilits;
using Core;
using Core.CRM;
using Core.CRM.Model;
using CRM_Types;
using LaNet.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Point = System.Windows.Point;

namespace CallView.FORMS.CustomerCard
{
    /// <summary>
    /// Logique d'interaction pour CustomerCard.xaml
    /// </summary>
    public partial class CustomerCard : Window, INotifyPropertyChanged
    {
        public WebDataGetter webDataGetter;
        /// <summary>
        /// The card's own contact property; the contact the window works with is read through
        /// ContactUI.CardContact.
        /// </summary>
        public CRM_Types.Contact CardContact { get; set; }
        public CompanyUI CompanyUI { get; set; }
        public ContactUI ContactUI { get; set; }
        public Core.Core core { get; set; }
        public Core.CRM.Model.ContactModel contactModel;
        public Core.CRM.Model.CompanyModel companyModel;
        public Core.CRM.Model.BankModel bankModel;

        /// <summary>
        /// Property name used as both the display path and the ascending sort key of cmbxCompany;
        /// the radio buttons set it to "Nick" or "NameNick".
        /// </summary>
        public string companySortProperty = "Nick";
        /// <summary>
        /// Identifies this card: expand requests from the core are matched against it, and it is
        /// passed out when the card closes.
        /// </summary>
        Guid inforowId;
        /// <summary>
        /// Auto-close timer, created only when CloseAfter is set; it is stopped and disposed as
        /// soon as the card gets focus or is expanded by the core.
        /// </summary>
        System.Timers.Timer closeTimer;
        public string phone;

        /// <summary>
        /// These are compared with tabCtrl.SelectedIndex, so they follow the order of the tabs in
        /// tabCtrl.
        /// </summary>
        private const int CONTACT_TAB = 0;
        private const int COMPANY_TAB = 1;
        private const int BUSINESS_TAB = 2;

        #region USER INTERFACE COMMONS 

        /// <summary>
        /// The two window heights the card toggles between; a height at or below collapsedHeight
        /// counts as collapsed for the icon.
        /// </summary>
        private int expandedHeight = 704;
        private int collapsedHeight = 92;
        /// <summary>
        /// Call state number: it offsets the card's Top by 80 per step, and only the card with
        /// number 0 writes its position back to card.cws.
        /// </summary>
        private int nr = 0;
        /// <summary>
        /// The position is read before InitializeComponent, while the collapse icon and the
        /// currency list need the named controls and so are set after it. A card opened
        /// automatically in minimalist mode starts at collapsedHeight; otherwise it keeps the
        /// height from the window markup.
        /// </summary>
        public CustomerCard(WebDataGetter webDataGetter, string phone, Core.Core core, int callStateNr, Guid inforowId, bool openManually = true)
        {
            this.core = core;
            this.inforowId = inforowId;
            this.nr = callStateNr;
            this.contactModel = core.contactModel;
            this.companyModel = core.companyModel;
            this.bankModel = core.bankModel;
            CompanyUI = new CompanyUI(this);
            ContactUI = new ContactUI(this);
            // Stored as digits only, so it can be compared with the contact's stored phone
            // numbers.
            this.phone = MakePurePhone(phone);
            GetLocation(callStateNr);
            this.Topmost = true;
            InitializeComponent();        
            cmbxCompanyAccountCurrency.ItemsSource = Enum.GetValues(typeof(Currency));
            DataContext = this;
            this.webDataGetter = webDataGetter;
            if (core.settings.CustomerCardSetts.MinimalistMode && !openManually)
            {
                imgCollapse.Source = new BitmapImage(new Uri("pack://application:,,,/CallView;component/Resources/Expand-WF.png", UriKind.RelativeOrAbsolute));
                this.Height = collapsedHeight;
            }
            else
            {
                imgCollapse.Source = new BitmapImage(new Uri("pack://application:,,,/CallView;component/Resources/Collapsed-WF.png", UriKind.RelativeOrAbsolute));
            }
        }
        /// <summary>
        /// Keeps the leading run of digits and drops everything from the first non-digit on. For
        /// example, "0441234567 ext" gives "0441234567", and "123-456" gives "123". A number
        /// starting with '+' gives an empty string. Any spelling of "anonymous" becomes
        /// "ANONYMOUS". IndexOf finds the right cut point because every character before the first
        /// non-digit is a digit.
        /// </summary>
        private string MakePurePhone(string phone)
        {
            if (phone.ToLower() == "anonymous")
            {
                return "ANONYMOUS";
            }
            else
            {

                int phonesNotNumberIndex = -1;
                foreach (char ch in phone)
                {
                    // 48 and 57 are the character codes of '0' and '9'.
                    if (ch < 48 || ch > 57)
                    {
                        phonesNotNumberIndex = phone.IndexOf(ch);
                        break;
                    }
                }
                if (phonesNotNumberIndex == -1)
                {
                    return phone;
                }
                else
                {
                    return phone.Remove(phonesNotNumberIndex);
                }
            }
        }
        /// <summary>
        /// The handler is detached while Left and Top are set from the file, so restoring the
        /// position does not immediately write it back. If the file has several lines starting with
        /// "x" or "y", the last of each wins. If either value fails to parse, the default position
        /// is kept. When card.cws does not exist, the current position is written so the next card
        /// has a file to read.
        /// </summary>
        private void GetLocation(int nr)
        {
            LocationChanged -= CustomerCard_LocationChanged;
            if (File.Exists("card.cws"))
            {
                string strX = string.Empty;
                string strY = string.Empty;
                double x = this.Left;
                double y = this.Top;

                using (StreamReader sw = new StreamReader("card.cws"))
                {
                    while (!sw.EndOfStream)
                    {
                        string l = sw.ReadLine();
                        if (l.StartsWith("x"))
                        {
                            strX = l;
                        }
                        if (l.StartsWith("y"))
                        {
                            strY = l;
                        }
                    }

                    // Remove(0, 1) strips the "x" or "y" marker that SetLocation writes in front
                    // of each number.
                    if (double.TryParse(strX.Remove(0, 1), out x))
                    {
                        if (double.TryParse(strY.Remove(0, 1), out y))
                        {
                            GetFittingLocation(x, y, nr);
                        }
                    }
                }
            }
            else
            {
                SetLocation();
            }
            LocationChanged += CustomerCard_LocationChanged;
        }
        /// <summary>
        /// Writes the file format GetLocation reads: one line "x" followed by Left, one line "y"
        /// followed by Top.
        /// </summary>
        private void SetLocation()
        {
            using (StreamWriter sw = new StreamWriter("card.cws"))
            {
                sw.WriteLine("x" + this.Left);
                sw.WriteLine("y" + this.Top);
            }
        }
        /// <summary>
        /// Keeps a saved position on a visible screen. A negative Top becomes 10. A negative Left
        /// is kept only if some screen's working area starts further left, as with a monitor placed
        /// left of the primary one; otherwise Left becomes 10. Cards are then stacked vertically:
        /// with y 100 and nr 2, Top becomes 260.
        /// </summary>
        private void GetFittingLocation(double x, double y, int nr)
        {
            if (y < 0)
                y = 10;
            if (x < 0)
            {
                var screens = System.Windows.Forms.Screen.AllScreens;
                bool toLeft = false;
                foreach (var screen in screens)
                {
                    if (screen.WorkingArea.Left < x)
                    {
                        toLeft = true;
                        break;
                    }
                }
                if (!toLeft)
                    x = 10;
            }

            this.Left = x;
            this.Top = y + 80 * nr;
        }
        private void CustomerCard_Loaded(object sender, RoutedEventArgs e)
        {

            // This changes the font weight of the application's main window, not of this card.
            Application.Current.MainWindow.FontWeight = FontWeights.DemiBold;
            txblIncomingPhone.Text = phone;
            txblIncomingPhone.Visibility = Visibility.Visible;

            // Raises RbtByNick_Checked or RbtByName_Checked while Topmost is still true, so that
            // handler skips saving settings during load.
            if (core.settings.CustomerCardSetts.ShowCompanyNickOnly) rbtByNick.IsChecked = true; else rbtByName.IsChecked = true;
            // Unhooked in CustomerCard_Closed.
            core.EventExpandCustomerCardRequest += Core_EventExpandCustomerCardRequest;

            // Loads the contact for the normalised phone into ContactUI.CardContact. An Id of 0
            // below means no stored contact matched.
            ContactUI.GetContactByPhone(phone);
            if (ContactUI.CardContact.Id == 0 && !String.IsNullOrEmpty(ContactUI.CardContact.CompanyIDs))
            {
                // The company returned here is not stored; the company lookup by phone is repeated
                // in SetupCardOnFormLoaded and on switching to the company tab.
                this.companyModel.GetCompanyByPhone(phone);
            }

            this.SetupCardOnFormLoaded();
            this.customerCard.cmbxIncomingContacts.DisplayMemberPath = "FirstLastConcatated";
            this.cmbxCompany.DisplayMemberPath = companySortProperty;
            this.cmbxCompany.Items.SortDescriptions.Add(new SortDescription(companySortProperty, ListSortDirection.Ascending));
            this.cmbxCompanyBanks.DisplayMemberPath = "BankDescription";
            this.cmbxCompanyBanks.Items.SortDescriptions.Add(new SortDescription("BankDescription", ListSortDirection.Ascending));
            this.cmbxCompanyAccounts.DisplayMemberPath = "Name";
            chbxSaveToServerContacts.IsChecked = core.settings.CustomerCardSetts.SaveCardContactToServerSpeedDial;

            // CloseInterval is in minutes: 5 gives a 300000 ms one-shot timer. Elapsed runs on a
            // thread-pool thread, so the models are closed there but the window is closed through
            // the dispatcher.
            if (core.settings.CustomerCardSetts.CloseAfter)
            {
                closeTimer = new System.Timers.Timer(Convert.ToInt16(core.settings.CustomerCardSetts.CloseInterval) * 60000);
                closeTimer.AutoReset = false;
                closeTimer.Elapsed += (tsender, te) =>
                {
                    closeTimer.Dispose();
                    if (contactModel != null)
                    {
                        contactModel.Close();
                        companyModel.Close();
                    }
                    this.Dispatcher.Invoke(() =>
                    {
                        Close();
                    });
                };
                closeTimer.Start();
            }

            // After one second the card stops being topmost. The radio-button handlers treat
            // Topmost as a "still loading" flag and only save settings once this has fired.
            System.Timers.Timer releaseTopMostTimer = new System.Timers.Timer(1000);
            releaseTopMostTimer.AutoReset = false;
            releaseTopMostTimer.Elapsed += (rsender, re) =>
            {
                releaseTopMostTimer.Dispose();
                this.Dispatcher.Invoke(() =>
                {
                    Topmost = false;
                });
            };
            releaseTopMostTimer.Start();
            this.tabCtrl.SelectionChanged += new SelectionChangedEventHandler(this.TabCtrl_SelectionChanged);
            // Subscribed on the ContactModel type rather than on the contactModel instance, and
            // removed in CustomerCard_Closed.
            ContactModel.EventAddExistingContactRequest += ContactModel_EventAddExistingContactRequest;
            this.SizeChanged += CustomerCard_SizeChanged;
            LocationChanged += CustomerCard_LocationChanged;
        }

        /// <summary>
        /// Keeps the collapse button's icon in step with the height however it changes: through the
        /// button, a tab click, a core request or the user resizing the window.
        /// </summary>
        private void CustomerCard_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.Height <= collapsedHeight)
            {
                imgCollapse.Source = new BitmapImage(new Uri("pack://application:,,,/CallView;component/Resources/Expand-WF.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                imgCollapse.Source = new BitmapImage(new Uri("pack://application:,,,/CallView;component/Resources/Collapsed-WF.png", UriKind.RelativeOrAbsolute));
            }
        }

        private void CustomerCard_LocationChanged(object sender, EventArgs e)
        {
            if (nr == 0)
            {
                SetLocation();
            }
        }
        /// <summary>
        /// Answers the model's question of whether to add a contact that already exists.
        /// Dispatcher.Invoke is synchronous, so the Yes/No answer is set before it is returned,
        /// even when the model asks from another thread.
        /// </summary>
        private bool ContactModel_EventAddExistingContactRequest()
        {
            bool answer = false;
            this.Dispatcher.Invoke(() =>
            {
                if (MessageBox.Show(Application.Current.FindResource("confirmToAddExisting").ToString(), Application.Current.FindResource("Contact").ToString().ToUpper(), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    answer = true;
                }
            });
            return answer;
        }
        /// <summary>
        /// Removes both subscriptions so that later events are not delivered to a closed card. Then
        /// tells listeners which info row's card has closed.
        /// </summary>
        private void CustomerCard_Closed(object sender, EventArgs e)
        {
            ContactModel.EventAddExistingContactRequest -= ContactModel_EventAddExistingContactRequest;
            core.EventExpandCustomerCardRequest -= Core_EventExpandCustomerCardRequest;
            closeTimer?.Dispose();
            EventCustomerCardClosed?.Invoke(this.inforowId);
        }

        /// <summary>
        /// Only the card whose info row matches reacts. It expands, and the call to
        /// CustomerCard_GotFocus stops the auto-close timer.
        /// </summary>
        private void Core_EventExpandCustomerCardRequest(Guid inforowId)
        {
            if (this.inforowId == inforowId)
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.Height = this.expandedHeight;
                    CustomerCard_GotFocus(null, null);
                });
            }
        }
        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            if (this.tabCtrl.SelectedIndex == CONTACT_TAB)
            {
                // A card for an anonymous caller cannot add a contact, since there is no number to
                // store.
                if (phone.ToLower() == "anonymous")
                {
                    return;
                }

                ContactUI.AddContact(sender, e);
            }
            if (this.tabCtrl.SelectedIndex == COMPANY_TAB)
            {
                if (tabCtrl.SelectedIndex == COMPANY_TAB)
                {
                    CompanyUI.AddCompanyCompany(sender, e);
                }
            }
            this.UpdateTopInfo();
        }
        private void ButtonUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (this.tabCtrl.SelectedIndex == CONTACT_TAB)
            {
                if (this.cmbxCompany.SelectedItem != null)
                {
                    // The company shown in the combo becomes the contact's default company before
                    // the contact is saved.
                    this.ContactUI.CardContact.SetDefaultCompany(((CRM_Types.Company)this.cmbxCompany.SelectedItem).Id);
                }
                this.ContactUI.UpdateContact(sender, e);
            }
            if (this.tabCtrl.SelectedIndex == COMPANY_TAB)
            {
                this.CompanyUI.UpdateCompanyCompany(sender, e);
            }
            this.UpdateTopInfo();
        }
        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.tabCtrl.SelectedIndex == CONTACT_TAB)
            {
                if (MessageBox.Show(Application.Current.FindResource("deleteContact").ToString(),
                    Application.Current.FindResource("deleteHeader").ToString(),
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    this.ContactUI.RemoveContact(sender, e);
                    this.UpdateTopInfo();
                }
            }
            if (this.tabCtrl.SelectedIndex == COMPANY_TAB)
            {
                if (MessageBox.Show(Application.Current.FindResource("deleteCompany").ToString(),
                    Application.Current.FindResource("deleteHeader").ToString(),
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    this.CompanyUI.RemoveCompanyCompany(sender, e);
                }
            }
            this.UpdateTopInfo();
        }
        /// <summary>
        /// Searches the current tab with the text of the search box. On the contact tab, a null or
        /// empty foundContacts counts as not found; on the company tab, FindCompany's result
        /// decides this.
        /// </summary>
        private void ButtonFind_Click(object sender, RoutedEventArgs e)
        {
            string str = this.txbSearchPhone.Text;
            bool success = false;
            if (this.tabCtrl.SelectedIndex == CONTACT_TAB)
            {
                this.ContactUI.FindContact(str);
                if (this.ContactUI.foundContacts == null || this.ContactUI.foundContacts.Count == 0)
                {
                    CallView.Utilits.ApplyImageAnimation animation = new CallView.Utilits.ApplyImageAnimation(this.lblNotFound);

                }
                this.UpdateTopInfo();
            }
            if (this.tabCtrl.SelectedIndex == COMPANY_TAB)
            {
                success = this.CompanyUI.FindCompany(str);
                if (!success)
                {
                    CallView.Utilits.ApplyImageAnimation animation = new CallView.Utilits.ApplyImageAnimation(this.lblNotFound);
                }
            }
        }


        #endregion
        private void ExpandMenu_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.ContextMenu != null)
            {
                button.ContextMenu.IsEnabled = true;
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                button.ContextMenu.StaysOpen = true;
                button.ContextMenu.IsOpen = true;
            }
            Height = expandedHeight;
        }
        /// <summary>
        /// For an anonymous caller, assigning the phone to a contact does nothing.
        /// </summary>
        private void MiAsignPhone_Click(object sender, RoutedEventArgs e)
        {
            if (phone.ToLower() == "anonymous")
            {

            }
            else ContactUI.AssignPhone(sender, e);
        }
        /// <summary>
        /// selectedPhoneToCall is the text of whichever phone box last had focus; nothing is
        /// dialled until one has.
        /// </summary>
        private void BtnCall_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(selectedPhoneToCall))
            {
                core.CallRequestHandler(selectedPhoneToCall);
            }
        }
        /// <summary>
        /// Needs mailargs.xml in the application folder, holding a mail client path and its
        /// arguments. Both e-mail addresses, joined by ", ", are put on the clipboard before the
        /// client is started. If starting the client throws, the error is swallowed and the
        /// addresses stay on the clipboard.
        /// </summary>
        private void BtnEmail_Click(object sender, RoutedEventArgs e)
        {
            string appPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mailargs.xml");
            if (File.Exists(appPath))
            {
                var args = (MailArgs)ObjectToXmlSerialization.DeserializeObjSettings(appPath, typeof(MailArgs));
                if (args != null)
                {
                    Clipboard.SetText(this.txbEmail.Text + (!string.IsNullOrEmpty(this.txbEmailAlt.Text) ? ", " + this.txbEmailAlt.Text : string.Empty));
                    try { System.Diagnostics.Process.Start(args.Client, args.Argument); } catch { }
                }
            }
        }
        private void BtnCollapseExpand_Click(object sender, RoutedEventArgs e)
        {
            if (this.Height > collapsedHeight)
            {
                this.Height = collapsedHeight;
            }
            else
            {
                this.Height = expandedHeight;
            }
        }
        private void BtnOpenToCompanyTab_Click(object sender, RoutedEventArgs e)
        {
            ContactUI.OpenCompaniesList(sender, e);
        }
        /// <summary>
        /// Removes the selected company from the contact in memory only, then rebinds the combo to
        /// the contact's remaining companies and selects the first one. The ItemsSource is cleared
        /// first so the combo picks up the new list.
        /// </summary>
        private void BtnRemoveCompany_Click(object sender, RoutedEventArgs e)
        {
            if (this.cmbxCompany.SelectedItem != null)
            {
                ContactUI.CardContact.RemoveCompany(((CRM_Types.Company)this.cmbxCompany.SelectedItem).Id);

                this.cmbxCompany.ItemsSource = null;
                this.cmbxCompany.ItemsSource = this.companyModel.GetCompanies(ContactUI.CardContact.CompanyIDList);
                if (ContactUI.CardContact.CompanyIDList.Count > 0)
                {
                    cmbxCompany.SelectedIndex = 0;
                }

            }
        }
        private void BtnAddBank_Click(object sender, RoutedEventArgs e)
        {
            // Opens a modal bank form for the selected bank, which may be null when none is
            // selected.
            BankForm bankForm = new BankForm(core, (CRM_Types.BankInfo)this.cmbxCompanyBanks.SelectedItem);
            bankForm.ShowDialog();
        }

        #region focus and visibility events
        private void Tab_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Height = expandedHeight;
        }
        /// <summary>
        /// SelectionChanged bubbles up from combos and list views inside the tabs, so only changes
        /// raised by tabCtrl itself are handled. On the company tab, the company comes from the
        /// contact's combo. If nothing is selected there and no contact is known, it is looked up
        /// by the caller's phone. The Assign button is shown only on the contact tab.
        /// </summary>
        private void TabCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource is TabControl)
            {
                if ((e.OriginalSource as TabControl).Name == "tabCtrl")
                {
                    if (tabCtrl.SelectedIndex == COMPANY_TAB)
                    {
                        if (cmbxCompany.SelectedItem != null)
                        {
                            CompanyUI.CardCompany = (CRM_Types.Company)cmbxCompany.SelectedItem;
                            CompanyUI.PublishCompanyAccounts();
                        }
                        else
                        {
                            if (ContactUI.CardContact.Id == 0)
                            {
                                CompanyUI.CardCompany = companyModel.GetCompanyByPhone(phone);
                                CompanyUI.PublishCompanyAccounts();
                            }
                        }
                        this.btnAssign.Visibility = Visibility.Hidden;
                    }
                    if (tabCtrl.SelectedIndex == CONTACT_TAB)
                    {
                        this.btnAssign.Visibility = Visibility.Visible;
                    }
                }
            }

            this.UpdateTopInfo();
        }

        private void CmbxCompanyBanks_DropDownOpened(object sender, EventArgs e)
        {
            CompanyUI.OpenBanksList(sender, null);
        }

        private void CmbxCompanyBanks_SelectedChanged(object sender, EventArgs e)
        {
            CompanyUI.CmbxCompanyBanks_SelectedChanged(sender, e);
        }
        /// <summary>
        /// Any focus on the card cancels the automatic close for good, since the timer is disposed
        /// rather than just paused.
        /// </summary>
        private void CustomerCard_GotFocus(object sender, RoutedEventArgs e)
        {
            if (closeTimer != null)
            {
                closeTimer.Stop();
                closeTimer.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// For a known contact, the company combo lists only that contact's companies, and the
        /// first one's Nick is shown in the header. For an unknown caller, the combo gets the
        /// result of GetCompanies(null), and the header shows the Name of the company found by
        /// phone.
        /// </summary>
        private void SetupCardOnFormLoaded()
        {
            if (ContactUI.CardContact.Id != 0)
            {
                cmbxCompany.ItemsSource = companyModel.GetCompanies(ContactUI.CardContact.CompanyIDList);
                if (ContactUI.CardContact.CompanyIDList.Count > 0)
                {
                    cmbxCompany.SelectedIndex = 0;
                    this.txblIncomingCompany.Text = companyModel.GetCompany(ContactUI.CardContact.CompanyIDList[0]).Nick;
                }
            }
            else
            {
                cmbxCompany.ItemsSource = companyModel.GetCompanies(null);
                this.txblIncomingCompany.Text = companyModel.GetCompanyByPhone(phone).Name;
            }
        }

        /// <summary>
        /// Refreshes the header line. On the contact tab, the phone shown is the given or incoming
        /// number if it is one of the contact's non-empty phones, otherwise the first of them. For
        /// example, with Phone1 "100", Phonemobile1 "200" and incoming "300", it shows "100" in
        /// black. If the contact has no phones, the incoming number is shown in red. On the company
        /// tab, the phone is hidden for a known contact, and the current company's Name is shown.
        /// </summary>
        public void UpdateTopInfo(string _phone = "")
        {
            this.txblIncomingCompany.Text = string.Empty;
            string curPhone = string.IsNullOrEmpty(_phone) ? phone : _phone;
            if (tabCtrl.SelectedIndex == CONTACT_TAB)
            {
                List<string> phones = new List<string>();
                if (!string.IsNullOrEmpty(ContactUI.CardContact.Phone1))
                {
                    phones.Add(ContactUI.CardContact.Phone1);
                }
                if (!string.IsNullOrEmpty(ContactUI.CardContact.Phone2))
                {
                    phones.Add(ContactUI.CardContact.Phone2);
                }
                if (!string.IsNullOrEmpty(ContactUI.CardContact.HomePhone))
                {
                    phones.Add(ContactUI.CardContact.HomePhone);
                }
                if (!string.IsNullOrEmpty(ContactUI.CardContact.Phonemobile1))
                {
                    phones.Add(ContactUI.CardContact.Phonemobile1);
                }
                if (!string.IsNullOrEmpty(ContactUI.CardContact.Phonemobile2))
                {
                    phones.Add(ContactUI.CardContact.Phonemobile2);
                }
                if (phones.Count == 0)
                {
                    txblIncomingPhone.Text = curPhone;
                    txblIncomingPhone.Foreground = Brushes.Red;
                }
                else
                {
                    if (phones.Contains(curPhone))
                    {
                        txblIncomingPhone.Text = curPhone;
                    }
                    else txblIncomingPhone.Text = phones[0];

                    txblIncomingPhone.Foreground = Brushes.Black;
                }
                txblIncomingPhone.Visibility = Visibility.Visible;
                if (this.ContactUI.CardContact.CompanyIDList.Count > 0)
                {
                    this.txblIncomingCompany.Text = companyModel.GetCompany(ContactUI.CardContact.CompanyIDList[0]).Nick;
                }

            }
            if (tabCtrl.SelectedIndex == COMPANY_TAB)
            {
                if (ContactUI.CardContact.Id != 0)
                {
                    txblIncomingPhone.Visibility = Visibility.Collapsed;
                }

                txblIncomingCompany.Text = CompanyUI.CardCompany.Name;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Defaults to "CardContact", the property the card's bindings refresh most often.
        /// </summary>
        public void NotifyPropertyChanged(String propertyName = "CardContact")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event CustomerCardClosedHandler EventCustomerCardClosed;


        #region C U S T O M E R   C A R D   M E T H O D S 
        private void BtnOpenCompanies_Click(object sender, RoutedEventArgs e)
        {

            CompanyUI.OpenCompaniesList(sender, e);
        }
        private void ChbxAsMain_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Stores the choice in the shared settings straight away, but only writes them to disk
        /// once the card is no longer topmost, so the initial check made in CustomerCard_Loaded
        /// does not cause a save.
        /// </summary>
        private void RbtByName_Checked(object sender, RoutedEventArgs e)
        {
            this.companySortProperty = "NameNick";
            core.settings.CustomerCardSetts.ShowCompanyNickOnly = false;
            if (!this.Topmost)
            {
                core.SaveSettings();
            }
        }
        private void RbtByNick_Checked(object sender, RoutedEventArgs e)
        {
            this.companySortProperty = "Nick";
            core.settings.CustomerCardSetts.ShowCompanyNickOnly = true;
            if (!this.Topmost)
            {
                core.SaveSettings();
            }
        }
        /// <summary>
        /// The new account is tied to the current company by Id and selected at once, so it can be
        /// edited before being applied.
        /// </summary>
        private void BtnAccountAdd_Click(object sender, RoutedEventArgs e)
        {
            this.CompanyUI.Accounts.Add(new Account() { CompanyID = this.CompanyUI.CardCompany.Id });
            this.cmbxCompanyAccounts.SelectedItem = this.CompanyUI.Accounts.Last();
        }
        private void BtnAccountRemove_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Application.Current.FindResource("deleteAccount").ToString(),
                    Application.Current.FindResource("deleteHeader").ToString(),
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                this.CompanyUI.RemoveCompanyAccount(sender, e);
            }
        }
        private void BtnAccountApply_Click(object sender, RoutedEventArgs e)
        {
            this.CompanyUI.AccountApply(sender, e);
        }

        private void BtnAccountCancel_Click(object sender, RoutedEventArgs e)
        {
            this.CompanyUI.AccountCancel(sender, e);
        }

        private void CmbxCompanyAccountCurrency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.CompanyUI.CmbxCompanyAccountCurrency_SelectionChanged(sender, e);
        }
        public void CmbxCompanyAccounts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.CompanyUI.CompanyAccounts_SelectionChanged(sender, e);
        }

        /// <summary>
        /// Makes the double-clicked company contact the current contact. It selects the matching
        /// entry in the incoming-contacts combo when the contact's Id is among foundContacts, fills
        /// the company combo for the current company, and switches to the contact tab.
        /// </summary>
        private void LvCompanyContacts_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (lvCompanyContacts.SelectedItem != null)
            {
                ContactUI.CardContact = (CRM_Types.Contact)lvCompanyContacts.SelectedItem;
                int selectedContactIndex = -1;
                // If the contact is not among foundContacts, the combo is left with no selection.
                if (ContactUI.foundContacts.Count > 0)
                {
                    for (int i = 0; i < ContactUI.foundContacts.Count; i++)
                    {
                        if (ContactUI.foundContacts[i].Id == ContactUI.CardContact.Id)
                        {
                            selectedContactIndex = i;
                            break;
                        }
                    }
                }
                this.customerCard.cmbxIncomingContacts.SelectedIndex = selectedContactIndex;
                ContactUI.PublishCompanyComboboxByCompany(CompanyUI.CardCompany);
                this.tabCtrl.SelectedIndex = CONTACT_TAB;
                ContactUI.NotifyPropertyChanged("CardContact");
            }
        }

        /// <summary>
        /// Enter runs a search only while the search box has focus.
        /// </summary>
        private void EnterKeyOnSearchTextbox(object sender, ExecutedRoutedEventArgs e)
        {
            if (txbSearchPhone.IsKeyboardFocused || txbSearchPhone.IsFocused)
            {
                this.ButtonFind_Click(sender, e);
            }
        }
        /// <summary>
        /// Clears and hides the search result list of the tab that is currently open.
        /// </summary>
        private void CommandCloseContactLV_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.tabCtrl.SelectedIndex == CONTACT_TAB)
            {
                this.lvContactSearchResults.ItemsSource = null;
                this.lvContactSearchResults.Visibility = Visibility.Hidden;
            }
            if (this.tabCtrl.SelectedIndex == COMPANY_TAB)
            {
                this.lvCompanySearchResults.ItemsSource = null;
                this.lvCompanySearchResults.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Unlike the radio buttons, this setting is saved at once, whether or not the card is
        /// still topmost.
        /// </summary>
        private void ChbxSaveToServerContacts_Click(object sender, RoutedEventArgs e)
        {
            if (chbxSaveToServerContacts.IsChecked == true)
            {
                core.settings.CustomerCardSetts.SaveCardContactToServerSpeedDial = true;
            }
            else core.settings.CustomerCardSetts.SaveCardContactToServerSpeedDial = false;
            core.SaveSettings();
        }

        public string selectedPhoneToCall;
        /// <summary>
        /// The phone box's Tag holds its row index, and the call button is moved next to that row.
        /// For example, Tag 2 gives a top margin of 15 + 33 × 2 = 81.
        /// </summary>
        private void TxbPhones_GotFocus(object sender, RoutedEventArgs e)
        {
            this.selectedPhoneToCall = (sender as TextBox).Text;
            if ((sender as TextBox).Tag != null)
            {
                int tag = System.Convert.ToInt16((sender as TextBox).Tag);
                this.btnCall.Margin = new Thickness(0, 15 + 33 * tag, 5, 0);
            }
        }
        public string selectedEmailToSend;
        private void TxbEmail_GotFocus(object sender, RoutedEventArgs e)
        {
            this.selectedEmailToSend = (sender as TextBox).Text;
        }
        /// <summary>
        /// Choosing another incoming contact repeats the load-time company setup for it and
        /// refreshes the bindings.
        /// </summary>
        private void CmbxIncomingContacts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbxIncomingContacts.SelectedItem != null)
            {
                ContactUI.CardContact = (CRM_Types.Contact)cmbxIncomingContacts.SelectedItem;
                SetupCardOnFormLoaded();
                ContactUI.NotifyPropertyChanged("CardContact");
            }
        }
        /// <summary>
        /// Clicking the contacts combo expands the card and hides any open contact search results.
        /// </summary>
        private void CmbxIncomingContacts_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Height = expandedHeight;
            if(lvContactSearchResults!=null)
            {
                lvContactSearchResults.Visibility = Visibility.Hidden;
            }
        }
        #endregion
    }
}
