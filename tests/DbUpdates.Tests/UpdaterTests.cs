/*
 * Tests Updater's column helpers on a scratch table that each test gets freshly created with Id
 * and Name columns and that Dispose drops. AddColumn reports its outcome as a number: 0 when the
 * column is added, -1 for a missing table.
 */
using System;
using LaNet.Utilits;
using Xunit;

namespace DbUpdates.Tests
{
    public class UpdaterTests : IDisposable
    {
        // Updater takes the login and password encrypted, as the server sends them.
        private readonly Updater updater = new Updater(TestDb.Host, TestDb.Port, TestDb.Database,
            EnrDcr.EnrResult(TestDb.User), EnrDcr.EnrResult(TestDb.Password));

        public UpdaterTests()
        {
            TestDb.Scalar("DROP TABLE IF EXISTS public.\"UpdaterScratch\"; " +
                          "CREATE TABLE public.\"UpdaterScratch\" (\"Id\" serial PRIMARY KEY, \"Name\" text)");
        }

        public void Dispose()
        {
            TestDb.Scalar("DROP TABLE IF EXISTS public.\"UpdaterScratch\"");
        }

        [Fact]
        public void CheckColumnExists_TrueForPresentColumnFalseForMissingOne()
        {
            Assert.True(updater.CheckColumnExists("UpdaterScratch", "Name"));
            Assert.False(updater.CheckColumnExists("UpdaterScratch", "Birthday"));
        }

        [Fact]
        public void AddColumn_OnMissingTable_ReturnsMinusOne()
        {
            // A missing table gives -1 rather than an exception.
            Assert.Equal(-1, updater.AddColumn("NoSuchTable", "Comment", "text", "", false));
        }

        [Fact]
        public void AddColumn_NotNullFlagDecidesWhetherTheColumnTakesNull()
        {
            Assert.Equal(0, updater.AddColumn("UpdaterScratch", "Comment", "text", "", false));
            // Both columns are added to an existing table. Birthday, with notNull true, is given a
            // default so the column can be added.
            Assert.Equal(0, updater.AddColumn("UpdaterScratch", "Birthday", "date", "1920-01-01", true));
            // The nullable Comment accepts NULL, while Birthday, added with notNull true, rejects
            // it with a PostgresException.
            TestDb.Scalar("INSERT INTO public.\"UpdaterScratch\" (\"Comment\") VALUES (NULL)");
            Assert.Throws<Npgsql.PostgresException>(() =>
                TestDb.Scalar("INSERT INTO public.\"UpdaterScratch\" (\"Birthday\") VALUES (NULL)"));
        }
    }
}
