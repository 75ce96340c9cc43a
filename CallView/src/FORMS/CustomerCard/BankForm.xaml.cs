/*
 * Shows a bank's fields in the text boxes and, on Apply, copies them back, either into the given
 * BankInfo, which core.bankModel then updates, or into a new one, which it inserts. The form
 * closes after either call.
 */
using System.Windows;
using CRM_Types;

namespace CallView.FORMS.CustomerCard
{
    /// <summary>
    /// Adds a bank, or edits the one given, through core.bankModel.
    /// </summary>
    public partial class BankForm : Window
    {
        private Core.Core core;
        private BankInfo bank;

        public BankForm(Core.Core core, BankInfo bank)
        {
            InitializeComponent();
            this.core = core;
            this.bank = bank;
            if (bank != null)
            {
                txbName.Text = bank.Name;
                txbBankID.Text = bank.BankID;
                txbCountry.Text = bank.Country;
                txbPostIndex.Text = bank.Postindex;
                txbCity.Text = bank.City;
                txbAddress.Text = bank.Address;
            }
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // Editing writes straight into the caller's object, so its fields change before
            // UpdateBank runs and stay changed even if that call fails.
            BankInfo edited = bank ?? new BankInfo();
            edited.Name = txbName.Text;
            edited.BankID = txbBankID.Text;
            edited.Country = txbCountry.Text;
            edited.Postindex = txbPostIndex.Text;
            edited.City = txbCity.Text;
            edited.Address = txbAddress.Text;
            if (bank == null)
                core.bankModel.InsertBank(edited);
            else
                core.bankModel.UpdateBank(edited);
            Close();
        }
    }
}
