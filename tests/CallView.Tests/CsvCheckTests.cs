/*
 * Tests CSV_Check.CheckFile on a temporary file. Each test writes its lines to that file and
 * compares the returned errors, written as "row field" strings. The constructor switches the
 * thread to en-US so that the comma is the separator. Dispose restores the earlier culture and
 * deletes the file. xUnit builds a new instance for each test, so every test gets its own file and
 * its own culture reset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CallView.FORMS.SMS;
using Xunit;

namespace CallView.Tests
{
    public class CsvCheckTests : IDisposable
    {
        readonly string file = Path.GetTempFileName();
        /// <summary>
        /// Captured before the constructor changes the culture, so Dispose can put it back. This
        /// also covers the ru-RU test, which changes the culture a second time.
        /// </summary>
        readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;

        public CsvCheckTests()
        {
            // The en-US list separator is ',', which is what the comma-separated lines in most
            // tests rely on.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = culture;
            File.Delete(file);
        }

        List<CsvErrorDescription> Check(params string[] lines)
        {
            File.WriteAllText(file, string.Join("\n", lines));
            return CSV_Check.CheckFile(file);
        }

        static string[] Errors(List<CsvErrorDescription> errors)
        {
            // An error at row 1 on the Phone column reads "1 Field: Phone".
            return errors.Select(e => e.RowNr + " " + e.MissMatchedField).ToArray();
        }

        [Fact]
        public void ListWithPhoneAndTextOnEveryLinePasses()
        {
            Assert.Empty(Check("Phone,Text,Name", "37369000001,Hello,Ann", "37369000002,Hi,"));
        }

        [Theory]
        [InlineData("Phone,Text")]
        public void HeaderWithFewerThanThreeFieldsFailsTheWholeFile(string header)
        {
            // "Phone,Text" has only two fields, so the whole file gets a single error at row 0 and
            // its data row is never checked.
            Assert.Equal(new[] { "0 No fields" }, Errors(Check(header, "37369000001,Hello,Ann")));
        }

        [Fact]
        public void EmptyFirstOrSecondFieldIsReportedByRowAndHeaderName()
        {
            // Rows are counted from 1 after the header. "37369000003" has no second field, so row
            // 3 reports Text. The two row-4 entries show that one row can report both fields.
            Assert.Equal(new[] { "1 Field: Phone", "2 Field: Text", "3 Field: Text", "4 Field: Phone", "4 Field: Text" },
                Errors(Check("Phone,Text,Name", ",Hello,Ann", "37369000002,,Bob", "37369000003", "", " , ,")));
        }

        [Fact]
        public void CheckingStopsOnceMoreThanTenErrorsAreFound()
        {
            // Twenty rows of ",," each give two errors. After row 5 there are 10 errors, which is
            // not more than ten, so checking goes on. After row 6 there are 12, so it stops there.
            List<CsvErrorDescription> errors = Check(new[] { "Phone,Text,Name" }.Concat(Enumerable.Repeat(",,", 20)).ToArray());
            Assert.Equal(12, errors.Count);
            Assert.Equal(6, errors.Last().RowNr);
        }

        [Fact]
        public void SeparatorIsTheCultureListSeparator()
        {
            // The ru-RU list separator is ';'. That keeps "Hello, world" as one field, while the
            // comma file below has a single header field and fails as "No fields".
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
            Assert.Empty(Check("Phone;Text;Name", "37369000001;Hello, world;Ann"));
            Assert.Equal(new[] { "0 No fields" }, Errors(Check("Phone,Text,Name", "37369000001,Hello,Ann")));
        }
    }
}
