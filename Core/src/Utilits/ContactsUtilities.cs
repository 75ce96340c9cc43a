/*
 * Looks up speed-dial contacts in the shared Core.localSpeedDial list by phone number or by
 * display text. A phone matches a contact in any of four forms: prefix plus number, number plus
 * postfix, number alone, or prefix plus number plus postfix. The first contact in list order that
 * matches any form wins. Each method signals no match differently.
 */
using LaNet.Contact;
using System;

namespace Core.Utilits
{
   public class ContactsUtilities
    {
        public static SpeedDialContact FindContactByPhone(string phone)
        {
            SpeedDialContact contactFound = new SpeedDialContact();
            foreach (SpeedDialContact item in Core.localSpeedDial)
            {
                // With prefix "0", number "123" and postfix "#", the phones "0123", "123#", "123"
                // and "0123#" all match; a null prefix or postfix concatenates as empty.
                if (phone == item.Prefix + ((SimplifiedContact)item).ContactPhone)
                {
                    return item;
                }
                    if (phone == ((SimplifiedContact)item).ContactPhone + item.Postfix)
                {
                    return item;
                }
                if (phone == ((SimplifiedContact)item).ContactPhone)
                {
                    return item;
                }


                if (phone == item.Prefix + ((SimplifiedContact)item).ContactPhone + item.Postfix)
                {
                    return item;
                }
            }
            // No match returns a new empty contact, not null, so callers cannot test for null.
            return contactFound;
        }

        public static long CheckIfContactExistsByPhone(string phone) {

            foreach (SpeedDialContact item in Core.localSpeedDial)
            {
                if (phone == item.Prefix + ((SimplifiedContact)item).ContactPhone)
                {
                    return item.id;
                }
   
                if (phone == ((SimplifiedContact)item).ContactPhone + item.Postfix)
                {
                    return item.id;
                }
                if (phone == ((SimplifiedContact)item).ContactPhone)
                {
                    return item.id;
                }
                if (phone == item.Prefix + ((SimplifiedContact)item).ContactPhone + item.Postfix)
                {
                    return item.id;
                }
            }
            // -1 means no contact matched.
            return -1;
        }

        public static SpeedDialContact FindContactByDisplayString(string comboboxItem)
        {
            SpeedDialContact contactFound = null;
            foreach (SpeedDialContact item in Core.localSpeedDial)
            {
                if (comboboxItem == item.DisplayString)
                {
                    return item;
                }
            }
            // Unlike the phone lookup, no match here returns null.
            return contactFound;
        }
    }
}
