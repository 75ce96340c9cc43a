/*
 * Checks that Contact keeps its comma-separated CompanyIDs text and its CompanyIDList in step when
 * a company is made the default or removed.
 */
using CRM_Types;
using Xunit;

namespace CRM_Types.Tests
{
    public class ContactCompanyLinksTests
    {
        [Fact]
        public void SetDefaultCompany_PutsIdFirstWithoutDuplicate()
        {
            var contact = new Contact { CompanyIDs = "2,5" };
            // Id 5 is already in "2,5", so it moves to the front and is not added again: the list
            // becomes 5,2 and the text "5,2".
            contact.SetDefaultCompany(5);
            Assert.Equal(new[] { 5, 2 }, contact.CompanyIDList);
            Assert.Equal("5,2", contact.CompanyIDs);
        }

        [Fact]
        public void RemoveCompany_DropsPresentIdAndKeepsListForAbsentId()
        {
            var contact = new Contact { CompanyIDs = "2,5" };
            contact.RemoveCompany(2);
            Assert.Equal(new[] { 5 }, contact.CompanyIDList);
            Assert.Equal("5", contact.CompanyIDs);
            // Id 7 is not in the list, so removing it leaves both the list and the text as they
            // were.
            contact.RemoveCompany(7);
            Assert.Equal(new[] { 5 }, contact.CompanyIDList);
            Assert.Equal("5", contact.CompanyIDs);
        }
    }
}
