// Telephony-server stand-in (stubs/Server): the maker's telephony server, as far as the client needs it. Listens
// on the configured address and port (0 = any free port), keeps one ClientSession per connection, hosts the
// customer-card service, and takes the commands typed at its console (Execute).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Xml;

namespace Server
{
    public class TelephonyServer
    {
        private TcpListener listener;
        private ServiceHost toolsHost;
        private List<ClientSession> sessions = new List<ClientSession>();

        public ServerConfig Config { get; private set; }
        public Pbx Pbx { get; private set; }
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public TelephonyServer(ServerConfig config)
        {
            Config = config;
            Pbx = new Pbx(this);
        }

        /// <summary>The logged-in clients.</summary>
        public List<ClientSession> Sessions
        {
            get { lock (sessions) return sessions.Where(s => s.User != null).ToList(); }
        }

        public void Start()
        {
            if (!string.IsNullOrEmpty(Config.ToolsServiceAddress))
            {
                toolsHost = new ServiceHost(new ToolsService(Config.FullPath(Config.ToolsDataFile)), new Uri(Config.ToolsServiceAddress));
                toolsHost.AddServiceEndpoint(typeof(IToolsService), new BasicHttpBinding(), "");
                toolsHost.Open();
            }
            listener = new TcpListener(IPAddress.Parse(Config.Address), Config.Port);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "Server" }.Start();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    ClientSession session = new ClientSession(this, listener.AcceptTcpClient());
                    lock (sessions) sessions.Add(session);
                    new Thread(session.Run) { IsBackground = true, Name = session.SocketID }.Start();
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException) { }
        }

        public void Remove(ClientSession session)
        {
            lock (sessions) sessions.Remove(session);
        }

        public void SendAll(Func<ClientSession, XmlDocument> message)
        {
            foreach (ClientSession session in Sessions) session.Send(message(session));
        }

        public void Stop()
        {
            listener.Stop();
            lock (sessions) sessions.ToList().ForEach(s => s.Close());
            toolsHost?.Close();
        }

        public const string Help =
            "call <from> <to>        a call from <from> (any number) ringing at <to>; prints its id\n" +
            "answer <id> [device]    the call is answered (by <device>, else where it rings)\n" +
            "hold <id> | retrieve <id> | end <id>\n" +
            "ev <id> <event> [name=value ...]   sends the call event as it stands (any state of the call view)\n" +
            "ins <dn> | ous <dn>     device in / out of service\n" +
            "login <dn> <group> | logoff <dn> <group>   agent state in a group\n" +
            "name <dn> <new name>    renames a device (MOL_UPDATE)\n" +
            "calls | clients | help | quit";

        /// <summary>One console command; returns what the console shows.</summary>
        public string Execute(string line)
        {
            string[] a = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return "";
            lock (Pbx.Sync)
            {
                Call call = a.Length > 1 ? Pbx.Find(a[1]) : null;
                switch (a[0] + "/" + a.Length)
                {
                    case "call/3": return "call " + Pbx.Start(a[1], a[2]).Id;
                    case "answer/2": case "answer/3":
                        if (call == null) break;
                        Pbx.Answer(call, a.Length > 2 ? a[2] : call.Alerting ?? call.Called, null);
                        return "ok";
                    case "hold/2": if (call == null) break; Pbx.Hold(call); return "ok";
                    case "retrieve/2": if (call == null) break; Pbx.Retrieve(call); return "ok";
                    case "end/2": if (call == null) break; Pbx.End(call); return "ok";
                    case "ins/2": case "ous/2": Pbx.ServiceState(a[1], a[0]); return "ok";
                    case "login/3": case "logoff/3": Pbx.AgentState(a[1], a[2], a[0] == "login"); return "ok";
                    case "calls/1":
                        return string.Join("\n", Pbx.Calls.Select(c => c.Id + " " + c.Calling + " -> " + c.Called + " " + c.State + " " + (c.Connected ?? c.Alerting)));
                    case "clients/1": return string.Join("\n", Sessions.Select(s => s.SocketID + " " + s.User.Login + " " + s.User.Ext));
                    default:
                        if (a[0] == "ev" && a.Length > 2 && call != null)
                        {
                            Pbx.Notify(call, a[2], a.Skip(3).SelectMany(p => p.Split(new[] { '=' }, 2)).ToArray());
                            return "ok";
                        }
                        if (a[0] == "name" && a.Length > 2)
                        {
                            Pbx.Rename(a[1], string.Join(" ", a.Skip(2)));
                            return "ok";
                        }
                        return Help;
                }
                return "no call " + a[1];
            }
        }
    }
}
