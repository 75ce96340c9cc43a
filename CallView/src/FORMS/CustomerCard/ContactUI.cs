/*
 * Drives the contact half of the customer card. It finds contacts by incoming phone or by free
 * text, shows them in the incoming-contacts combo and a search result list, and inserts, updates
 * or deletes CardContact through contactModel. foundContacts is the shared result list: search
 * methods replace it, add and update rebuild it by phone, RemoveContact takes out the deleted
 * entry, and the combo is rebound to it after each change. When the save-to-server box is checked,
 * add and update also pass the contact to core as speed-dial entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


using CallView.CallCenterService;
using CRM_Types;


namespace CallView.FORMS.CustomerCard
{
    public class ContactUI : INotifyPropertyChanged
    {
        private CustomerCard customerCard;

        /// <summary>
        /// Public and also reached as customerCard.ContactUI.foundContacts, so RemoveContact and
        /// outside code change the same list.
        /// </summary>
        public List<Contact> foundContacts { get; set; }
        public Contact CardContact { get; set; }

        public ContactUI(CustomerCard customerCard)
        {
            this.customerCard = customerCard;
            foundContacts = new List<Contact>();
            CardContact = new Contact();
        }

        #region Card Contact Actions

        public void AddContact(object sender, RoutedEventArgs e)
        {
            // The server copy and the combo refresh run only when InsertContact returns true; the
            // notify at the end always runs.
            if (customerCard.contactModel.InsertContact(CardContact))
            {
                // IsChecked is a nullable bool, and Convert.ToBoolean turns the unset state into
                // false.
                if (Convert.ToBoolean(customerCard.chbxSaveToServerContacts.IsChecked)) {
                    ServerSimplifiedContact serverSimpleContact = new ServerSimplifiedContact(CardContact, customerCard.core);
                    customerCard.core?.SaveSpeedDialRequestHandler(serverSimpleContact.speedDialContacts);
                }
                // Each empty phone is sent as "x", so the list always has five entries. For
                // example, Phone1 "123" with all other phones empty gives {"123","x","x","x","x"}.
                foundContacts = customerCard.contactModel.GetContactByAllPhones(new List<string> {
                        !String.IsNullOrEmpty(CardContact.Phone1) ? CardContact.Phone1 : "x",
                        !String.IsNullOrEmpty(CardContact.Phone2) ? CardContact.Phone2 : "x",
                        !String.IsNullOrEmpty(CardContact.Phonemobile1) ? CardContact.Phonemobile1 : "x",
                        !String.IsNullOrEmpty(CardContact.Phonemobile2) ? CardContact.Phonemobile2 : "x",
                        !String.IsNullOrEmpty(CardContact.HomePhone) ? CardContact.HomePhone : "x" });
                customerCard.cmbxIncomingContacts.ItemsSource = null;
                customerCard.cmbxIncomingContacts.ItemsSource = foundContacts;
                // Selects the last entry of the returned list, and only when the list is not
                // empty.
                if (foundContacts.Count > 0) { customerCard.cmbxIncomingContacts.SelectedIndex = foundContacts.Count - 1; }
            }
            NotifyPropertyChanged("CardContact");
        }

        public void UpdateContact(object sender, RoutedEventArgs e)
        {
            // The server save runs before UpdateContact and does not depend on the database
            // update's outcome.
            if (Convert.ToBoolean(customerCard.chbxSaveToServerContacts.IsChecked))
            {
                ServerSimplifiedContact serverSimpleContact = new ServerSimplifiedContact(CardContact, customerCard.core);
                customerCard.core?.SaveSpeedDialRequestHandler(serverSimpleContact.speedDialContacts);
            }
            customerCard.contactModel.UpdateContact(CardContact);
            foundContacts = customerCard.contactModel.GetContactByAllPhones(new List<string> {
                        !String.IsNullOrEmpty(CardContact.Phone1) ? CardContact.Phone1 : "x",
                        !String.IsNullOrEmpty(CardContact.Phone2) ? CardContact.Phone2 : "x",
                        !String.IsNullOrEmpty(CardContact.Phonemobile1) ? CardContact.Phonemobile1 : "x",
                        !String.IsNullOrEmpty(CardContact.Phonemobile2) ? CardContact.Phonemobile2 : "x",
                        !String.IsNullOrEmpty(CardContact.HomePhone) ? CardContact.HomePhone : "x" });
            // Index 0 is kept when no returned contact has CardContact's Id. For example, if the
            // match is third in the list, index 2 is selected.
            int indexForSelected = 0;
            if (foundContacts.Count > 0)
            {
                for (int i = 0; i < foundContacts.Count; i++)
                {
                    if (foundContacts[i].Id == CardContact.Id)
                    {
                        indexForSelected = i;
                        break;
                    }
                }
            }
            customerCard.cmbxIncomingContacts.ItemsSource = null;
            customerCard.cmbxIncomingContacts.ItemsSource = foundContacts;
            customerCard.cmbxIncomingContacts.SelectedIndex = indexForSelected;
            NotifyPropertyChanged("CardContact");
        }

        public void RemoveContact(object sender, RoutedEventArgs e)
        {
            // The Id is kept before the delete, because CardContact is then reloaded from the
            // store by that Id and the same Id is used to find the entry in foundContacts.
            int cardId = CardContact.Id;

            customerCard.contactModel.DeleteContact(CardContact);
            CardContact = customerCard.contactModel.GetContact(cardId);

            // Only the first entry with that Id is removed; the list is then rebound and its first
            // row is selected if any are left.
            for (int i = 0; i < customerCard.ContactUI.foundContacts.Count; i++)
            {
                if (customerCard.ContactUI.foundContacts[i].Id == cardId)
                {
                    customerCard.ContactUI.foundContacts.RemoveAt(i);
                    break;
                }
            }

            customerCard.cmbxIncomingContacts.ItemsSource = null;
            customerCard.cmbxIncomingContacts.ItemsSource = customerCard.ContactUI.foundContacts;
            if (customerCard.ContactUI.foundContacts.Count > 0)
            {
                customerCard.cmbxIncomingContacts.SelectedIndex = 0;
            }
            NotifyPropertyChanged("CardContact");
        }
        public void AssignPhone(object sender, RoutedEventArgs e)
        {
            if (CardContact == null) { CardContact = new Contact(); }
            // The menu item's Tag chooses the field: 0 Phone1, 1 Phone2, 2 HomePhone, 3
            // Phonemobile1, 4 Phonemobile2. A null Tag converts to 0, and any other number changes
            // nothing but still notifies.
            short tag = Convert.ToInt16(((MenuItem)sender).Tag);
            switch (tag)
            {
                case 0: CardContact.Phone1 = customerCard.phone; break;
                case 1: CardContact.Phone2 = customerCard.phone; break;
                case 2: CardContact.HomePhone = customerCard.phone; break;
                case 3: CardContact.Phonemobile1 = customerCard.phone; break;
                case 4: CardContact.Phonemobile2 = customerCard.phone; break;
                default: break;
            }
            NotifyPropertyChanged("CardContact");
        }

        #endregion CardContactActions

        #region Contact Actions
        /// <summary>
        /// Returns false for a null or empty phone. With the web lookup on, foundContacts is
        /// replaced by a new list that holds the current CardContact only for a result with Code 0.
        /// Otherwise the database is searched by phone. A hit shows the first contact; no hit
        /// clears the card.
        /// </summary>
        public bool GetContactByPhone(string phone)
        {
            if (string.IsNullOrEmpty(phone))
            {
                return false;
            }
            if (customerCard.core.settings.CustomerCardSetts.GetDataFromWebServer)
            {
                foundContacts = new List<Contact>();
                // When webDataGetter is not ready, the list stays empty and the card is cleared
                // below.
                if (customerCard.webDataGetter.IsReady)
                {
                    ResultStatus tmpRes = customerCard.webDataGetter.GetClientInfo(customerCard, phone, customerCard.core);
                    if(tmpRes != null)
                    {
                        if (tmpRes.Code == 0)
                        {
                            // The list receives the current CardContact object itself, not a new
                            // contact.
                            foundContacts.Add(CardContact);
                        }
                    }
                }
            }
            else
            {
                foundContacts = customerCard.contactModel.GetContact(phone);
            }
            if (foundContacts.Count >= 1)
            {
                CardContact = foundContacts[0];
                customerCard.cmbxIncomingContacts.ItemsSource = foundContacts;
                customerCard.cmbxIncomingContacts.DisplayMemberPath = "FirstLastConcatated";
                customerCard.cmbxIncomingContacts.SelectedIndex = 0;
                NotifyPropertyChanged("CardContact");
                return true;
            }
            else if (foundContacts.Count == 0)
            {
                CardContact = new Contact();
                NotifyPropertyChanged("CardContact");
                return false;
            }
            else return false;
        }

        /// <summary>
        /// Returns the number of matches. One match loads the card. Zero matches reset it to a new
        /// Contact. With several matches CardContact is not changed here; the incoming combo shows
        /// the first row while the result list waits for a pick. Both lists are bound to the same
        /// foundContacts, so their row indexes agree.
        /// </summary>
        public int GetContactByAny(string somethingToFind)
        {
            foundContacts = customerCard.contactModel.GetContact(somethingToFind);
            if (foundContacts.Count == 1)
            {
                CardContact = foundContacts[0];
                // With exactly one match the notify runs twice: here and again at the end.
                NotifyPropertyChanged("CardContact");
            }
            if (foundContacts.Count == 0)
            {
                CardContact = new Contact();
            }
            else
            {
                customerCard.lvContactSearchResults.ItemsSource = null;
                customerCard.lvContactSearchResults.ItemsSource = foundContacts;
            }
            customerCard.cmbxIncomingContacts.ItemsSource = null;
            customerCard.cmbxIncomingContacts.ItemsSource = foundContacts;
            if (foundContacts.Count > 0)
            {
                customerCard.cmbxIncomingContacts.SelectedIndex = 0;
            }
            NotifyPropertyChanged("CardContact");
            return foundContacts.Count;
        }

        public void FindContact(string somethingToFind)
        {            
            if (!string.IsNullOrEmpty(somethingToFind))
            {
                // Several matches open the result list; zero or one fill the company combo from
                // CardContact's CompanyIDList.
                if (GetContactByAny(somethingToFind) > 1)
                {
                    customerCard.lvContactSearchResults.SelectionChanged += LvSearchResults_SelectionChanged;
                    customerCard.lvContactSearchResults.Visibility = Visibility.Visible;
                    List<Company> company = customerCard.companyModel.GetCompanies(CardContact.CompanyIDList);
                    if (company.Count > 0) CardContact.Company = company[0].Name;
                }
                else
                {
                    customerCard.cmbxCompany.ItemsSource = null;
                    customerCard.cmbxCompany.ItemsSource = customerCard.companyModel.GetCompanies(CardContact.CompanyIDList);
                    // Both counts are checked so that index 0 is selected and a name is copied
                    // only when the contact has companies and the lookup returned at least one.
                    if (CardContact.CompanyIDList.Count > 0 && customerCard.cmbxCompany.Items.Count > 0)
                    {
                        customerCard.cmbxCompany.SelectedIndex = 0;
                        CardContact.Company = customerCard.companyModel.GetCompanies(CardContact.CompanyIDList)[0].Name;
                    }
                    NotifyPropertyChanged("CardContact");
                }
            }
        }

        public void LvSearchResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Detaches itself, so this pick finishes the search that FindContact opened.
            customerCard.lvContactSearchResults.SelectionChanged -= LvSearchResults_SelectionChanged;
            customerCard.lvContactSearchResults.Visibility = Visibility.Hidden;
            CardContact = (Contact)customerCard.lvContactSearchResults.SelectedItem;
            // Mirrors the pick in the incoming combo by index, which works because both lists were
            // bound to foundContacts.
            customerCard.cmbxIncomingContacts.SelectedIndex = customerCard.lvContactSearchResults.SelectedIndex;
            
            customerCard.cmbxCompany.ItemsSource = null;
            customerCard.cmbxCompany.ItemsSource = customerCard.companyModel.GetCompanies(CardContact.CompanyIDList);
            if (CardContact.CompanyIDList.Count > 0)
            {
                customerCard.cmbxCompany.SelectedIndex = 0;
            }
            NotifyPropertyChanged("CardContact");
        }

        public void GetContactById(int Id)
        {
            CardContact = customerCard.contactModel.GetContact(Id);
            NotifyPropertyChanged("CardContact");
        }

        public void OpenCompaniesList(object sender, RoutedEventArgs e)
        {
            customerCard.cmbxCompany.ItemsSource = null;
            customerCard.cmbxCompany.ItemsSource = customerCard.companyModel.GetCompanies(null);
            // Rows are shown and sorted by the property named in customerCard.companySortProperty.
            customerCard.cmbxCompany.DisplayMemberPath = customerCard.companySortProperty;
            customerCard.cmbxCompany.Items.SortDescriptions.Add(new SortDescription(customerCard.companySortProperty, ListSortDirection.Ascending));
            customerCard.cmbxCompany.IsDropDownOpen = true;
            customerCard.cmbxCompany.DropDownClosed += CmbxCompany_DropDownClosed;
        }
        private void CmbxCompany_DropDownClosed(object sender, EventArgs e)
        {
            if (customerCard.cmbxCompany.SelectedItem != null)
            {
                // After the default company is set, the combo is rebound to the contact's own
                // companies rather than the full list.
                CardContact.SetDefaultCompany(((Company)customerCard.cmbxCompany.SelectedItem).Id);
                customerCard.cmbxCompany.ItemsSource = null;
                customerCard.cmbxCompany.ItemsSource = customerCard.companyModel.GetCompanies(CardContact.CompanyIDList);
                if (CardContact.CompanyIDList.Count > 0) { customerCard.cmbxCompany.SelectedIndex = 0; }
            }
            customerCard.cmbxCompany.DropDownClosed -= CmbxCompany_DropDownClosed;
        }
        public void PublishCompanyComboboxByCompany(Company company)
        {
            customerCard.cmbxCompany.ItemsSource = null;
            customerCard.cmbxCompany.ItemsSource = customerCard.companyModel.GetCompanies(CardContact.CompanyIDList);
            // The index comes from CompanyIDList, so it points at the right row only while
            // GetCompanies returns companies in ID-list order. A company that is not in the list
            // gives -1, which clears the selection.
            customerCard.cmbxCompany.SelectedIndex = CardContact.CompanyIDList.IndexOf(company.Id);
        }
        #endregion ContactActions

        #region NotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Unlike CompanyUI's version, this reloads nothing: it only refreshes the top info and
        /// raises the event.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName = "CardContact")
        {
            customerCard.UpdateTopInfo("");
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion NotifyPropertyChanged
    }
}
