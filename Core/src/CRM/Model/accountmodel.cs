/*
 * Stores and reads company bank accounts in settings.mainDbName through dbAccountsContext, using a
 * connection string the constructor builds once from the pg_ settings. Each method opens its own
 * context and disposes it before returning. Objects returned are therefore no longer tracked, and
 * updates and deletes work from the object's Id alone.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using CRM_Types;

namespace Core.CRM.Model
{
    /// <summary>
    /// Company account CRUD over a fresh dbAccountsContext per call, as BankModel does for banks.
    /// </summary>
    public class AccountModel
    {
        private Settings settings;
        private string connectionString;
        public AccountModel(Settings settings)
        {
            this.settings = settings;
            this.connectionString = PG_Query.GetConnectionStringBuilder(settings.pg_ip, settings.pg_port, settings.mainDbName, settings.pg_login, settings.pg_psw).ConnectionString;
        }
        public void InsertAccount(Account account)
        {
            using (var dbAccountContext = new dbAccountsContext(connectionString))
            {
                dbAccountContext.Accounts.Add(account);
                dbAccountContext.SaveChanges();
            }
        }
        public void UpdateAccount(Account account)
        {
            using (var dbAccountContext = new dbAccountsContext(connectionString))
            {
                // Looks the row up by Id and copies every property value of the given account onto
                // it. An Id with no row is ignored, and no insert is made.
                Account dbAccount = dbAccountContext.Accounts.Find(account.Id);
                if (dbAccount == null)
                {
                    return;
                }
                else
                {
                    dbAccountContext.Entry(dbAccount).CurrentValues.SetValues(account);
                    dbAccountContext.SaveChanges();
                }
            }
        }
        public void DeleteAccount(Account account)
        {
            using (var dbAccountContext = new dbAccountsContext(connectionString))
            {
                // Attach lets Remove act on an object this context never loaded, so only its key
                // decides which row is deleted.
                dbAccountContext.Accounts.Attach(account);
                dbAccountContext.Accounts.Remove(account);
                dbAccountContext.SaveChanges();
            }
        }
        /// <summary>
        /// Returns an empty Account, never null, when no account has this IBAN.
        /// </summary>
        public Account GetAccount(string iban)
        {
            using (var dbAccountContext = new dbAccountsContext(connectionString))
            {
                // When several accounts share the IBAN, the first one the query returns is taken.
                var accounts = dbAccountContext.Accounts.Where(t => t.IBAN == iban).ToList();
                if (accounts.Count > 0)
                    return accounts[0];
                else
                    return new Account();
            }
        }
        public List<Account> GetAccounts(int companyId)
        {
            using (var dbAccountContext = new dbAccountsContext(connectionString))
            {
                // ToList runs the query before the context is disposed. A company with no accounts
                // gives an empty list.
                return dbAccountContext.Accounts.Where(t => t.CompanyID == companyId).ToList();
            }
        }
    }
}
