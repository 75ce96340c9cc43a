/*
 * Persists a company's bank account in the public Accounts table and keeps each related object in
 * step with the integer column that stores it: setting Bank also sets BankInfoID, and Currency
 * reads and writes CurrencyID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CRM_Types
{
    [Table("Accounts", Schema = "public")]
    public class Account
    {
        [NotMapped]
        private BankInfo bank;

        [Key]
        [Column("Id")]
        public int Id { get; set; }

        public int CompanyID { get; set; }
        public string Name { get; set; }
        public int AccountDisplayIndex { get; set; }
        public string IBAN { get; set; }
        public string AccountNr { get; set; }   //Номер текущего счета
        public string CorAccountNr { get; set; }   // Номер корр. счета

        [NotMapped]
        public BankInfo Bank
        {
            get
            {
                return bank;
            }
            set
            {
                // The value must not be null, because its Id is read before the field is set; the
                // ID is copied only at this moment.
                BankInfoID = value.Id;
                bank = value;
            }
        }
        public int BankInfoID { get; set; }

        /// <summary>
        /// Maps by enum position, so CurrencyID 1 reads as EUR and setting LEI stores 2.
        /// </summary>
        [NotMapped] public Currency Currency { get { return (Currency)CurrencyID; } set { CurrencyID = Convert.ToInt32(value); } }  
        public int CurrencyID { get; set; }  
        [NotMapped] public DateTime CreationDate { get; set; }  
        [NotMapped] public string Comment { get; set; }

        public Account()
        {
            Bank = new BankInfo();            
        }

    }
}
