/*
 * Persists a person contact in the Contacts table, with phones, messenger handles, a photo and
 * in-memory lists of accounts, services and card products. Company links are held in two forms:
 * CompanyIDList holds the ordered IDs, and CompanyIDs holds the same IDs as a comma-separated
 * string. Setting CompanyIDs parses the string into the list, while SetDefaultCompany and
 * RemoveCompany edit the list and then rebuild the string through UpdateCompanyIDs. The
 * constructor must run before CompanyIDs is set, because the setter adds to CompanyIDList.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace CRM_Types
{
    [Table("Contacts")]
    public class Contact : T_Address
    {
        public List<int> CompanyIDList;
        public string companyIDs;
        private DateTime birthday;

        [Key] public int Id { get; set; }
        public string Titleoffcourtesy { get; set; }  //0 - м 1 - ж
        public string Firstname { get; set; }
        public string Middlename { get; set; }
        public string Lastname { get; set; }
        public string Title { get; set; }
        [NotMapped] public string SecretWord { get; set; }
        public string Idno { get; set; }
        [NotMapped] public string ContractNo { get; set; }
        [NotMapped] public string Age { get; set; }
        public int Customerid { get; set; } // is contact a person or entiry and what type of entity  
        public string Company { get; set; }  //need to be changed to CompanyID in the future
        public string CompanyIDs  //need to be changed to CompanyIDList in the future
        {
            get { return companyIDs; }
            set {
                // Parsing only adds IDs missing from the list, so "3,5,x,3" on an empty list gives
                // [3,5], skipping the non-number and the duplicate; IDs absent from the new string
                // stay in the list, and null leaves the list unchanged.
                if (value != null)
                {
                    foreach (var comp in value.Split(','))
                    {
                        int result = -1;
                        if (Int32.TryParse(comp, out result))
                        {
                            if (CompanyIDList.Contains(result) == false)
                                CompanyIDList.Add(result);
                        }
                    }
                }
                companyIDs = value; }
        }  //need to be changed to CompanyIDList in the future
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string HomePhone { get; set; }
        public string Phonemobile1 { get; set; }
        public string Phonemobile2 { get; set; }
        public string Fax { get; set; }

        public string Email { get; set; }
        public string Emailalt { get; set; }

        public string Skype { get; set; }
        public string Whatsup { get; set; }
        public string Telegram { get; set; }
        public string Viber { get; set; }
        public string Othermessenger { get; set; }
        public byte[] Photo { get; set; }

        public DateTime Birthday { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// Checks Phone1, Phone2, the two mobiles, then HomePhone, in that order, and returns an
        /// empty string rather than null when all are empty.
        /// </summary>
        [NotMapped] public string FirstNotEmptyPhone { get {
                if (!String.IsNullOrEmpty(Phone1))
                    return Phone1;
                else if (!String.IsNullOrEmpty(Phone2))
                    return Phone2;
                else if (!String.IsNullOrEmpty(Phonemobile1))
                    return Phonemobile1;
                else if (!String.IsNullOrEmpty(Phonemobile2))
                    return Phonemobile2;
                else if (!String.IsNullOrEmpty(HomePhone))
                    return HomePhone;
                else return String.Empty;
            } }
        [NotMapped] public string FirstLastConcatated {
            get {
            return Firstname + " " + Lastname;
            }
            set {
            }
        }
        [NotMapped] public string LastFirstMiddleConcatated
        {
            get
            {
                return  Lastname + " " + Firstname + " " + Middlename;
            }
            set
            {
                // Splits on single spaces: "A B C" sets last, first and middle names, "A B" keeps
                // the old middle name, and "A" or an empty string sets only Lastname; four or more
                // parts change nothing, a double space counts as an extra empty part, and a null
                // value throws.
                if (value.Split(' ').Length == 3)
                {
                    Lastname = value.Split(' ')[0];
                    Firstname = value.Split(' ')[1];
                    Middlename = value.Split(' ')[2];
                }

                if (value.Split(' ').Length == 2)
                {
                    Lastname = value.Split(' ')[0];
                    Firstname = value.Split(' ')[1];
                }

                if (value.Split(' ').Length == 1)
                {
                    Lastname = value.Split(' ')[0];
                }
                
            }
        }
        [NotMapped] public ObservableCollection<Account> Accounts { get; set; }
        [NotMapped] public Account SelectedAccount { get; set; }
        [NotMapped] public ObservableCollection<ClientService> ClientServices { get; set; }
        [NotMapped] public ObservableCollection<CardProduct> Products { get; set; }
        [NotMapped] public CardProduct SelectedProduct { get; set; }

        public Contact()
        {
            CompanyIDList = new List<int>();
            // Birthday starts at a fixed default rather than DateTime.MinValue.
            Birthday = new DateTime(2000, 1, 1);
            Comment = string.Empty;
            Idno = string.Empty;
            Accounts = new ObservableCollection<Account>();
            Products = new ObservableCollection<CardProduct>();
            ClientServices = new ObservableCollection<ClientService>();
        }
        public void SetDefaultCompany(int companyID)
        {                
            // Moves the ID to the front, adding it if absent, so [3,5,7] with 7 becomes [7,3,5];
            // the rebuilt string keeps that order because the setter only appends IDs the list
            // lacks.
            if (CompanyIDList.Contains(companyID))
                CompanyIDList.Remove(companyID);

            CompanyIDList.Insert(0, companyID);
            UpdateCompanyIDs();
        }
        /// <summary>
        /// An ID not in the list leaves the list unchanged, but the string is still rebuilt.
        /// </summary>
        public void RemoveCompany(int companyID)
        {
            if (CompanyIDList.Contains(companyID))
                CompanyIDList.Remove(companyID);

            UpdateCompanyIDs();
        }
        void UpdateCompanyIDs()
        {
            string myCompanyIDsString = string.Empty;
            foreach (var companyInList in CompanyIDList)
            {
                myCompanyIDsString += companyInList + ",";
            }
            // [7,3,5] gives "7,3,5" and an empty list gives an empty string; assigning through the
            // setter rather than the field keeps both forms matched.
            CompanyIDs = myCompanyIDsString.TrimEnd(',');  // to fire the trigger to change the whole data structure with a new CompanyIDs
        }
    }
}
