using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DialerPanel;
using LaNet.Contact;

namespace CallView.FORMS.TablesForm.V6
{
    public static class Actions
    {
        /// <summary>
        /// Adds the calling (miContact0) or called (miContact1) number of the selected call to the
        /// call-centre contacts (speed dial on the server), after the user has edited it.
        /// </summary>
        public static void AddToServerPhonesList(TableV6Form tableForm, object sender, RoutedEventArgs e)
        {
            string[] numbers = (string[])tableForm.btnContact.Tag;
            SpeedDialContact contact = new SpeedDialContact();
            contact.ContactPhone = numbers[sender == tableForm.miContact0 ? 0 : 1];
            contact.ContactCenterID = Core.Core.ContactCenterID;
            contact.Users = UsersArray.Add(null, Convert.ToInt64(tableForm.core.userDbID));

            ContactForm cf = new ContactForm(((MenuItem)sender).Header.ToString(), contact, tableForm.core.settings.coAccess, tableForm.Left, tableForm.Top, tableForm.Top);
            cf.ShowDialog();
            if (cf.action == 0 || string.IsNullOrEmpty(cf.Contact.ContactPhone))
                return;
            tableForm.core.SaveSpeedDialRequestHandler(new List<SpeedDialContact> { cf.Contact });
            if (tableForm.callView.dialer != null)
                tableForm.callView.dialer.SetServerSpeedDialItems();
        }
    }
}
