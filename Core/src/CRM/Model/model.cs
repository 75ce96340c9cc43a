/*
 * Defines Entity Framework contexts for the PostgreSQL tables public.Accounts and public.Banks,
 * and BankModel, which reads and writes BankInfo rows. BankModel builds its connection string from
 * Settings in the constructor and opens a fresh dbBanksContext for every operation. Lookups that
 * find nothing return a blank BankInfo instead of null. No initialization event is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Npgsql;
using DbUpdates;
using System.Windows;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Common;
using CRM_Types;

namespace Core.CRM.Model
{
    /// <summary>
    /// Maps Account to the Accounts table in the public schema; initializer exceptions are caught
    /// and ignored.
    /// </summary>
    public class dbAccountsContext : DbContext
    {
        public dbAccountsContext(string connectionString)
            : base(connectionString)
        {
            try
            {
                Database.Initialize(false);
            }
            catch (System.Exception ex)
            {}
        }

        public DbSet<Account> Accounts { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Account>().ToTable("Accounts", "public");
        }
    }

    public class BankModel
    {
        public dbBanksContext bankContext;
        private Settings settings;
        private string connectionString;
        public BankModel(Settings settings)
        {
            this.settings = settings;
            this.connectionString = PG_Query.GetConnectionStringBuilder(settings.pg_ip, settings.pg_port, settings.mainDbName, settings.pg_login, settings.pg_psw).ConnectionString;
            this.bankContext = new dbBanksContext(this.connectionString);
            // A lookup by Id 0 with its result discarded, so the constructor waits for one
            // database round trip.
            GetBank(0);
        }
        public void InsertBank(BankInfo bank)
        {
            using (var dbBankContext = new dbBanksContext(connectionString))
            {
                dbBankContext.Banks.Add(bank);
                dbBankContext.SaveChanges();
            }
        }
        public void UpdateBank(BankInfo bank)
        {
            using (var dbBankContext = new dbBanksContext(connectionString))
            {
                BankInfo dbBank = dbBankContext.Banks.Find(bank.Id);
                // A missing Id makes the update a no-op; otherwise SetValues writes only the
                // changed columns.
                if (dbBank == null)
                {
                    return;
                }
                else
                {
                    dbBankContext.Entry(dbBank).CurrentValues.SetValues(bank);
                    dbBankContext.SaveChanges();
                }
            }
        }
        public void DeleteBank(BankInfo bank)
        {
            using (var dbBankContext = new dbBanksContext(connectionString))
            {
                // Deletes by key without loading the row; SaveChanges throws if no row has that
                // key.
                dbBankContext.Banks.Attach(bank);
                dbBankContext.Banks.Remove(bank);
                dbBankContext.SaveChanges();
            }
        }
        public BankInfo GetBank(int id)
        {
            using (var dbBankContext = new dbBanksContext(connectionString))
            {
                List<BankInfo> banks;
                banks = dbBankContext.Banks.Where(t => t.Id == id).ToList();
                if (banks.Count > 0)
                    return banks[0];
                else
                    return new BankInfo();
            }
        }

        public BankInfo GetBank(string BankIdOrName)
        {
            List<BankInfo> found = new List<BankInfo>();
            BankInfo bankInfo = new BankInfo();
            using (var dbBankContext = new dbBanksContext(connectionString))
            {
                // BankID and Name are both lowercased, so the term "Abc" matches BankID "xABCy".
                // Only the first match is returned, or a blank BankInfo when none.
                found = dbBankContext.Banks.Where(t => (new[] { t.BankID.ToLower(), t.Name.ToLower() }).Any(s => s.Contains(BankIdOrName.ToLower()))).ToList();
                if (found.Count > 0)
                {
                    bankInfo = found[0];
                }
                return bankInfo;
            }
        }
        public List<BankInfo> GetBanks()
        {
            using (var dbBankContext = new dbBanksContext(connectionString))
            {
                // Leaves out the row with Id 0.
                return dbBankContext.Banks.Where(t => t.Id != 0).ToList();
            }
        }
    }


    public class dbBanksContext : DbContext
    {
        public dbBanksContext(string connectionString)
            : base(connectionString)
        {
            // The bare catch ignores any initializer exception.
            try
            {
                Database.Initialize(false);
            }
            catch
            {}
        }

        public DbSet<BankInfo> Banks { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<BankInfo>().ToTable("Banks", "public");
        }
    }
}
