/*
 * Stores and searches Contact rows of public.Contacts through Entity Framework on PostgreSQL. Each
 * method opens its own short-lived context from a connection string built in the constructor.
 * Before a contact is saved, SetDefaultCompanyName fills its Company text from the first of its
 * company IDs. InsertContact first runs CheckContactExists and, on a phone match, asks the static
 * EventAddExistingContactRequest whether to continue. The text search combines contacts linked to
 * matching companies with contacts whose own phones, names or emails match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Npgsql;
using DbUpdates;
using System.Data.Entity;
using System.Windows;
using System.Data.Entity.Infrastructure;
using System.Data.Common;
using CRM_Types;

namespace Core.CRM.Model
{
    public delegate void ContactModelInitializedHandler();
    /// <summary>
    /// Return true to let InsertContact save a contact whose phone is already in use, or false to
    /// cancel; with several subscribers, only the last handler's return value counts.
    /// </summary>
    public delegate bool AddExistingContactRequestHandler();
    public class ContactModel
    {
        private dbContactContext contactContext;
        private Settings settings;
        private string connectionString;
        public static event ContactModelInitializedHandler EventContactModelInitialized;
        public static event AddExistingContactRequestHandler EventAddExistingContactRequest;

        public ContactModel(Settings settings)
        {
            this.settings = settings;
            this.connectionString = PG_Query.GetConnectionStringBuilder(settings.pg_ip, settings.pg_port, settings.mainDbName, settings.pg_login, settings.pg_psw).ConnectionString;

           // Constructed before the first context is created, and not kept.
           new NpgSqlConfiguration();
            this.contactContext = new dbContactContext(connectionString);
            // A lookup by Id 0 with its result discarded, so a database round trip completes
            // before the initialized event is raised.
            GetContact(0);
            EventContactModelInitialized?.Invoke();
        }
        public bool InsertContact(Contact contact)
        {
            if (CheckContactExists(contact))
            {
                // With no subscriber, a contact with a duplicate phone is saved without asking,
                // and the method returns true.
                if ( EventAddExistingContactRequest != null)
                {
                    if (!EventAddExistingContactRequest())
                        return false;
                }
            }
            using (var dbContactContext = new dbContactContext(connectionString))
            {
                // The company name is filled before the row is added, so the saved row carries it.
                SetDefaultCompanyName(contact);
                dbContactContext.customerscontacts.Add(contact);
                dbContactContext.SaveChanges();
                return true;
            }
        }
        public void UpdateContact(Contact contact)
        {
            SetDefaultCompanyName(contact);
            using (var dbContactContext = new dbContactContext(connectionString))
            {
                Contact dbContact = dbContactContext.customerscontacts.Find(contact.Id);
                // A missing Id makes the update a silent no-op; otherwise SetValues copies the
                // scalar values onto the tracked row, and only the changed columns are written.
                if (dbContact == null)
                {
                    return;
                }
                else
                {
                    dbContactContext.Entry(dbContact).CurrentValues.SetValues(contact);
                    dbContactContext.SaveChanges();
                }
            }
        }
        public void DeleteContact(Contact contact)
        {
            using (var dbContactContext = new dbContactContext(connectionString))
            {
                // Deletes by key without loading the row; SaveChanges throws if no row has that
                // key.
                dbContactContext.customerscontacts.Attach(contact);
                dbContactContext.customerscontacts.Remove(contact);
                dbContactContext.SaveChanges();
            }
        }
        public List<Contact> GetContact(string somethingToFind)
        {
            List<Contact> foundedContacts = new List<Contact>();
            //по компании
            using (var dbCompanyContext = new dbCompanyContext(connectionString))
            {
                // First phase: companies whose lowercased Name or Nick contains the lowercased
                // term, or whose FiscID, as stored, contains it.
                var searchedCompanies = dbCompanyContext.Companies.Where(
                        t => (new[] { t.Name.ToLower(), t.Nick.ToLower(), t.FiscID }).Any(s=>s.Contains(somethingToFind.ToLower()))
                    ).ToList();
                if (searchedCompanies.Count > 0)
                {
                    using (var dbContactContext = new dbContactContext(connectionString))
                    {
                        // Every contact with any company IDs is loaded and matched in memory
                        // through CompanyIDList; a contact linked to two matching companies is
                        // added twice at this stage.
                        var contactsWithCompany = dbContactContext.customerscontacts.Where(t=>!String.IsNullOrEmpty(t.CompanyIDs)).ToList();
                        foreach (Company comp in searchedCompanies)
                        {
                            foreach (Contact contactWithCompany in contactsWithCompany)
                            {
                                if (contactWithCompany.CompanyIDList.Contains(comp.Id))
                                    foundedContacts.Add(contactWithCompany);
                            }
                        }
                    }
                }
            }
            using (var dbContactContext = new dbContactContext(connectionString))
            {
                // Second phase: substring matches on the five phone fields as stored, and on
                // lowercased names and emails.
                var otherSearchedContact = dbContactContext.customerscontacts.Where(
                    t => (new[] { t.Phone1, t.Phone2, t.Phonemobile1, t.Phonemobile2, t.HomePhone, t.Firstname.ToLower(), 
                        t.Lastname.ToLower(), t.Email.ToLower(), t.Emailalt.ToLower() }).Any(s=>s.Contains(somethingToFind.ToLower()))
                ).ToList();
                // A company-linked contact is appended only if its Id is not yet in the result,
                // which also drops the repeats from the first phase. Direct matches come first.
                // For example, contact 5 matched by email and also linked to a matching company
                // appears once.
                foreach (var contact in foundedContacts)
                {
                    if (otherSearchedContact.Where(cid => cid.Id == contact.Id).Count() == 0)
                        otherSearchedContact.Add(contact);
                }
                return otherSearchedContact;
            }
        }

        public List<Contact> GetContactByAllPhones(List<string> phones)
        {
            using (var dbContactContext = new dbContactContext(connectionString))
            {
                List<Contact> foundedContacts = new List<Contact>();
                foreach(string phone in phones)
                {
                    if (phone == "x")
                        continue;
                    List<Contact> contactsWithThatPhone = new List<Contact>();
                    // Substring match: phone "555" finds a contact whose Phone2 is "8555123". A
                    // contact already found through an earlier phone is skipped by Id, so each
                    // contact is listed once, in the order of the phone that first found it.
                    contactsWithThatPhone = dbContactContext.customerscontacts.Where(t =>(new[] { t.Phone1, t.Phone2, t.Phonemobile1, t.Phonemobile2, t.HomePhone }).Any(s => s.Contains(phone))).ToList();
                    if (contactsWithThatPhone.Count > 0)
                    {
                        foreach(Contact cWithPhone in contactsWithThatPhone)
                        {
                            if (foundedContacts.Where(cid => cid.Id == cWithPhone.Id).Count() > 0)
                                continue;//yet exists
                            foundedContacts.Add(cWithPhone);
                        }
                    }
                }
                return foundedContacts;
            }
        }

        public Contact GetContact(int Id)
        {
            using (var dbContactContext = new dbContactContext(connectionString))
            {
                var contacts = dbContactContext.customerscontacts.Where(t => t.Id == Id).ToList();
                if (contacts.Count > 0)
                    return contacts[0];
                else
                    return new Contact();
            }
        }
        public bool CheckContactExists(Contact contact)
        {
            using (var dbContactContext = new dbContactContext(connectionString))
            {
                // Compares field to field only, so a new Phone2 equal to an existing Phone1 is not
                // a match. The IsNullOrEmpty guard on the stored value keeps two blank phones from
                // counting as a match.
                var contactWithSamePhone = dbContactContext.customerscontacts.Where(t => (!string.IsNullOrEmpty(t.Phone1) && t.Phone1 == contact.Phone1) || 
                (!string.IsNullOrEmpty(t.Phone2) && t.Phone2 == contact.Phone2) || 
                (!string.IsNullOrEmpty(t.Phonemobile1) && t.Phonemobile1 == contact.Phonemobile1) || 
                (!string.IsNullOrEmpty(t.Phonemobile2) && t.Phonemobile2 == contact.Phonemobile2) || 
                (!string.IsNullOrEmpty(t.HomePhone) && t.HomePhone == contact.HomePhone)).ToList();
                if (contactWithSamePhone.Count > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Uses only the first company ID; a company that no longer exists leaves no name.
        /// </summary>
        public void SetDefaultCompanyName(Contact contact)
        {
            // With an empty CompanyIDList, the Company text is left unchanged.
            if (contact.CompanyIDList.Count > 0)
            {
                using (var dbCompanyContext = new dbCompanyContext(connectionString))
                {
                    // The first ID is converted to long and held in a local that the query lambda
                    // captures.
                    long id = Convert.ToInt64(contact.CompanyIDList[0]);
                    contact.Company = dbCompanyContext.Companies.Where(t => t.Id == id).ToList().FirstOrDefault()?.Name;
                }
            }
        }
        public void Close()
        {
            this.contactContext?.Dispose();
        }
    }
    /// <summary>
    /// Maps Contact to the Contacts table in the public schema; the set is exposed as
    /// customerscontacts.
    /// </summary>
    class dbContactContext : DbContext
    {
        public dbContactContext(string connectionString)
            : base(connectionString)
        {
            try
            {
                // The initializer runs once per context type and app domain; exceptions are caught
                // and ignored.
                Database.Initialize(false);
            }
            catch (System.Exception ex)
            {}
        }

        public DbSet<Contact> customerscontacts { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Contact>().ToTable("Contacts", "public");
        }
    }

    /// <summary>
    /// Registers the Npgsql provider factory and provider services under the invariant name
    /// "Npgsql", and makes Npgsql the default connection factory.
    /// </summary>
    class NpgSqlConfiguration : DbConfiguration
    {
        public NpgSqlConfiguration()
        {
            var name = "Npgsql";

            SetProviderFactory(name, NpgsqlFactory.Instance);
            SetProviderServices(name, NpgsqlServices.Instance);
            SetDefaultConnectionFactory(new NpgsqlConnectionFactory());
        }
    }
}
