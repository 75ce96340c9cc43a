/*
 * Edits a speed-dial contact in a dialog: the constructor fills the controls from it,
 * Window_Loaded positions the window, and Apply writes the controls back into that same object and
 * sets action to 1; Cancel sets action to 0.
 */
using LaNet.Contact;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DialerPanel
{
	/// <summary>
	/// Interaction logic for ContactForm.xaml
	/// </summary>
	public partial class ContactForm : Window
	{
		private double loc_x, loc_y , parent_bottom;
		public SpeedDialContact Contact { get; set; }
		public bool makePublic = false;
		public int action = 0;

		public ContactForm(string _phone, SpeedDialContact contact, string defaultPrefix, double loc_x, double loc_y ,double parent_bottom)
		{
			this.loc_x = loc_x;
			this.loc_y = loc_y;
			this.parent_bottom = parent_bottom;

			Contact = contact;
			InitializeComponent();
			this.txbPhone.Text = contact.ContactPhone;
			this.txbName.Text = contact.ContactName;
			this.txbxPrefix.Text = contact.Prefix;
			this.txbxPostfix.Text = contact.Postfix;
			this.chbxMakePublic.IsChecked = contact.IsPublic;
			this.chbxIsMobile.IsChecked = contact.IsMobile;
			// An empty or null stored prefix falls back to defaultPrefix.
			this.txbxPrefix.Text = string.IsNullOrEmpty(contact.Prefix) ? defaultPrefix : contact.Prefix ;

			this.txbxPostfix.Text = contact.Postfix;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// When loc_y is above 380, the window opens 350 above it (500 gives a Top of 150);
			// otherwise it opens 100 below the parent's bottom.
			this.Top = (loc_y > 380) ? loc_y - 350: (parent_bottom + 100);
			this.Left = loc_x + 60;
			
		}

		private void btnApply_Click(object sender, RoutedEventArgs e)
		{
			this.Contact.ContactPhone = txbPhone.Text;
			this.Contact.ContactName = txbName.Text;
			// A disabled prefix or postfix box stores an empty string.
			this.Contact.Prefix = (txbxPrefix.IsEnabled) ? txbxPrefix.Text : "";
			this.Contact.Postfix = (txbxPostfix.IsEnabled) ? txbxPostfix.Text : "";
			// A null checkbox state converts to false.
			this.Contact.IsMobile = Convert.ToBoolean(chbxIsMobile.IsChecked);
			this.Contact.IsPublic = Convert.ToBoolean(chbxMakePublic.IsChecked);
			action = 1;
			this.Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			action = 0;
			this.Close();
		}
	}
}
