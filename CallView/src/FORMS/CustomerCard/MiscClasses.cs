/*
 * Turns a CRM contact into speed-dial entries for the dialer. The ServerSimplifiedContact
 * constructor adds one SpeedDialContact for each filled phone field, in the order Phone1, Phone2,
 * Phonemobile1, Phonemobile2, HomePhone, and marks only the two mobile fields as mobile.
 * AddGeneralContactInfo then gives each entry the shared name, prefix, contact center and current
 * user. MailArgs is a plain pair of client and argument strings.
 */
using CRM_Types;
using DialerPanel;
using Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace CallView.FORMS.CustomerCard
{
    public class MailArgs
    {
        public string Client { get; set; }
        public string Argument { get; set; }

    }
    class ServerSimplifiedContact
    {
        /// <summary>
        /// Holds zero to five entries; a contact with no phone numbers leaves it empty.
        /// </summary>
        public List<LaNet.Contact.SpeedDialContact> speedDialContacts;

        public ServerSimplifiedContact(CRM_Types.Contact contact, Core.Core core = null)
        {

            // Firstname plus Lastname, or Company when Lastname is null or empty; for Firstname
            // "Ann", empty Lastname and Company "Blue Shop" this gives "Ann Blue Shop".
            string contactName = contact.Firstname + " "
                                   + (!string.IsNullOrEmpty(contact.Lastname) ? contact.Lastname : contact.Company);
            
            speedDialContacts = new List<LaNet.Contact.SpeedDialContact>();

            // ...for phone1 (if phone1 is filled)
            if (!string.IsNullOrEmpty(contact.Phone1))
            {
                speedDialContacts.Add(new LaNet.Contact.SpeedDialContact { ContactPhone = contact.Phone1, IsMobile = false });
                // Last() is the entry added just above, so the shared fields go onto that number
                // only.
                AddGeneralContactInfo(speedDialContacts.Last(), contact, contactName, core);
            }

            // ...for phone2 (if phone2 is filled)
            if (!string.IsNullOrEmpty(contact.Phone2))
            {
                speedDialContacts.Add(new LaNet.Contact.SpeedDialContact { ContactPhone = contact.Phone2, IsMobile = false });
                AddGeneralContactInfo(speedDialContacts.Last(), contact, contactName, core);
            }

            // ...for phonemobile1 (if phonemobile1 is filled)
            if (!string.IsNullOrEmpty(contact.Phonemobile1))
            {
                speedDialContacts.Add(new LaNet.Contact.SpeedDialContact { ContactPhone = contact.Phonemobile1, IsMobile = true });
                AddGeneralContactInfo(speedDialContacts.Last(), contact, contactName, core);
            }

            // ...for phonemobile2 (if phonemobile2 is filled)
            if (!string.IsNullOrEmpty(contact.Phonemobile2))
            {
                speedDialContacts.Add(new LaNet.Contact.SpeedDialContact { ContactPhone = contact.Phonemobile2, IsMobile = true });
                AddGeneralContactInfo(speedDialContacts.Last(), contact, contactName, core);
            }

            // ...for homephone (if homephone is filled)
            if (!string.IsNullOrEmpty(contact.HomePhone))
            {
                speedDialContacts.Add(new LaNet.Contact.SpeedDialContact { ContactPhone = contact.HomePhone, IsMobile = false });
                AddGeneralContactInfo(speedDialContacts.Last(), contact, contactName, core);
            }
        }

        private void AddGeneralContactInfo(LaNet.Contact.SpeedDialContact sdContact, CRM_Types.Contact contact, string name, Core.Core core)
        {

            sdContact.ContactName = name;
            // Every entry gets the same prefix from the core settings and an empty postfix, so
            // only ContactPhone and IsMobile differ between entries.
            sdContact.Prefix = core.settings.coAccess;
            sdContact.Postfix = string.Empty;
            sdContact.IsPublic = true;
            sdContact.ContactCenterID = Core.Core.ContactCenterID;

            // Links the entry to the current user's database ID, converted to a 64-bit integer.
            sdContact.Users = UsersArray.Add(null, Convert.ToInt64(core.userDbID));
        }
    }
}
