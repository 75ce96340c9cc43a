/*
 * Drives Core's speed-dial handlers with a Core whose userDbID is 9101. After each change it
 * reloads the static localSpeedDial list from the database to see what was stored. The constructor
 * removes marked phones rows and resets the static list, so each test starts with nothing loaded.
 * Contacts carry the pbx marker as ContactCenterID, so Data.Clean removes their rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LaNet.Contact;
using Xunit;

namespace CoreData.Tests
{
    /// <summary>
    /// The agent's own speed dial: Core's handlers keep it in phones through PG_Phones.
    /// </summary>
    public class SpeedDialTests : IDisposable
    {
        private readonly global::Core.Core core = Data.NewCore();

        public SpeedDialTests()
        {
            Data.Clean();
            // localSpeedDial is static; without this reset an earlier test's contacts would still
            // be listed.
            global::Core.Core.localSpeedDial = new List<SpeedDialContact>();
        }

        public void Dispose()
        {
            Data.Clean();
        }

        private static SpeedDialContact NewContact(string phone, string name)
        {
            // Users holds the owning user's id, matching the core's userDbID 9101.
            return new SpeedDialContact { ContactPhone = phone, ContactName = name, ContactCenterID = Data.Pbx, Users = new long[] { 9101 } };
        }

        [Fact]
        public void AddedEditedDeletedContacts_AreTheUsersLocalSpeedDial()
        {
            SpeedDialContact contact = NewContact("0699200001", "Zyx Ion");
            contact.Prefix = "0";
            contact.IsMobile = true;
            core.SpeedDialContactAdded(contact);
            // Adding is expected to store the contact and give it an id.
            Assert.NotEqual(0, contact.id);

            // Reloads the list for core.userDbID from the database, replacing the static list.
            core.SetupLocalSpeedDialingList();
            SpeedDialContact loaded = Assert.Single(global::Core.Core.localSpeedDial);
            Assert.Equal(new object[] { contact.id, "0699200001", "Zyx Ion", "0", true, false, 9101L },
                new object[] { loaded.id, loaded.ContactPhone, loaded.ContactName, loaded.Prefix, loaded.IsMobile, loaded.IsPublic, loaded.Users.Single() });

            contact.ContactName = "Zyx Ion Popescu";
            contact.IsPublic = true;
            core.SpeedDialContactEdited(contact.id, contact);
            core.SetupLocalSpeedDialingList();
            Assert.Equal("Zyx Ion Popescu", Assert.Single(global::Core.Core.localSpeedDial).ContactName);

            core.userDbID = "9102";
            // Even marked IsPublic, the contact is not in another user's list.
            core.SetupLocalSpeedDialingList();
            Assert.Empty(global::Core.Core.localSpeedDial);

            core.userDbID = "9101";
            core.SpeedDialContactDeleted(contact);
            core.SetupLocalSpeedDialingList();
            Assert.Empty(global::Core.Core.localSpeedDial);
        }

        [Fact]
        public void SaveSpeedDialRequest_AddsNewPhonesAndEditsKnownOnes()
        {
            core.SaveSpeedDialRequestHandler(new List<SpeedDialContact> { NewContact("0699200002", "Zyx A"), NewContact("0799200002", "Zyx A") });
            // Saving is expected to put both contacts in the static list with ids set.
            Assert.Equal(2, global::Core.Core.localSpeedDial.Count(c => c.id != 0));

            // The two known phones are expected to be edited rather than added again, and the
            // third phone to be added.
            core.SaveSpeedDialRequestHandler(new List<SpeedDialContact>
            {
                NewContact("0699200002", "Zyx B"), NewContact("0799200002", "Zyx B"), NewContact("0699200003", "Zyx B")
            });

            core.SetupLocalSpeedDialingList();
            // Three phones, each once, all carrying the new name.
            Assert.Equal(new[] { "0699200002", "0799200002", "0699200003" }, global::Core.Core.localSpeedDial.Select(c => c.ContactPhone));
            Assert.All(global::Core.Core.localSpeedDial, c => Assert.Equal("Zyx B", c.ContactName));
        }
    }
}
