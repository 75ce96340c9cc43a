/*
 * Checks how Core tracks PBX-side state sent by the server: the licence reply, the active device
 * of an NSX container, agent lock checks and device-list updates. Each test opens a ServerClient,
 * triggers a request or console command, and polls Core's fields or static lists until they
 * change. The lock test queues a delayed reply on the thread pool so it arrives while
 * CheckSystemDataLocked is still waiting.
 */
using System;
using System.Linq;
using System.Threading;
using System.Xml;
using ComState;
using Core;
using LaNet.Serialization;
using LaNet.Settings;
using LaNet.XmlUtils;
using Xunit;

namespace Server.Tests
{
    [Collection("server")]
    public class PbxStateTests
    {
        [Fact]
        public void LicenceRequestIsRefused()
        {
            using (ServerClient c = new ServerClient())
            {
                XmlDocument reply = null;
                c.Core.LicenseDataReceivedEvent += doc => reply = doc;
                // The licence request goes straight through the request transmitter, and the reply
                // arrives through LicenseDataReceivedEvent.
                c.Core.cController.requestTransmitter.SendRequest("SETUP", "ACTIVATE_KEY_STATE_REQUEST", "", "");
                ServerClient.WaitFor(() => reply != null, "the licence reply");

                // The call view's own parser (internal to CallView) fills core.lcns from the reply.
                object[] args = { reply, null };
                // The type is looked up by assembly-qualified name. Invoke writes the
                // constructor's out argument back into args[1], which is read on the next line.
                Type.GetType("CallView.FORMS.SMS.LicenseParser, CallView").GetConstructors()[0].Invoke(args);
                c.Core.lcns = (Tuple<string, int[], Options[]>)args[1];
                Assert.Equal(0, c.Core.lcns.Item3[8].value);
                // Every option of the refused licence has value 0.
                Assert.All(c.Core.lcns.Item3, o => Assert.Equal(0, o.value));
            }
        }

        [Fact]
        public void ActiveDeviceOfAnNsxContainerFollowsTheNotification()
        {
            // The NSX1000 model makes the server describe a container for this Core, whose dialing
            // number is the agent's extension.
            using (ServerClient c = new ServerClient(pbxModel: "NSX1000"))
            {
                Assert.Equal("201", global::Core.Core.MyContainerInfo.dialingNumber.ToString());
                // A DSS dlrDevActive command whose Arg01 of "2" should end as activeDevice 2 in
                // the container info.
                c.Core.cController.requestTransmitter.ProcessCommand(new ComState.CommandState
                {
                    Command = ComState.CommandsTypes.CmdsType.dlrDevActive,
                    CmdCat = ComState.CommandsTypes.CmdCategory.Disp,
                    sender = ComState.CmdSender.CmdSenderCategory.DSS,
                    dialed = global::Core.Core.MyContainerInfo.dialingNumber.ToString(),
                    Arg01 = "2"
                });
                ServerClient.WaitFor(() => global::Core.Core.MyContainerInfo.activeDevice == 2, "the active device");
            }
        }

        [Fact]
        public void LockCheckWaitsPastOtherAgentStateAcksForItsReply()
        {
            using (ServerClient c = new ServerClient())
            {
                // The lock reply (locked by agent2) comes half a second after the other ack.
                xmlBuilder reply = new xmlBuilder();
                // The reply is a CALL_SERVICE_ACK for CmdIsAgentLocked with a serialized
                // CommandState, Arg01 "True" and Arg02 the locking login.
                reply.xmlBaseMess(c.Core.socketID, "CALL_SERVICE_ACK", "CmdIsAgentLocked", null, null, 0, "", -1);
                reply.AddNode("InfoElement", null, "ReqCommand", null, BinaryObjectSerialization.Serialization(new CommandState
                    { Command = CommandsTypes.CmdsType.CmdIsAgentLocked, Arg01 = "True", Arg02 = "agent2", Ack = true }));
                // The delayed send runs on the thread pool, because the constructor below blocks
                // the test thread while it waits.
                ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(500); c.Server.SendAll(s => reply.message); });

                // A group login is sent: the server acks it at once with an agent-state ack that is not the lock reply.
                CheckSystemDataLocked check = new CheckSystemDataLocked(new CommandState
                {
                    Command = CommandsTypes.CmdsType.dlrLogin,
                    CmdCat = CommandsTypes.CmdCategory.Disp,
                    sender = CmdSender.CmdSenderCategory.DSS,
                    device = "201",
                    dialed = "600"
                }, c.Core);
                // The constructor returns only after a reply, so the lock fields are already set
                // here.
                Assert.True(check.isLocked);
                Assert.Equal("agent2", check.lockedBy);
            }
        }

        [Fact]
        public void NotificationAndStateUpdatesChangeTheDeviceList()
        {
            using (ServerClient c = new ServerClient())
            {
                // Single throws if the number is missing or appears twice in the list.
                Func<string, string[]> device = dn => global::Core.Core.pbx_dss_parms_list.Single(p => p[1] == dn);
                c.Type("name 202 Boris Petrov");
                c.Type("ous 203");
                c.Type("logoff 202 600");
                // Core writes the group's member list before the station's group list, so both are waited for.
                ServerClient.WaitFor(() => device("600")[9] == "i201:o202" && device("202")[8] == "o600", "the agent state");
                // Column 4 holds the name set by the name command, and column 3 the state set by
                // ous.
                Assert.Equal("Boris Petrov", device("202")[4]);
                Assert.Equal("ous", device("203")[3]);
                Assert.Equal("o600", device("202")[8]);
            }
        }
    }
}
