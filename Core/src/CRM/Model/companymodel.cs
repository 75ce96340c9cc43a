/*
 * Reads and writes Company rows of the PostgreSQL table public.Companies through Entity Framework.
 * The constructor builds the connection string once from Settings, and every query or save method
 * opens its own short-lived dbCompanyContext with it, so no tracked state carries over between
 * calls. The long-lived companyContext field is only created and later disposed by Close. Lookups
 * that find nothing return a new blank Company or an empty list instead of null. The constructor
 * runs one query and then raises a static event that reaches every subscriber, whichever instance
 * raised it.
 */
using CRM_Types;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;

namespace Core.CRM.Model
{
    public delegate void CompanyModelInitializedHandler();
    public class CompanyModel
    {
        public dbCompanyContext companyContext;
        private Settings settings;
        private string connectionString;
        /// <summary>
        /// Static, so handlers subscribe on the class and are called for each CompanyModel
        /// constructed.
        /// </summary>
        public static event CompanyModelInitializedHandler EventCompanyModelInitialized;


        public CompanyModel(Settings settings)
        {
            this.settings = settings;
            this.connectionString = PG_Query.GetConnectionStringBuilder(settings.pg_ip, settings.pg_port, settings.mainDbName, settings.pg_login, settings.pg_psw).ConnectionString;
            this.companyContext = new dbCompanyContext(this.connectionString);
            // A lookup by Id 0 whose result is discarded; a database round trip completes before
            // subscribers are notified, and a failing query throws here before the event fires.
            GetCompany(0);
            EventCompanyModelInitialized?.Invoke();
        }
        public void InsertCompany(Company company)
        {
            using (var dbCompanyContext = new dbCompanyContext(connectionString))
            {
                dbCompanyContext.Companies.Add(company);
                dbCompanyContext.SaveChanges();
            }
        }
        public void UpdateCompany(Company company)
        {
            using (var dbCompanyContext = new dbCompanyContext(connectionString))
            {
                // The context is new, so Find always goes to the database by primary key; a
                // missing row makes the update a silent no-op.
                Company dbCompany = dbCompanyContext.Companies.Find(company.Id);
                if (dbCompany == null)
                {
                    return;
                }
                else
                {
                    // SetValues copies the incoming object's scalar values onto the tracked row by
                    // property name, so SaveChanges writes only the columns whose values differ.
                    dbCompanyContext.Entry(dbCompany).CurrentValues.SetValues(company);
                    dbCompanyContext.SaveChanges();
                }
            }
        }
        public void DeleteCompany(Company company)
        {
            using (var dbCompanyContext = new dbCompanyContext(connectionString))
            {
                // Attach and Remove delete the row by key without loading it; if no row has that
                // key, SaveChanges throws DbUpdateConcurrencyException.
                dbCompanyContext.Companies.Attach(company);
                dbCompanyContext.Companies.Remove(company);
                dbCompanyContext.SaveChanges();
            }
        }
        public Company GetCompany(string nickOrName)
        {
            Company company = new Company();
            using (var dbCompanyContext = new dbCompanyContext(connectionString))
            {
                // Nick and Name are lowercased, and so is the term, so they match
                // case-insensitively as substrings; FiscID is compared as stored. For example,
                // "Ab" matches Name "LAB Trade". Only the first match is returned, in whatever
                // order the database yields rows.
                var searchedCompanies = dbCompanyContext.Companies.Where(
                    t => (new[] { t.Nick.ToLower(), t.Name.ToLower(), t.FiscID }).Any(s=>s.Contains(nickOrName.ToLower()))
                ).ToList();
                if (searchedCompanies.Count > 0)
                {
                    company = searchedCompanies[0];
                }
                return company;
            }
        }

        public List<Company> GetFittingCompanies(string nickOrName)
        {
            List<Company> companies = new List<Company>();
            using (var dbCompanyContext = new dbCompanyContext(connectionString))
            {
                // Same filter as GetCompany(string), but it keeps every match; the result is never
                // null.
                var searchedCompanies = dbCompanyContext.Companies.Where(
                    t => (new[] { t.Nick.ToLower(), t.Name.ToLower(), t.FiscID }).Any(s => s.Contains(nickOrName.ToLower()))
                ).ToList();
                if (searchedCompanies.Count > 0)
                {
                    companies = searchedCompanies;
                }
                return companies;
            }
        }
        public Company GetCompany(int Id)
        {
            using (var dbCompanyContext = new dbCompanyContext(connectionString))
            {
                // A miss returns a blank Company rather than null, so callers cannot detect it
                // with a null check.
                var companies = dbCompanyContext.Companies.Where(t => t.Id == Id).ToList();
                if (companies.Count > 0)
                    return companies[0];
                else
                    return new Company();
            }
        }

        public Company GetCompanyByPhone(string phone)
        {
            if (string.IsNullOrEmpty(phone))
                return new Company();
            using (var dbCompanyContext = new dbCompanyContext(connectionString))
            {
                // Exact equality on PhoneMain or FaxMain with no normalization, so "+1 555" and
                // "1555" do not match.
                var companies = dbCompanyContext.Companies.Where(t => t.PhoneMain == phone || t.FaxMain == phone).ToList();
                if (companies.Count > 0)
                    return companies[0];
                else
                    return new Company();
            }
        }

        public List<Company> GetCompanies()
        {
            using (var dbCompanyContext = new dbCompanyContext(connectionString))
            {
                // Leaves out the row with Id 0.
                return dbCompanyContext.Companies.Where(t => t.Id != 0).ToList();
            }
        }
        public  List<Company> GetCompanies(List<int> companyIDs)
        {
            using (var dbCompanyContext = new dbCompanyContext(connectionString))
            {
                List<Company> companies = new List<Company>();
                var c =  dbCompanyContext.Companies;
                // A null or empty ID list returns every company, including Id 0.
                if (companyIDs != null && companyIDs.Count > 0)
                {
                    // Output follows the order of companyIDs and repeats duplicates: IDs [3, 1, 3]
                    // give company 3, company 1, company 3. Each outer pass enumerates the DbSet
                    // again, so the table is read once per ID.
                    foreach (int id in companyIDs)
                    {
                        foreach (var comp in c)
                        {
                            if (comp.Id == id)
                                companies.Add(comp);
                        }
                    }
                }
                else
                    companies = c.ToList<Company>();
                return companies;
            }
        }
        public void Close()
        {
            // Disposes only the context made in the constructor; the other methods still work
            // afterwards because they open their own contexts.
            this.companyContext?.Dispose();
        }
    }

    public class dbCompanyContext : DbContext
    {
        public dbCompanyContext(string connectionString)
            : base(connectionString)
        {
            try
            {
                // The initializer runs only if it has not yet run for this context type in the app
                // domain; any exception is caught and ignored, so construction does not fail here.
                Database.Initialize(false);
            }
            catch (System.Exception ex)
            { }
        }

        public DbSet<Company> Companies { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Company>().ToTable("Companies", "public");
        }
    }
}
