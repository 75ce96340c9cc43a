/*
 * Address fields inherited by BankInfo, Company and Contact, from territory and region down to
 * city and street address.
 */
namespace CRM_Types
{
    public class T_Address
    {       
        public string Territory { get; set; }       
        public string Region { get; set; }      
        public string Country { get; set; }       
        public string Postindex { get; set; }     
        public string City { get; set; }      
        public string Address { get; set; }             
    }
}
