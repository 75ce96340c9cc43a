/*
 * Ties a company card to the controls of a CustomerCard window. It loads a company found by search
 * or picked from a dropdown, then fills that company's accounts and contacts and keeps the bank
 * and currency combos in step with the selected account. Each load sets CardCompany first and then
 * calls PublishCompanyAccounts and PublishCompanyContacts, since both of them read CardCompany.
 * The dropdown and result-list picks attach a handler when the list opens, and that handler
 * detaches itself, so each opening handles one pick. NotifyPropertyChanged also reloads the
 * contacts and refreshes the card's top info before it raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CallView.CallCenterService;
using CRM_Types;


namespace CallView.FORMS.CustomerCard
{
    /// <summary>
    /// Keeps no store of its own: every query and write goes through the models and controls
    /// reached via the CustomerCard passed to the constructor.
    /// </summary>
    public class CompanyUI : INotifyPropertyChanged
    {
        private CustomerCard customerCard;

        public Company CardCompany { get; set; }
        public ObservableCollection<Account> Accounts { get; set; }
        public ObservableCollection<BankInfo> AllCurrencies { get; set; }
        public ObservableCollection<Contact> CompanyContacts { get; set; }

        public CompanyUI(CustomerCard customerCard)
        {
            this.customerCard = customerCard;
            CardCompany = new Company();
            Accounts = new ObservableCollection<Account>();
            CompanyContacts = new ObservableCollection<Contact>();
        }

        #region Company Actions
        public void AddCompanyCompany(object sender, RoutedEventArgs e)
        {
            // Inserts CardCompany as it currently stands; the notify that follows reloads the
            // contact list by the company's name.
            customerCard.companyModel.InsertCompany(CardCompany);
            NotifyPropertyChanged("CardCompany");
        }
        public void UpdateCompanyCompany(object sender, RoutedEventArgs e)
        {
            customerCard.companyModel.UpdateCompany(CardCompany);
            NotifyPropertyChanged("CardCompany");
        }
        public void RemoveCompanyCompany(object sender, RoutedEventArgs e)
        {
            customerCard.companyModel.DeleteCompany(CardCompany);
            NotifyPropertyChanged("CardCompany");
        }

        /// <summary>
        /// Returns true on one or more matches. With several, the result list is shown and the pick
        /// is finished in LvSearchResults_SelectionChanged. With exactly one, it loads at once.
        /// Null, empty or no match returns false and leaves CardCompany as it was.
        /// </summary>
        public bool FindCompany(string somethingToFind)
        {
            if (!string.IsNullOrEmpty(somethingToFind))
            {
                List<Company> found = customerCard.companyModel.GetFittingCompanies(somethingToFind);
                if (found.Count > 1)
                {
                    // Setting ItemsSource to null before assigning it makes the list drop its old
                    // rows and bind to the new result.
                    customerCard.lvCompanySearchResults.ItemsSource = null;
                    customerCard.lvCompanySearchResults.ItemsSource = found;
                    // The handler removes itself on the first selection change, so each search
                    // with several results waits for one pick.
                    customerCard.lvCompanySearchResults.SelectionChanged += LvSearchResults_SelectionChanged;
                    customerCard.lvCompanySearchResults.Visibility = Visibility.Visible;
                    return true;
                }
                else if (found.Count == 1)
                {
                    // A single match skips the result list; accounts and contacts are loaded right
                    // away, accounts first.
                    CardCompany = found[0];
                    PublishCompanyAccounts();
                    PublishCompanyContacts();
                    return true;
                }
                else return false;
            }
            else return false;
        }
        private void LvSearchResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            customerCard.lvCompanySearchResults.SelectionChanged -= LvSearchResults_SelectionChanged;
            customerCard.lvCompanySearchResults.Visibility = Visibility.Hidden;
            CardCompany = (Company)customerCard.lvCompanySearchResults.SelectedItem;
            PublishCompanyAccounts();
            PublishCompanyContacts();
        }

        public void OpenCompaniesList(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // The bank combo is filled from core.AllBanks only on its first opening; OpenBanksList
            // refreshes that list later.
            if (customerCard.cmbxCompanyBanks.ItemsSource == null)
            {
                customerCard.cmbxCompanyBanks.ItemsSource = customerCard.core.AllBanks;
            }

            customerCard.cmbxCompanyCompanies.ItemsSource = null;
            // Called here with null, whereas ContactUI passes a contact's CompanyIDList to narrow
            // the result.
            customerCard.cmbxCompanyCompanies.ItemsSource = customerCard.companyModel.GetCompanies(null);
            customerCard.cmbxCompanyCompanies.DisplayMemberPath = "Name";
            customerCard.cmbxCompanyCompanies.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            customerCard.cmbxCompanyCompanies.Visibility = Visibility.Visible;
            customerCard.cmbxCompanyCompanies.IsDropDownOpen = true;
            customerCard.cmbxCompanyCompanies.DropDownClosed += CompanyList_DropDownClosed;
            Mouse.OverrideCursor = null;
        }
        private void CompanyList_DropDownClosed(object sender, System.EventArgs e)
        {
            // Closing the dropdown without a choice leaves CardCompany unchanged, but the handler
            // is still detached and the combo hidden.
            if (customerCard.cmbxCompanyCompanies.SelectedItem != null)
            {
                CardCompany = (Company)customerCard.cmbxCompanyCompanies.SelectedItem;
                PublishCompanyAccounts();
                PublishCompanyContacts();
            }
            customerCard.cmbxCompanyCompanies.DropDownClosed -= CompanyList_DropDownClosed;
            customerCard.cmbxCompanyCompanies.Visibility = Visibility.Hidden;
        }

        private void PublishCompanyContacts()
        {
            customerCard.lvCompanyContacts.ItemsSource = null;
            // Contacts are looked up by the company's Name, not by its Id, so renaming a company
            // changes which contacts appear here.
            CompanyContacts = new ObservableCollection<Contact>(customerCard.contactModel.GetContact(CardCompany.Name));
            customerCard.lvCompanyContacts.ItemsSource = CompanyContacts;
        }
        #endregion Company Actions

        #region BankAccountCurrency Actions
        public void OpenBanksList(object sender, RoutedEventArgs e)
        {
            // Reloads the banks from bankModel and replaces core.AllBanks, so GetBankListIndex
            // searches the fresh list.
            customerCard.core.AllBanks = new ObservableCollection<BankInfo>(customerCard.bankModel.GetBanks());
            customerCard.cmbxCompanyBanks.ItemsSource = null;
            customerCard.cmbxCompanyBanks.ItemsSource = customerCard.core.AllBanks;
        }
        public void CmbxCompanyBanks_SelectedChanged(object sender, EventArgs e)
        {
            if (customerCard.cmbxCompanyBanks.SelectedItem != null)
            {
                BankInfo bank = (BankInfo)customerCard.cmbxCompanyBanks.SelectedItem;
                // This only changes the selected account object in memory; nothing is written to
                // the store here.
                CardCompany.SelectedAccount.Bank = bank;
            }
        }

        /// <summary>
        /// Reloads the bank by BankInfoID, selects its row in the bank combo, and sets the currency
        /// combo from the Currency enum's numeric value. For example, a currency whose value is 2
        /// selects the third row, so the combo's rows must follow the order of the enum.
        /// </summary>
        private void PopulateCompanyBankForSelectedAccount()
        {
            if (CardCompany.SelectedAccount != null)
            {
                CardCompany.SelectedAccount.Bank = customerCard.core.bankModel.GetBank(CardCompany.SelectedAccount.BankInfoID);
                customerCard.cmbxCompanyBanks.SelectedIndex = GetBankListIndex(CardCompany.SelectedAccount.Bank.Id);
                customerCard.cmbxCompanyAccountCurrency.SelectedIndex = (int)CardCompany.SelectedAccount.Currency;
            }
        }
        /// <summary>
        /// Linear search over core.AllBanks. It returns -1 when no bank has that Id or the list is
        /// empty, and WPF treats that index as no selection.
        /// </summary>
        private int GetBankListIndex(int bankInfoId)
        {
            foreach (BankInfo b in customerCard.core.AllBanks)
            {
                if (b.Id == bankInfoId)
                {
                    return customerCard.core.AllBanks.IndexOf(b);
                }
            }
            return -1;
        }

        /// <summary>
        /// After this method runs, SelectedAccount is never null. When the company has accounts,
        /// the first one is selected and its bank and currency are shown. When it has none, a new
        /// unsaved account named Main is added as the only row, and the combo is left blank with
        /// index -1.
        /// </summary>
        public void PublishCompanyAccounts()
        {
            customerCard.cmbxCompanyAccounts.ItemsSource = null;
            // Accounts are fetched by CardCompany.Id, so a company that was never inserted can
            // only get the new Main account.
            Accounts = new ObservableCollection<Account>(customerCard.core.accountModel.GetAccounts(CardCompany.Id));
            CardCompany.SelectedAccount = new Account() { Name = "Main" };
            if (Accounts.Count > 0)
            {
                CardCompany.SelectedAccount = Accounts[0];
                customerCard.cmbxCompanyAccounts.ItemsSource = Accounts;
                customerCard.cmbxCompanyAccounts.SelectedIndex = 0;
                PopulateCompanyBankForSelectedAccount();
            }
            else
            {
                Accounts.Add(CardCompany.SelectedAccount);
                CardCompany.SelectedAccount = Accounts[0];
                customerCard.cmbxCompanyAccounts.ItemsSource = Accounts;
                customerCard.cmbxCompanyAccounts.SelectedIndex = -1;
                // Only the branch with no accounts notifies here; the other branch relies on the
                // caller's own notify.
                NotifyPropertyChanged("CardCompany");
            }
        }
        public void CompanyAccounts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the combo has no selection, and
            // PopulateCompanyBankForSelectedAccount then skips because of its null check.
            CardCompany.SelectedAccount = (Account)customerCard.cmbxCompanyAccounts.SelectedItem;
            PopulateCompanyBankForSelectedAccount();
            NotifyPropertyChanged("CardCompany");
        }
        public void CmbxCompanyAccountCurrency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (customerCard.cmbxCompanyAccountCurrency.SelectedItem != null)
            {
                CardCompany.SelectedAccount.Currency = (Currency)customerCard.cmbxCompanyAccountCurrency.SelectedItem;
            }
            else
            {
                // No currency picked falls back to LEI (RON).
                CardCompany.SelectedAccount.Currency = Currency.LEI;
            }
        }

        /// <summary>
        /// Deleting the company's last account makes PublishCompanyAccounts add a new Main account
        /// again.
        /// </summary>
        public void RemoveCompanyAccount(object sender, RoutedEventArgs e)
        {
            customerCard.core.accountModel.DeleteAccount(CardCompany.SelectedAccount);
            PublishCompanyAccounts();
        }

        public void AccountApply(object sender, RoutedEventArgs e)
        {
            if (CardCompany.SelectedAccount != null)
            {
                // An account counts as stored when looking it up by its IBAN returns a non-empty
                // IBAN. Otherwise it is inserted under the current company's Id.
                if (!string.IsNullOrEmpty(customerCard.core.accountModel.GetAccount(CardCompany.SelectedAccount.IBAN).IBAN))
                {
                    customerCard.core.accountModel.UpdateAccount(CardCompany.SelectedAccount);
                }
                else
                {
                    CardCompany.SelectedAccount.CompanyID = CardCompany.Id;
                    customerCard.core.accountModel.InsertAccount(CardCompany.SelectedAccount);
                }
            }
            // Reloading replaces SelectedAccount with the first stored account, and the bank and
            // currency combos are then set from that account.
            PublishCompanyAccounts();
            PopulateCompanyBankForSelectedAccount();
        }
        public void AccountCancel(object sender, RoutedEventArgs e)
        {
        }
        #endregion BankAccountCurrency Actions

        #region NotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every call runs a contact query through PublishCompanyContacts, even when only the
        /// account part changed.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName = "CardCompany")
        {
            PublishCompanyContacts();
            customerCard.UpdateTopInfo("");
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion NotifyPropertyChanged
    }
}
