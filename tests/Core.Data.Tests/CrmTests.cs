/*
 * Runs the customer card's contact, company, bank and account models against the test database,
 * each test building its models from one Settings instance. Every row a test writes carries a
 * marker: Mark in Customerid or CompanyID, or the text "coredata" in ProfileTableId or Territory.
 * Dispose deletes all marked rows, and the constructor calls it first so leftovers from an aborted
 * run cannot change counts. CheckDbUpdates gets a database of its own that the test creates and
 * drops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.CRM.Model;
using CRM_Types;
using Npgsql;
using Xunit;

namespace CoreData.Tests
{
    /// <summary>
    /// The customer card's models through EntityFramework and the provider stub. Their rows are marked:
    /// contacts by Customerid, companies by ProfileTableId, banks by Territory, accounts by CompanyID.
    /// </summary>
    public class CrmTests : IDisposable
    {
        /// <summary>
        /// Numeric marker for contacts' Customerid and accounts' CompanyID. Dispose deletes by it,
        /// so any other row holding this value would go too.
        /// </summary>
        private const int Mark = 987654;
        private readonly Settings settings = Data.NewSettings();

        public CrmTests()
        {
            // Cleaning before the test as well as after keeps rows from a run that stopped midway
            // out of assertions such as the phone count.
            Dispose();
        }

        public void Dispose()
        {
            // Mark is bound once as @p0 and used by both numeric deletes, while companies and
            // banks are matched by the literal text instead.
            Data.Scalar("DELETE FROM public.\"Contacts\" WHERE \"Customerid\" = @p0; DELETE FROM public.\"Accounts\" WHERE \"CompanyID\" = @p0; " +
                        "DELETE FROM public.\"Companies\" WHERE \"ProfileTableId\" = 'coredata'; DELETE FROM public.\"Banks\" WHERE \"Territory\" = 'coredata'", Mark);
        }

        private static Contact NewContact(string lastname, string phone)
        {
            // Each contact gets Mark as Customerid so Dispose finds it. The phone is what the
            // duplicate check in the first test compares.
            return new Contact { Customerid = Mark, Firstname = "Ion", Lastname = lastname, Phone1 = phone };
        }

        private Company NewCompany(CompanyModel companies, string name, string nick, string fiscID, string phone)
        {
            // InsertCompany is expected to fill company.Id, which later tests read. ProfileTableId
            // marks the row for Dispose.
            var company = new Company { Name = name, Nick = nick, FiscID = fiscID, PhoneMain = phone, ProfileTableId = "coredata" };
            companies.InsertCompany(company);
            return company;
        }

        [Fact]
        public void InsertContact_StoresIt_AndAsksBeforeStoringAPhoneTwice()
        {
            var contacts = new ContactModel(settings);
            Contact first = NewContact("Zyxfirst", "0699100001");
            Assert.True(contacts.InsertContact(first));
            Assert.NotEqual(0, first.Id);

            bool answer = false;
            int asked = 0;
            // The handler counts how often ContactModel asks and replies with the current value of
            // answer, so the test can flip the reply between inserts.
            AddExistingContactRequestHandler handler = () => { asked++; return answer; };
            // The event is static, so the handler is detached in finally. Otherwise it would keep
            // answering in later tests.
            ContactModel.EventAddExistingContactRequest += handler;
            try
            {
                // Same phone as the first contact: the handler is asked, replies false, and
                // InsertContact returns false without storing.
                Assert.False(contacts.InsertContact(NewContact("Zyxsecond", "0699100001")));
                answer = true;
                // Asked again and now replying true, the duplicate is stored. The next contact has
                // a new phone and is not asked, which is why asked ends at 2.
                Assert.True(contacts.InsertContact(NewContact("Zyxthird", "0699100001")));
                Assert.True(contacts.InsertContact(NewContact("Zyxfourth", "0699100009")));
            }
            finally
            {
                ContactModel.EventAddExistingContactRequest -= handler;
            }

            Assert.Equal(2, asked);
            // count(*) comes back as a bigint, hence 2L. Only the first and third contacts were
            // stored with this phone.
            Assert.Equal(2L, Data.Scalar("SELECT count(*) FROM public.\"Contacts\" WHERE \"Phone1\" = '0699100001'"));
        }

        [Fact]
        public void UpdateAndDeleteContact_WithTheDefaultCompanysName_EvenOnceItIsGone()
        {
            var contacts = new ContactModel(settings);
            var companies = new CompanyModel(settings);
            Company company = NewCompany(companies, "Zyx Trade SRL", "Zyx", "1003600000001", null);
            Contact contact = NewContact("Zyxlast", "0699100002");
            // With a default company set, GetContact reports that company's name in Company.
            contact.SetDefaultCompany(company.Id);
            contacts.InsertContact(contact);
            Assert.Equal("Zyx Trade SRL", contacts.GetContact(contact.Id).Company);

            // The card deletes a company without touching its contacts: they still save.
            companies.DeleteCompany(company);
            contact.Email = "ion@zyx.md";
            // The company row is already gone, yet the update still saves the email and Company
            // reads back as null instead of failing.
            contacts.UpdateContact(contact);
            Contact stored = contacts.GetContact(contact.Id);
            Assert.Equal("ion@zyx.md", stored.Email);
            Assert.Null(stored.Company);

            contacts.DeleteContact(contact);
            // A deleted contact reads back as an empty Contact with Id 0, not as null.
            Assert.Equal(0, contacts.GetContact(contact.Id).Id);
        }

        [Fact]
        public void FindContacts_ByAnyFieldTheirCompanyAndAllPhones()
        {
            var contacts = new ContactModel(settings);
            Company company = NewCompany(new CompanyModel(settings), "Zyx Trade SRL", "Zyx", "1003600000001", null);
            Contact popescu = NewContact("Zyxpopescu", "0699100003");
            popescu.Phonemobile1 = "0799100003";
            popescu.SetDefaultCompany(company.Id);
            Contact rusu = NewContact("Zyxrusu", "0699100004");
            contacts.InsertContact(popescu);
            contacts.InsertContact(rusu);

            // The search ignores case and matches a fragment of the last name. The second query
            // matches through the linked company's name.
            Assert.Equal(new[] { popescu.Id }, contacts.GetContact("ZYXPOP").Select(c => c.Id));
            Assert.Equal(new[] { popescu.Id }, contacts.GetContact("zyx trade").Select(c => c.Id));
            // The phone list holds an unknown value and both phones of one contact, yet each
            // matching contact is expected once, in the order asserted.
            Assert.Equal(new[] { popescu.Id, rusu.Id },
                contacts.GetContactByAllPhones(new List<string> { "x", "0799100003", "0699100004", "0699100003" }).Select(c => c.Id));
        }

        [Fact]
        public void InsertUpdateDeleteCompany()
        {
            var companies = new CompanyModel(settings);
            Company company = NewCompany(companies, "Zyx Trade SRL", "Zyx", "1003600000001", "022100100");
            Assert.NotEqual(0, company.Id);

            company.Nick = "Zyx Trade";
            companies.UpdateCompany(company);
            Assert.Equal("Zyx Trade", companies.GetCompany(company.Id).Nick);

            companies.DeleteCompany(company);
            // As with contacts, a deleted company reads back as an empty Company with Id 0.
            Assert.Equal(0, companies.GetCompany(company.Id).Id);
        }

        [Fact]
        public void FindCompanies_FittingByPhoneAndByIds()
        {
            var companies = new CompanyModel(settings);
            Company trade = NewCompany(companies, "Zyx Trade SRL", "Zyx", "1003600000001", "022100100");
            Company bank = NewCompany(companies, "Zyxbank SA", "Zyxb", "1003600000002", null);

            // Both names start with the fragment, so both count as fitting. Their order is not
            // fixed, hence the OrderBy.
            Assert.Equal(new[] { trade.Id, bank.Id }, companies.GetFittingCompanies("ZYX").Select(c => c.Id).OrderBy(id => id));
            Assert.Empty(companies.GetFittingCompanies("zyxnothing"));
            Assert.Equal(trade.Id, companies.GetCompanyByPhone("022100100").Id);
            // An unknown phone gives an empty company with Id 0.
            Assert.Equal(0, companies.GetCompanyByPhone("022100300").Id);
            // GetCompanies is expected to return the companies in the order of the id list passed,
            // bank before trade here.
            Assert.Equal(new[] { bank.Id, trade.Id }, companies.GetCompanies(new List<int> { bank.Id, trade.Id }).Select(c => c.Id));
        }

        [Fact]
        public void Banks_ListLeavesOutIdZero_AndOneIsFoundById()
        {
            // The bank row is written with plain SQL and marked by Territory; RETURNING hands back
            // its id as an int.
            int id = (int)Data.Scalar("INSERT INTO public.\"Banks\" (\"Name\", \"BankID\", \"Territory\") VALUES ('Zyx Bank', 'ZYXBMD22', 'coredata') RETURNING \"Id\"");
            var banks = new BankModel(settings);

            List<BankInfo> all = banks.GetBanks();
            // GetBanks is expected to leave out any row with Id 0 while listing the marked bank.
            Assert.DoesNotContain(all, b => b.Id == 0);
            Assert.Contains(all, b => b.Id == id && b.Name == "Zyx Bank");
            Assert.Equal("ZYXBMD22", banks.GetBank(id).BankID);
        }

        [Fact]
        public void Accounts_InsertUpdateByIbanDeleteAndListByCompany()
        {
            var accounts = new AccountModel(settings);
            // Only the first account sets CurrencyID; the test expects the value 2 to read back as
            // Currency.LEI.
            accounts.InsertAccount(new Account { CompanyID = Mark, Name = "Main", IBAN = "MD24ZYX000000000000001", CurrencyID = 2 });
            accounts.InsertAccount(new Account { CompanyID = Mark, Name = "Salary", IBAN = "MD24ZYX000000000000002" });

            // Accounts are looked up by IBAN.
            Account main = accounts.GetAccount("MD24ZYX000000000000001");
            Assert.Equal(Currency.LEI, main.Currency);
            main.Name = "Main (MDL)";
            accounts.UpdateAccount(main);
            Assert.Equal("Main (MDL)", accounts.GetAccount("MD24ZYX000000000000001").Name);
            Assert.Equal(2, accounts.GetAccounts(Mark).Count);

            accounts.DeleteAccount(main);
            Assert.Equal(new[] { "Salary" }, accounts.GetAccounts(Mark).Select(a => a.Name));
            // A deleted IBAN gives an Account whose IBAN is null rather than a null Account.
            Assert.Null(accounts.GetAccount("MD24ZYX000000000000001").IBAN);
        }

        [Fact]
        public void CheckDbUpdates_AddsTheMissingContactsColumnsAndLeavesPresentOnes()
        {
            // An older "Contacts" table in a database of its own (the calls database CheckDbUpdates alters).
            Data.Scalar("DROP DATABASE IF EXISTS coredata_updates WITH (FORCE)");
            // The fresh database gets a "Contacts" table lacking Birthday and Idno, with one
            // existing row, so the update has to fill the new columns for rows already there.
            Data.Scalar("CREATE DATABASE coredata_updates");
            try
            {
                using (var conn = Data.Open("coredata_updates"))
                using (var cmd = new NpgsqlCommand("CREATE TABLE public.\"Contacts\" (\"Id\" serial PRIMARY KEY, \"Lastname\" text, " +
                    "\"Comment\" text); INSERT INTO public.\"Contacts\" (\"Lastname\", \"Comment\") VALUES ('Zyx', NULL)", conn))
                    cmd.ExecuteNonQuery();
                global::Core.Core core = Data.NewCore();
                // The calls database name now points at the throwaway database, so CheckDbUpdates
                // alters that one.
                core.settings.calllsDbName = "coredata_updates";

                core.CheckDbUpdates();

                using (var conn = Data.Open("coredata_updates"))
                using (var cmd = new NpgsqlCommand("SELECT \"Birthday\", \"Idno\", \"Comment\" FROM public.\"Contacts\"", conn))
                using (var dr = cmd.ExecuteReader())
                {
                    Assert.True(dr.Read());
                    // The existing row is expected to get the new columns' defaults: Birthday as
                    // 1920-01-01 and Idno as an empty string. Comment, already present, keeps its
                    // NULL.
                    Assert.Equal(new DateTime(1920, 1, 1), dr.GetDateTime(0));
                    Assert.Equal("", dr.GetString(1));
                    Assert.True(dr.IsDBNull(2));
                }
            }
            finally
            {
                // Clears Npgsql's pooled connections so no idle connection to the throwaway
                // database outlives its drop.
                NpgsqlConnection.ClearAllPools();
                Data.Scalar("DROP DATABASE IF EXISTS coredata_updates WITH (FORCE)");
            }
        }
    }
}
