/*
 * Persists a company in the public Companies table, with its primary address inherited, its
 * registry IDs, contacts, phones and a separate shipping address. The IsShippingAdrTheSame setter
 * copies the primary address into the Ship_ fields, so the primary address should be filled before
 * it is set to true. The constructor starts with a one-element ContactIDs array and a blank
 * SelectedAccount, which in turn creates an empty BankInfo.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CRM_Types
{
    [Table("Companies", Schema = "public")]
    public class Company : T_Address
    {
        int[] contactIDs;
        private bool isShippingAdrTheSame;
             
        [Key] public int Id { get; set; }
        public string Name { get; set; }  //Полное биржевое название
        public string RespPerson { get; set; } //Уполномоченный представитель
        public string Nick { get; set; }  //Отображаемое имя
        public string FiscID { get; set; }  // ID in Fiscal authority
        public string VAT_ID { get; set; }  // ID in Fiscal authority
        public string KPP { get; set; }
        public string OKPO { get; set; }
        public string OGRN { get; set; }  //Регистрация компании

        public int[] ContactIDs {
            get { return contactIDs; }
            set
            {
                // Reading value.Length means a null array throws here; the array passed in then
                // becomes the field itself, so the caller's array and this property refer to the
                // same array.
                Array.Resize(ref contactIDs, value.Length);
                contactIDs = value;
            }

        } 
        public string PhoneMain { get; set; }
        public string PhoneMainExt { get; set; }
        public string FaxMain { get; set; }
        public string EmailMain { get; set; }
        public string EmailAlt { get; set; }
        public int Reputation { get; set; }  //0 - хороший 1 - надежный

        public bool IsBillingAdrTheSame { get; set; }
        public bool IsShippingAdrTheSame  { get { return isShippingAdrTheSame; } set { isShippingAdrTheSame = value;
                // The copy happens only when true is set; later edits to the primary address are
                // not carried over, and Ship_Building and Ship_OfficeAppt are left unchanged.
                if (value) {
                    Ship_Territory = Territory; 
                    Ship_Region = Region;
                    Ship_Country = Country;
                    Ship_City = City;
                    Ship_Postindex = Postindex;
                    Ship_Address = Address; }  } }
        public string Ship_Territory { get; set; } 
        public string Ship_Region { get; set; }
        public string Ship_Country { get; set; }
        public string Ship_Postindex { get; set; }
        public string Ship_City { get; set; }
        public string Ship_Address { get; set; }
        public string Ship_Building { get; set; }
        public string Ship_OfficeAppt { get; set; }

        public string ProfileTableId { get; set; }

        public byte[] Logo { get; set; }

        public bool IsMy { get; set; }

        //implies whther the company is the default one to do business with

        public bool IsDefault { get; set; }  

        /// <summary>
        /// Name "Alpha Ltd" and Nick "Alpha" give "Alpha Ltd&lt;Alpha&gt;".
        /// </summary>
        public string NameNick { get { return Name + "<" + Nick + ">"; } }
        [NotMapped] public Account SelectedAccount { get; set; }

        public Company()
        {
            contactIDs = new int[1];
            ContactIDs = new int[1];
            SelectedAccount = new Account();
            
        }

        
    }
}
