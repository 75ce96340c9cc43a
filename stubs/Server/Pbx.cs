// Telephony-server stand-in (stubs/Server): the PBX side of the maker's telephony server. Calls are kept here;
// each change goes to the clients watching a party of the call as the call event a PBX link would give
// (CALL_EVENT), the DSS lamps of the devices as dssVISUALIZATION, and a finished call becomes a row of `calls`
// and a CDR line.
using System;
using System.Collections.Generic;
using System.Linq;
using ComState;
using LaNet.XmlUtils;
using Npgsql;
using C = ComState.CommandsTypes.CmdsType;

namespace Server
{
    public class Call
    {
        public int Id;
        public string Calling, Called, Alerting, Connected, LastRedirDev, State = "alerting", LocalState = "alerting";
        public DateTime Begin = DateTime.Now, Established, HoldStart, End;
        public int HoldSeconds;
        public bool Transferred;
        public List<string> Delivered = new List<string>();
        public List<string> ConfParties = new List<string>();
        public HashSet<ClientSession> Seen = new HashSet<ClientSession>();
        public HashSet<string> Lit = new HashSet<string>();

        public byte[] Ref { get { return BitConverter.GetBytes(Id); } }
        public string ScID(string device) { return device + ":" + Id; }
    }

    public class Pbx
    {
        private TelephonyServer server;
        private Dictionary<int, Call> calls = new Dictionary<int, Call>();
        private int lastId;
        public readonly object Sync = new object();

        public Pbx(TelephonyServer server)
        {
            this.server = server;
        }

        private ServerConfig config { get { return server.Config; } }

        public List<Call> Calls { get { return calls.Values.ToList(); } }

        public Call Find(string connectionID)
        {
            int id;
            if (connectionID == null || !int.TryParse(connectionID.Split(':').Last(), out id)) return null;
            Call call;
            calls.TryGetValue(id, out call);
            return call;
        }

        private Device Device(string dn)
        {
            return config.Devices.FirstOrDefault(d => d.DN == dn);
        }

        /// <summary>A new call ringing at <paramref name="called"/>; under the given line id, else a new one.</summary>
        public Call Start(string calling, string called, int id = 0)
        {
            Call call = new Call { Id = id > 0 ? id : ++lastId, Calling = calling, Called = called, Alerting = called };
            call.Delivered.Add(called);
            calls[call.Id] = call;
            Notify(call, "alerting");
            return call;
        }

        public void Answer(Call call, string device, string localState)
        {
            if (call.Established == DateTime.MinValue) call.Established = DateTime.Now;
            if (!call.Delivered.Contains(device)) call.Delivered.Add(device);
            call.Connected = device;
            call.Alerting = null;
            call.State = "established";
            call.LocalState = localState ?? "talk";
            Notify(call, "established");
        }

        public void Hold(Call call)
        {
            call.HoldStart = DateTime.Now;
            call.State = call.LocalState = "hold";
            Notify(call, "hold");
        }

        public void Retrieve(Call call)
        {
            if (call.State == "hold") call.HoldSeconds += (int)(DateTime.Now - call.HoldStart).TotalSeconds;
            call.State = "retrieved";
            call.LocalState = "talk";
            Notify(call, "retrieved");
        }

        public void Redirect(Call call, string destination)
        {
            call.LastRedirDev = call.Alerting;
            call.Alerting = destination;
            call.LocalState = "redirected";
            if (!call.Delivered.Contains(destination)) call.Delivered.Add(destination);
            Notify(call, "alerting");
        }

        public void Conference(Call call, string device)
        {
            if (call.ConfParties.Count == 0) call.ConfParties.AddRange(new[] { call.Calling, call.Connected ?? call.Called });
            call.ConfParties.Add(device);
            call.State = call.LocalState = "conferenced";
            Notify(call, "conferenced", "AddedParty", device);
        }

        /// <summary>
        /// Concludes a consultation: the party held on the first call is joined with the consulted one,
        /// and the consultation call ends.
        /// </summary>
        public void Transfer(Call call, Call consult, string device)
        {
            string other = consult.Connected ?? consult.Alerting ?? consult.Called;
            End(consult);
            if (call.Calling == device) call.Calling = other; else call.Connected = other;
            call.Transferred = true;
            call.State = "established";
            call.LocalState = "transferred";
            Notify(call, "established");
        }

        public void End(Call call)
        {
            if (!calls.Remove(call.Id)) return;
            call.End = DateTime.Now;
            if (call.State == "hold") call.HoldSeconds += (int)(call.End - call.HoldStart).TotalSeconds;
            call.State = "canceling";
            string cdr = WriteRow(call);
            foreach (ClientSession session in call.Seen)
            {
                session.Send(Event(session, call, "canceling"));
                xmlBuilder b = new xmlBuilder();
                b.xmlBaseMess(session.SocketID, "CDR", "CDR", call.Ref, call.Ref, 0, CrossID(call), -1);
                b.AddNode("InfoElement", null, "CDR", null, cdr);
                session.Send(b.message);
            }
            Lamps(call);
        }

        /// <summary>
        /// Sends the event to every client whose user watches a party of the call. A client that meets the
        /// call first gets the event that makes its row (originated for its own outgoing call, else alerting),
        /// and ringerState when the call rings at or comes from the user's own extension; one that watches no
        /// party any more gets canceling. A call alerting at a group tells the group's side which members it
        /// rings at (ringingInGroupscID).
        /// </summary>
        public void Notify(Call call, string command, params string[] info)
        {
            string[] parties = { call.Calling, call.Called, call.Alerting, call.Connected };
            foreach (ClientSession session in server.Sessions)
            {
                if (!parties.Any(session.User.Watches))
                {
                    if (call.Seen.Remove(session)) session.Send(Event(session, call, "canceling"));
                    continue;
                }
                string first = session.User.Watches(call.Calling) && !session.User.Watches(call.Alerting) ? "originated" : "alerting";
                if (call.Seen.Add(session))
                {
                    session.Send(Event(session, call, first, info));
                    if (call.Alerting == session.User.Ext || call.Calling == session.User.Ext)
                        session.Send(Event(session, call, "ringerState", "CallID", Convert.ToBase64String(call.Ref)));
                }
                else if (command == "alerting") session.Send(Event(session, call, first == "originated" ? "originated_fwd" : "redirected", info));
                if (command != "alerting") session.Send(Event(session, call, command, info));
                else if (first == "alerting" && Device(call.Alerting)?.Category == "group")
                    session.Send(Event(session, call, "alerting", "callUpdateState", "update", "ringingInGroupscID", string.Join("-",
                        Device(call.Alerting).Members.Split(':').Where(m => m.StartsWith("i")).Select(m => call.ScID(m.Substring(1))))));
            }
            Lamps(call);
        }

        /// <summary>dssVISUALIZATION of each of this PBX's devices in the call, canceling when it has left it.</summary>
        private void Lamps(Call call)
        {
            HashSet<string> now = new HashSet<string>(new[] { call.Calling, call.Alerting, call.Connected }
                .Where(d => call.State != "canceling" && Device(d) != null));
            foreach (string device in now.Union(call.Lit))
            {
                string state = !now.Contains(device) ? "canceling" : device == call.Alerting ? "alerting"
                    : call.State == "alerting" ? "originated" : call.State;
                foreach (ClientSession session in server.Sessions)
                    session.Send(Event(session, call, "dssVISUALIZATION", "device", device, "deviceCallState", state,
                        "ShortConnectionID", call.ScID(device)));
            }
            call.Lit = now;
        }

        private string Zone(ClientSession session, Call call)
        {
            bool local = Device(call.Calling) != null && Device(call.Connected ?? call.Alerting ?? call.Called) != null;
            return (session.User.Watches(call.Calling) ? "OUT_" : "INC_") + (local ? "LOCAL" : "PUBLIC");
        }

        /// <summary>The group the call was delivered to, if any.</summary>
        private string Group(Call call)
        {
            return new[] { call.Called }.Concat(call.Delivered).FirstOrDefault(d => Device(d)?.Category == "group");
        }

        private string CrossID(Call call)
        {
            bool local = Device(call.Calling) != null && Device(call.Called) != null;
            return (local ? "1 33 " : "1 49 ") + call.Id;
        }

        public System.Xml.XmlDocument Event(ClientSession session, Call call, string command, params string[] info)
        {
            xmlBuilder b = new xmlBuilder();
            b.xmlBaseMess(session.SocketID, "CALL_EVENT", command, call.Ref, call.Ref, 0, CrossID(call), -1);
            b.AddNode("message", null, "CallID", null, call.Id.ToString());
            string own = session.User.Watches(call.Calling) ? call.Calling : call.Connected ?? call.Alerting ?? call.Called;
            string zone = Zone(session, call);
            string[] fields =
            {
                "calling_dev", call.Calling, "called_dev", call.Called, "alerting_dev", call.Alerting,
                "connected_dev", call.Connected, "LastRedirDev", call.LastRedirDev, "dir_zone", zone,
                "local_state", call.LocalState, "shortConnectionID", call.ScID(own), "current_connection", call.ScID(own),
                "CallID", call.Id.ToString(), "BeginTimestampHex", call.Begin.Ticks.ToString("X"),
                "EstablishedTimestampHex", call.Established.Ticks.ToString("X"), "EndTimestampHex", call.End.Ticks.ToString("X"),
                zone == "INC_PUBLIC" ? "IncomingTrunk" : "OutgoingTrunk", zone.EndsWith("PUBLIC") ? config.Trunk : null,
                "caller", call.Calling, "callee", call.Called, "monitorCrossRefID", Device(Group(call))?.Mcr ?? CrossID(call)
            };
            // The given values go first and stand in for the call's own of the same name.
            string[] all = info.Concat(fields).ToArray();
            HashSet<string> added = new HashSet<string>();
            for (int i = 0; i < all.Length; i += 2)
            {
                if (all[i + 1] != null && added.Add(all[i])) b.AddNode("InfoElement", null, all[i], null, all[i + 1]);
            }
            if (call.ConfParties.Count > 0)
            {
                b.AddNode("InfoElement", null, "CallsInConf", null, call.ConfParties.Count.ToString());
                for (int k = 0; k < call.ConfParties.Count; k++) b.AddNode("ConfParties", null, "Party", k.ToString(), call.ConfParties[k]);
            }
            return b.message;
        }

        /// <summary>
        /// A command of a client's row button, dialer or DSS panel: the calls change as the PBX would change
        /// them, and the command comes back to the client with Ack set (and the ids it needs).
        /// </summary>
        public void Command(ClientSession session, CommandState cmd)
        {
            Call call = Find(cmd.shortConnectionID) ?? Find(cmd.ConnectionID);
            string device = string.IsNullOrEmpty(cmd.device) ? session.User.Ext : cmd.device;
            switch (cmd.Command)
            {
                case C.new_answer: case C.Answer: case C.connect: case C.new_GroupAnswer:
                    if (call != null && call.State == "hold") Retrieve(call);
                    else if (call != null) Answer(call, device, null);
                    break;
                case C.call_pickup: case C.Pickup: case C.Pickup_direct: case C.phoneWork:
                    if (call != null) Answer(call, device, "callPickupEstablished");
                    break;
                case C.new_unpark:
                    if (call != null) Answer(call, cmd.dialed ?? device, null);
                    break;
                case C.hangup: case C.hangup_alert: case C.Clear_Connection: case C.clearConnection: case C.ClearConnection: case C.Releasecall:
                    if (call != null) End(call);
                    break;
                case C.new_hold: case C.Call_Hold:
                    if (call != null) Hold(call);
                    cmd.Command = C.inHoldAct;
                    cmd.shortNewConnectionID = device + ":" + ++lastId;
                    break;
                case C.new_retrieve:
                    if (call != null) Retrieve(call);
                    break;
                case C.Set_Mode: case C.MakeCall: case C.phoneMakeCall: case C.CallBack:
                    if (cmd.Command == C.Set_Mode && !cmd.newCall) break;
                    cmd.shortConnectionID = Start(device, cmd.dialed).ScID(device);
                    break;
                case C.Dial_digit:
                    // Digits on a line with no call start one from the device under the line's id; while that
                    // call is not answered, the next digits extend its number.
                    if (call == null) Start(device, cmd.dialed, int.Parse(cmd.shortConnectionID.Split(':').Last()));
                    else if (call.Calling == device && call.Established == DateTime.MinValue)
                    {
                        call.Called = call.Alerting = call.Delivered[0] = call.Called + cmd.dialed;
                        Notify(call, "alerting");
                    }
                    break;
                case C.New_Consult:
                    if (call != null) Hold(call);
                    cmd.shortNewConnectionID = Start(device, cmd.dialed).ScID(device);
                    break;
                case C.Transfer_Conclude:
                    Call consult = Find(cmd.shortNewConnectionID);
                    if (call != null && consult != null) Transfer(call, consult, device);
                    break;
                case C.Redirect: case C.RedirectCall:
                    if (call != null) Redirect(call, cmd.dialed);
                    break;
                case C.intrude: case C.Conference: case C.ConferenceCall: case C.Join: case C.Managed_Barge:
                    if (call != null) Conference(call, device);
                    cmd.Command = C.inConfAct;
                    cmd.shortNewConnectionID = call?.ScID(device);
                    break;
                case C.monitor:
                    cmd.Command = C.inMON;
                    cmd.shortConnectionID = call?.ScID(device);
                    break;
                case C.dlrLogin: case C.dlrLogoff:
                    AgentState(cmd.device, cmd.dialed, cmd.Command == C.dlrLogin);
                    break;
                case C.Username: case C.AgentCentral:
                    ServiceState(cmd.dialed, cmd.Command == C.Username ? "ins" : "ous");
                    break;
                case C.CheckPassword:
                    Rename(cmd.dialed, cmd.Arg01);
                    break;
                case C.dlrDevActive:
                    ActiveDevice(cmd.dialed, int.Parse(cmd.Arg01));
                    break;
                case C.DataTransferDevicesListUpdated:
                    cmd.Command = C.CmdIsAgentLocked;
                    cmd.Arg01 = false.ToString();
                    cmd.Arg02 = string.Empty;
                    break;
            }
            cmd.Ack = true;
            xmlBuilder b = new xmlBuilder();
            b.xmlBaseMess(session.SocketID, "CALL_SERVICE_ACK", cmd.Command.ToString(), call?.Ref, call?.Ref, 0, "", -1);
            b.AddNode("InfoElement", null, "ReqCommand", null, LaNet.Serialization.BinaryObjectSerialization.Serialization(cmd));
            session.Send(b.message);
        }

        /// <summary>Group logon/logoff of an agent: the group's member list and every client are updated.</summary>
        public void AgentState(string device, string group, bool loggedOn)
        {
            Device g = Device(group);
            if (g == null) return;
            g.Members = string.Join(":", g.Members.Split(':').Select(m => m.Length > 1 && m.Substring(1) == device ? (loggedOn ? "i" : "o") + device : m));
            server.SendAll(s => Logic(s, "deviceLogicalState", "device", device, "group", group, "deviceLogicalState", loggedOn ? "AgtLoggedOn" : "AgtLoggedOff"));
        }

        public void ServiceState(string device, string state)
        {
            Device d = Device(device);
            if (d == null) return;
            d.State = state;
            server.SendAll(s => Logic(s, "deviceServiceState", "device", device, "deviceServiceState", state));
        }

        public void Rename(string device, string name)
        {
            Device d = Device(device);
            if (d == null) return;
            d.Name = name;
            MolUpdate("updateKind", "UpdateName", "agent", device, "newName", name, "devCategory", d.Category);
        }

        /// <summary>The device of an NSX station's container (its dialing number) that takes its calls.</summary>
        public void ActiveDevice(string container, int active)
        {
            Device d = Device(container);
            if (d == null) return;
            d.ActiveDevice = active;
            MolUpdate("updateKind", "ChangeActiveDevice", "ActiveDeviceContainer", container, "ActiveDevice", active.ToString());
        }

        /// <summary>A MOL_UPDATE notification with the given name/value pairs to every client.</summary>
        private void MolUpdate(params string[] pairs)
        {
            server.SendAll(s =>
            {
                System.Xml.XmlDocument doc = xmlBuilder.SetupBaseDoc("NOTIFICATION");
                xmlBuilder.AddNode(doc, "NOTIFICATION", null, null, null, "COMMAND", null, null, "MOL_UPDATE");
                for (int i = 0; i < pairs.Length; i += 2)
                    xmlBuilder.AddNode(doc, "MOL_UPDATE", null, null, null, pairs[i], null, null, pairs[i + 1]);
                return doc;
            });
        }

        private System.Xml.XmlDocument Logic(ClientSession session, string command, params string[] info)
        {
            xmlBuilder b = new xmlBuilder();
            b.xmlBaseMess(session.SocketID, "LOGIC", command, null, null, 0, "", -1);
            for (int i = 0; i < info.Length; i += 2) b.AddNode("InfoElement", null, info[i], null, info[i + 1]);
            return b.message;
        }

        /// <summary>The row of `calls` for a finished call (when a database is configured); returns the CDR line.</summary>
        private string WriteRow(Call call)
        {
            bool answered = call.Established != DateTime.MinValue;
            string group = Group(call);
            bool local = Device(call.Calling) != null && Device(call.Called) != null;
            string zone = (Device(call.Calling) != null ? "OUT_" : "INC_") + (local ? "LOCAL" : "PUBLIC");
            int ring = (int)((answered ? call.Established : call.End) - call.Begin).TotalSeconds;
            int talk = answered ? (int)(call.End - call.Established).TotalSeconds - call.HoldSeconds : 0;
            string cdr = string.Join(";", call.Begin.ToString("yyyy-MM-dd HH:mm:ss"), zone, call.Calling, call.Called, call.Connected,
                answered ? "answered" : "not answered", "ring " + ring, "talk " + talk, "hold " + call.HoldSeconds);
            if (string.IsNullOrEmpty(config.CallsDbName)) return cdr;
            try
            {
                NpgsqlConnectionStringBuilder csb = new NpgsqlConnectionStringBuilder
                {
                    Host = config.PgIp, Port = config.PgPort, Database = config.CallsDbName,
                    Username = config.PgLogin, Password = LaNet.Utilits.EnrDcr.DcrResult(config.PgPassword), Enlist = false
                };
                using (NpgsqlConnection conn = new NpgsqlConnection(csb.ConnectionString))
                using (NpgsqlCommand sql = new NpgsqlCommand(
                    "WITH n AS (SELECT nextval(pg_get_serial_sequence('calls', 'id')) AS id) " +
                    "INSERT INTO calls (id, parentcall, \"timestamp\", originatedtimestamp, message, answeredstate, icdcalllost, calltransfered, " +
                    "callfinalized, callee, calleddev, callingdev, connecteddev, connecteddevlist, cdl, moncrossid, dirzone, talkdur, ringdur, " +
                    "holddur, prevcallstatus, inctrunk, outtrunk, forwardstate, callid) " +
                    "SELECT n.id, n.id, @end, @begin, @message, @answered, @lost, @transfered, true, @callee, @called, @calling, @connected, " +
                    "@connected, @cdl, @moncrossid, @dirzone, @talk, @ring, @hold, @group, @inctrunk, @outtrunk, @forward, @callid FROM n", conn))
                {
                    object[] values =
                    {
                        "end", call.End, "begin", call.Begin, "message", Device(group)?.Mcr, "answered", answered,
                        "lost", group != null && !answered, "transfered", call.Transferred, "callee", call.Connected,
                        "called", call.Called, "calling", call.Calling, "connected", call.Connected,
                        "cdl", string.Join(",", call.Delivered), "moncrossid", CrossID(call), "dirzone", zone, "talk", talk,
                        "ring", ring, "hold", call.HoldSeconds, "group", group, "inctrunk", zone == "INC_PUBLIC" ? config.Trunk : null,
                        "outtrunk", zone == "OUT_PUBLIC" ? config.Trunk : null, "forward", group != null && !answered ? 500 : 0,
                        "callid", call.Id.ToString()
                    };
                    for (int i = 0; i < values.Length; i += 2) sql.Parameters.AddWithValue((string)values[i], values[i + 1] ?? DBNull.Value);
                    conn.Open();
                    sql.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("calls row of call " + call.Id + " not written: " + ex.Message);
            }
            return cdr;
        }
    }
}
