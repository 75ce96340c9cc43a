/*
 * Runs call scenarios end to end against a live server and a real Core. Each test types console
 * commands at the server or presses row buttons, then polls Core's events, arrays or files until
 * the expected row, acknowledgement, log line or process output shows up. The call id from a
 * console reply ties later answer, end and ev commands to that call. Every scenario creates a
 * single call on a fresh Core, so only row 0 of CallStArray and room is checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ComState;
using Core;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Sharing the server collection keeps these tests from running in parallel with other classes
    /// that start a server and touch Core's static lists.
    /// </summary>
    [Collection("server")]
    public class CallFlowTests
    {
        [Fact]
        public void TypedIncomingCallBecomesARowAndCancelingClearsIt()
        {
            using (ServerClient c = new ServerClient())
            {
                CIDLL.CallState row = null;
                // The handler keeps only the latest state, so after the first event row holds the
                // object Core delivered.
                c.Core.EvtCallStateReceived += (state, room, user, connection) => row = state;
                // The second space-separated word of the console reply is the call id, used below
                // in shortConnectionID and in the end command.
                string id = c.Type("call 37322123456 201").Split(' ')[1];
                ServerClient.WaitFor(() => row != null, "the call row");
                // Same, not Equal: the event hands over the very object stored in row 0.
                Assert.Same(row, c.Core.CallStArray[0]);
                Assert.Equal("alerting", row.CallStatus);
                Assert.Equal("37322123456", row.calling_dev);
                Assert.Equal("INC_PUBLIC", row.dir_zone);
                // The short id joins the ringing extension and the call id, so extension 201 and
                // id 7 would give "201:7".
                Assert.Equal("201:" + id, row.shortConnectionID);
                // This is waited for rather than asserted, since the flag may be set after the row
                // event already fired.
                ServerClient.WaitFor(() => row.ringerActivated, "the ringer of a direct call");

                c.Type("end " + id);
                // Canceling empties slot 0, and room[0] goes back to the shared empty reference
                // that ServerClient put in every slot.
                ServerClient.WaitFor(() => c.Core.CallStArray[0] == null, "the row cleared");
                Assert.Same(c.Core.empty, c.Core.room[0]);
            }
        }

        [Fact]
        public void FailedForwardMovesTheRowToItsNewReference()
        {
            using (ServerClient c = new ServerClient())
            {
                string status = null;
                c.Core.EvtCallStateReceived += (state, room, user, connection) => status = state.CallStatus;
                string id = c.Type("call 37322123456 201").Split(' ')[1];
                ServerClient.WaitFor(() => status == "alerting", "the call row");
                // The ev command carries the new reference as base64; after the failed forward
                // room[0] must hold these same four bytes.
                byte[] newRef = { 1, 2, 3, 4 };
                c.Type("ev " + id + " alerting_fwd_failed NewCallRef=" + Convert.ToBase64String(newRef));
                ServerClient.WaitFor(() => status == "alerting_fwd_failed", "the failed forward");
                Assert.Equal(newRef, c.Core.room[0]);
            }
        }

        [Fact]
        public void GroupCallListsTheMembersItRingsAt()
        {
            using (ServerClient c = new ServerClient())
            {
                CIDLL.CallState row = null;
                c.Core.EvtCallStateReceived += (state, room, user, connection) => row = state;
                string id = c.Type("call 37322123456 600").Split(' ')[1];
                // Count > 0 is part of the wait because the row can arrive before its ringing list
                // is filled.
                ServerClient.WaitFor(() => row != null && row.ringingInGroupscID.Count > 0, "the group's ringing list");
                // Order matters here: both group members appear, each paired with the call id.
                Assert.Equal(new[] { "201:" + id, "202:" + id }, row.ringingInGroupscID);
                Assert.True(row.ringerActivated);
                Assert.Equal("1 60 600", row.monitorCorossRefID);
            }
        }

        [Fact]
        public void RowButtonsComeBackAsCallEventsAndAcks()
        {
            using (ServerClient c = new ServerClient())
            {
                CommandState ack = null;
                CIDLL.CallState row = null;
                string status = null;
                c.Core.ackMessProcessor.EvtCommandAckReceived += a => ack = a;
                c.Core.EvtCallStateReceived += (state, room, user, connection) => { row = state; status = state.CallStatus; };
                c.Type("call 37322123456 201");
                ServerClient.WaitFor(() => row != null, "the call row");

                // The ack and the status change arrive separately, so the wait needs both before
                // asserting.
                Press(c, CommandsTypes.CmdsType.new_answer);
                ServerClient.WaitFor(() => ack != null && status == "established", "the answer");
                Assert.True(ack.Ack);
                Assert.Equal(CommandsTypes.CmdsType.new_answer, ack.Command);
                // The answering extension is this Core's own, because the button was pressed from
                // its row.
                Assert.Equal("201", row.answ_ext);

                // Resetting makes the next wait see only the hang-up's ack, not the answer's.
                ack = null;
                Press(c, CommandsTypes.CmdsType.hangup_alert);
                ServerClient.WaitFor(() => ack != null && status == "canceling", "the hang-up");
                Assert.Equal(CommandsTypes.CmdsType.hangup_alert, ack.Command);
            }
        }

        [Fact]
        public void FinishedCallCdrLandsInTheLogFile()
        {
            using (ServerClient c = new ServerClient())
            {
                // Logging is switched on after login and pointed at a new empty temp file, so only
                // this call's CDR lands there.
                c.Core.settings.use_log = true;
                c.Core.settings.log_path = Path.GetTempFileName();
                string id = c.Type("call 37369111222 201").Split(' ')[1];
                c.Type("answer " + id);
                c.Type("end " + id);
                // Read as the log viewer would, while CDR_Processor may still be appending.
                Func<string> log = () => new StreamReader(new FileStream(c.Core.settings.log_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)).ReadToEnd();
                // Waiting for the trailing newline keeps a half-written line from being checked.
                ServerClient.WaitFor(() => log().EndsWith("\n"), "the CDR line");
                // Trim drops the newline. The fragment checks the fields between the separators,
                // from the zone through to the answered status.
                Assert.Contains(";INC_PUBLIC;37369111222;201;201;answered;", log().Trim());
                File.Delete(c.Core.settings.log_path);
            }
        }

        [Fact]
        public void ExternalAppStartsWithTheCallsTrunk()
        {
            using (ServerClient c = new ServerClient())
            {
                string script = Path.GetTempFileName(), output = script + ".args";
                // The script writes each argument in brackets to a temp file and then renames it,
                // so the output file appears only once complete.
                File.WriteAllText(script, "#!/bin/sh\nprintf '[%s] ' \"$@\" > " + output + ".tmp && mv " + output + ".tmp " + output + "\n");
                // The script needs the execute bit before it can be started as a process.
                System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
                c.Core.settings.ext_app_path = script;
                // Three of the five flags are set, and three bracketed arguments are expected
                // below.
                c.Core.settings.ext_app_parms = new[] { true, true, false, true, false };
                // ExternalApp is rebuilt after the settings change so it is created from the new
                // path and flags.
                c.Core.extApp = new global::Core.ExternalApp(c.Core.settings);
                c.Type("call 37322123456 201");
                ServerClient.WaitFor(() => File.Exists(output), "the started application");
                Assert.Equal("[37322123456] [201] [CO 1] ", File.ReadAllText(output));
                File.Delete(script);
                File.Delete(output);
            }
        }

        [Fact]
        public void CallerAreaIsNoneWithoutTheCodesFileAndForAnExtension()
        {
            // No rmcode1.txt lies beside the tests.
            DeviceState device = new DeviceState(new global::Core.Core()) { dirZone = "INC_PUBLIC", caller = "90212345678" };
            // With no area table loaded, a public caller resolves to null.
            Assert.Null(device.SetCallerArea());

            // areasDic is static, so the finally block restores it for the other tests.
            AreaCodes.areasDic = new Dictionary<string, string> { { "021", "Bucuresti" } };
            try
            {
                // With only the 021 entry loaded, this public caller resolves to it.
                Assert.Equal("Bucuresti", device.SetCallerArea());
                device.caller = "202";
                // An extension-length number gets no area even with the table loaded.
                Assert.Null(device.SetCallerArea());
            }
            finally
            {
                AreaCodes.areasDic = new Dictionary<string, string>();
            }
        }

        /// <summary>A call-view row button, sent as CallViewButtons sends it.</summary>
        private static void Press(ServerClient c, CommandsTypes.CmdsType command)
        {
            // Row 0 must already hold a call, or reading its shortConnectionID throws
            // NullReferenceException.
            c.Core.cController.requestTransmitter.ProcessCommand(new CommandState
            {
                Command = command,
                CmdCat = CommandsTypes.CmdCategory.From_Buttons,
                sender = CmdSender.CmdSenderCategory.CallView,
                device = c.Core.settings.myExt,
                CallStNr = 0,
                shortConnectionID = c.Core.CallStArray[0].shortConnectionID
            });
        }
    }
}
