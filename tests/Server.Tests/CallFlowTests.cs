using System.IO;
using System.Linq;
using ComState;
using Xunit;

namespace Server.Tests
{
    [Collection("server")]
    public class CallFlowTests
    {
        [Fact]
        public void TypedIncomingCallBecomesARowAndCancelingClearsIt()
        {
            using (ServerClient c = new ServerClient())
            {
                string id = c.Type("call 37322123456 201").Split(' ')[1];
                ServerClient.WaitFor(() => c.Core.CallStArray[0] != null, "the call row");
                CIDLL.CallState row = c.Core.CallStArray[0];
                Assert.Equal("alerting", row.CallStatus);
                Assert.Equal("37322123456", row.calling_dev);
                Assert.Equal("INC_PUBLIC", row.dir_zone);
                Assert.Equal("201:" + id, row.shortConnectionID);

                c.Type("end " + id);
                ServerClient.WaitFor(() => c.Core.CallStArray[0] == null, "the row cleared");
                Assert.Same(c.Core.empty, c.Core.room[0]);
            }
        }

        [Fact]
        public void RowButtonsComeBackAsCallEventsAndAcks()
        {
            using (ServerClient c = new ServerClient())
            {
                CommandState ack = null;
                c.Core.ackMessProcessor.EvtCommandAckReceived += a => ack = a;
                c.Type("call 37322123456 201");
                ServerClient.WaitFor(() => c.Core.CallStArray[0] != null, "the call row");

                Press(c, CommandsTypes.CmdsType.new_answer);
                ServerClient.WaitFor(() => ack != null && c.Core.CallStArray[0].CallStatus == "established", "the answer");
                Assert.True(ack.Ack);
                Assert.Equal(CommandsTypes.CmdsType.new_answer, ack.Command);
                Assert.Equal("201", c.Core.CallStArray[0].answ_ext);

                ack = null;
                Press(c, CommandsTypes.CmdsType.hangup_alert);
                ServerClient.WaitFor(() => ack != null && c.Core.CallStArray[0] == null, "the hang-up");
                Assert.Equal(CommandsTypes.CmdsType.hangup_alert, ack.Command);
            }
        }

        [Fact]
        public void FinishedCallCdrLandsInTheLogFile()
        {
            using (ServerClient c = new ServerClient())
            {
                c.Core.settings.use_log = true;
                c.Core.settings.log_path = Path.GetTempFileName();
                string id = c.Type("call 37369111222 201").Split(' ')[1];
                c.Type("answer " + id);
                c.Type("end " + id);
                ServerClient.WaitFor(() => File.ReadAllText(c.Core.settings.log_path).Contains("37369111222"), "the CDR line");
                string line = File.ReadAllLines(c.Core.settings.log_path).Single();
                Assert.Contains(";INC_PUBLIC;37369111222;201;201;answered;", line);
                File.Delete(c.Core.settings.log_path);
            }
        }

        /// <summary>A call-view row button, sent as CallViewButtons sends it.</summary>
        private static void Press(ServerClient c, CommandsTypes.CmdsType command)
        {
            c.Core.cController.requestTransmitter.ProsessCommand(new CommandState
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
