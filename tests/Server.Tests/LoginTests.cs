/*
 * Checks the login exchange against a server started for each test. It covers what a good login
 * loads into Core and its static lists, and that settings completion fires once. It also covers
 * where the fields map is written, retrying after a refused connection, and refusing a wrong
 * password.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Server.Tests
{
    [Collection("server")]
    public class LoginTests
    {
        [Fact]
        public void GoodLoginBringsTheSettingsOnce()
        {
            using (ServerClient c = new ServerClient())
            {
                Assert.True(c.LoginResult.startJob);
                Assert.Equal("1", c.Core.userDbID);
                Assert.Equal("201", c.Core.settings.myExt);
                Assert.Equal("600", c.Core.settings.groups);
                Assert.Equal(6, c.Core.settings.ServerVersion);
                Assert.Equal("127.0.0.1-1", global::Core.Core.ContactCenterID);
                // Each device row is a string array indexed by column: column 1 is the number, and
                // 8 and 9 hold the group and member lists.
                Assert.Equal(5, global::Core.Core.pbx_dss_parms_list.Count);
                Assert.Equal("i201:i202", global::Core.Core.pbx_dss_parms_list.Single(p => p[1] == "600")[9]);
                // The letter before each number changes after a logoff, as PbxStateTests shows
                // with o600.
                Assert.Equal("i600", global::Core.Core.pbx_dss_parms_list.Single(p => p[1] == "201")[8]);
                Assert.Equal(2, global::Core.Core.speedDial.Count);
                Assert.Equal("True", global::Core.Core.rights.Rows[0]["MAKE_CALLS"].ToString());

                // The count must still be 1 after this, so the fallback does not raise a second
                // completion.
                Thread.Sleep(1700); // past the 1.5 s fallback of SettingsMessagesProcessor
                Assert.Equal(1, c.SettingsCompleted);
            }
        }

        [Fact]
        public void FieldsMapIsSavedAsItsOwnFileBesideTheProgram()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fieldsmap.xml");
            // Moving the write time back makes a fresh save detectable by the later timestamp
            // check.
            DateTime old = new DateTime(2001, 1, 1);
            File.SetLastWriteTimeUtc(path, old);
            // Deleting first lets the final assert show that the login does not create this file.
            File.Delete("wcfclientconfig.config");
            using (ServerClient c = new ServerClient())
            {
                ServerClient.WaitFor(() => c.Core.fieldsMap != null, "the fields map");
                Assert.True(File.GetLastWriteTimeUtc(path) > old);
                Assert.Equal(c.Core.fieldsMap.ToString(), XDocument.Load(path).ToString());
                Assert.False(File.Exists("wcfclientconfig.config"));
            }
        }

        [Fact]
        public void ConnectingAgainAfterARefusedConnectionLogsIn()
        {
            using (ServerClient c = new ServerClient(refusedFirst: true))
            {
                Assert.True(c.LoginResult.startJob);
            }
        }

        [Fact]
        public void WrongPasswordIsRefusedWithItsCause()
        {
            // waitSettings is false because a refused login never completes settings, and that
            // wait would time out.
            using (ServerClient c = new ServerClient("agent1", "0000", false))
            {
                Assert.False(c.LoginResult.startJob);
                Assert.Equal("wrongPassword", c.LoginResult.rejectCause);
                // The refused login leaves socketID unset.
                Assert.Null(c.Core.socketID);
            }
        }
    }
}
