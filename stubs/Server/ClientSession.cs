// Telephony-server stand-in (stubs/Server): one connected client of the maker's telephony server. Messages are
// LaNet.TCP frames of LaNet.XmlUtils documents, dispatched by message/category (by the root name for chat
// documents): LOGIN, LOGOUT, SETUP, HEARTBEAT, CALL_SERVICE, SETTUPD, SMS, CHAT.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Xml;
using CommonTypes;
using ComState;
using CSTAHandler.KmeSpecificPrivateData.KmeServices;
using LaChat.Commands;
using LaNet.PROTOCOL;
using LaNet.Contact;
using LaNet.Serialization;
using LaNet.TCP;
using LaNet.Utilits;
using LaNet.XmlUtils;

namespace Server
{
    public class ClientSession
    {
        private TelephonyServer server;
        private TcpClient client;
        private NetworkStream stream;
        private readonly object sendLock = new object();
        private static byte[] empty = { 0, 255, 0, 255, 0 };
        private static int count;

        public User User;
        public string SocketID;

        public ClientSession(TelephonyServer server, TcpClient client)
        {
            this.server = server;
            this.client = client;
            stream = client.GetStream();
            SocketID = "SKT" + System.Threading.Interlocked.Increment(ref count);
        }

        public void Run()
        {
            try
            {
                string message;
                while ((message = MessageFrame.Read(stream)) != null)
                {
                    try { Dispatch(message); }
                    catch (Exception ex) when (!(ex is IOException)) { Console.WriteLine(SocketID + ": message not handled: " + ex.Message); }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException) { }
            Close();
        }

        public void Close()
        {
            client.Close();
            server.Remove(this);
        }

        public void Send(XmlDocument doc)
        {
            try
            {
                lock (sendLock) MessageFrame.Write(stream, doc.OuterXml);
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException) { }
        }

        private void Dispatch(string message)
        {
            xmlParser parser = new xmlParser(message);
            XmlDocument doc = parser.clientMessage;
            string category = parser.category ?? doc.DocumentElement.Name;
            string command = xmlParser.FindNode(doc, "COMMAND", null, null, null, null, null);
            if (User == null && category != "LOGIN") return;
            switch (category)
            {
                case "LOGIN":
                    if (command == "LOGIN_REQUEST") Login(xmlParser.FindNode(doc, command, null, null, "VALUE", null, null));
                    break;
                case "LOGOUT":
                    Close();
                    break;
                case "SETUP":
                    if (command == "NEED_SETTINGS") SendSettings();
                    if (command == "ACTIVATE_KEY_STATE_REQUEST") SendLicence();
                    break;
                case "HEARTBEAT":
                    XmlDocument ack = xmlBuilder.SetupBaseDoc("HEARTBEAT");
                    xmlBuilder.AddNode(ack, "HEARTBEAT", null, null, null, "COMMAND", null, null, "HEARTBEAT_ACK");
                    xmlBuilder.AddNode(ack, "HEARTBEAT_ACK", null, null, null, "SERVER_TIME_HEX", null, null, DateTime.Now.Ticks.ToString("X"));
                    Send(ack);
                    break;
                case "CALL_SERVICE":
                    object cmd = null;
                    BinaryObjectSerialization.Deserialization(parser.FindNode("InfoElement", null, null, "ReqCommand", null, null), ref cmd);
                    lock (server.Pbx.Sync) server.Pbx.Command(this, (CommandState)cmd);
                    break;
                case "SETTUPD":
                    StoreSettings(parser);
                    break;
                case "SMS":
                    // No SMS gateway stands behind this server: the command is acknowledged as sent.
                    XmlNode value = doc.SelectSingleNode("//" + command + "/VALUE");
                    object sms = null;
                    BinaryObjectSerialization.Deserialization(value.InnerText, ref sms);
                    ((SMS_Command)sms).Status = "smsSent";
                    value.InnerText = BinaryObjectSerialization.Serialization(sms);
                    Send(doc);
                    break;
                case "CHAT":
                    object chat = null;
                    BinaryObjectSerialization.Deserialization(xmlParser.FindNode(doc, command, null, null, "VALUE", null, null), ref chat);
                    Chat(doc, (ChatCommand)chat);
                    break;
                default:
                    Console.WriteLine(SocketID + ": " + category + " " + parser.command + " not handled");
                    break;
            }
        }

        private void Login(string value)
        {
            object tmp = null;
            BinaryObjectSerialization.Deserialization(value, ref tmp);
            GeneralData gd = (GeneralData)tmp;
            User user = server.Config.Users.FirstOrDefault(u => u.Login == gd.login);
            gd.startJob = user != null && user.Password == gd.psw;
            if (gd.startJob)
            {
                gd.myConnectionName = SocketID;
                gd.localEndpoint = client.Client.RemoteEndPoint.ToString();
                gd.dbID = user.DbID;
                gd.clientNick = user.Nick;
            }
            else gd.rejectCause = "wrongPassword";
            Console.WriteLine(SocketID + ": login " + gd.login + (gd.startJob ? " accepted" : " refused"));

            XmlDocument doc = xmlBuilder.SetupBaseDoc("LOGIN");
            xmlBuilder.AddNode(doc, "LOGIN", null, null, null, "COMMAND", null, null, "LOGIN_RESULT");
            xmlBuilder.AddNode(doc, "LOGIN_RESULT", null, null, null, "VALUE", null, null, BinaryObjectSerialization.Serialization(gd));
            Send(doc);
            if (gd.startJob) User = user;
        }

        private xmlBuilder Settings(string command)
        {
            xmlBuilder b = new xmlBuilder();
            b.xmlBaseMess(SocketID, "SETTINGS", command, empty, empty, 0, "", -1);
            return b;
        }

        private void SendSettings()
        {
            ServerConfig c = server.Config;
            xmlBuilder ext = Settings("EXT");
            string[] values =
            {
                "UserID", User.DbID.ToString(), "UserName", User.Nick, "MyExt", User.Ext, "Exts", User.Exts, "Groups", User.Groups,
                "AllowedExts", User.AllowedExts, "AllowedGroups", User.AllowedGroups, "db_path", c.DbPath, "dbNetpath", c.DbNetPath,
                "mainDbName", c.MainDbName, "callsDbName", c.CallsDbName, "pgip", c.PgIp, "pgport", c.PgPort.ToString(),
                "pglogin", EnrDcr.EnrResult(c.PgLogin), "pgpsw", c.PgPassword, "co_access", c.CoAccess,
                "pgDateTimeFormat", c.PgDateTimeFormat, "pbxID", c.PbxID, "pbxModel", c.PbxModel,
                "servercultureinfo", BinaryObjectSerialization.Serialization(CultureInfo.CurrentCulture), "serverVersion", c.ServerVersion
            };
            for (int i = 0; i < values.Length; i += 2) ext.AddNode("Settings", null, values[i], null, values[i + 1]);
            foreach (XmlElement e in new[] { User.UserSettings, User.UserRigths }.Where(e => e != null))
                ext.message.DocumentElement.AppendChild(ext.message.ImportNode(e, true));
            Send(ext.message);

            xmlBuilder cos = Settings("EXTCoS");
            cos.AddNode("InfoElement", null, "ext_cos", null, null);
            foreach (string item in User.CoS.Split(':')) cos.AddNode("ext_cos", null, "item", null, item);
            Send(cos.message);

            // On an NSX PBX slot 0 of a station holds its device container: the DN with its active device.
            List<string[]> devices = c.Devices.Select(d => new string[]
            {
                c.PbxModel.StartsWith("NSX") && d.Category == "station" ? BinaryObjectSerialization.Serialization(new KmeContainerInfo
                    { dialingNumber = new KmeDialingNumber { Number = d.DN }, activeDevice = d.ActiveDevice }) : null, d.DN, d.Category, d.State, d.Name, d.UsedForCLI, d.Mcr, d.Agent,
                string.Join(":", c.Devices.Where(g => g.Category == "group").SelectMany(g => g.Members.Split(':')
                    .Where(m => m.Length > 1 && m.Substring(1) == d.DN).Select(m => m[0] + g.DN))),
                d.Category == "station" ? d.PortType.ToString() : d.Members
            }).ToList();
            SendValue("DEVICELIST", "deviceList", devices);

            SendValue("SYSTEM_SPEED_DIALING", "systemspeeddialing",
                c.SpeedDialing.Select((s, i) => new SimplifiedContact { ContactPhone = s.Phone, ContactName = s.Name, SerialNumber = i }).ToList());

            DataTable marks = new DataTable("evaluations");
            foreach (string column in new[] { "name", "nameen", "nameru", "namero" }) marks.Columns.Add(column);
            marks.Columns.Add("id", typeof(int));
            foreach (Evaluation e in c.Evaluations) marks.Rows.Add(e.Name, e.NameEn, e.NameRu, e.NameRo, e.Id);
            SendValue("SYSTEM_EVALUATIONS", "evaluation_marks_datatable64", marks);

            XmlDocument map = new XmlDocument();
            map.Load(c.FullPath(c.FieldsMapFile));
            xmlBuilder fields = Settings("FIELDS_MAP");
            fields.AddNode("FILE", null, "FILE_NAME", null, "fieldsmap.xml");
            fields.AddNode("FILE", null, "FILE_CONTENT", null, map.OuterXml);
            Send(fields.message);
        }

        private void SendValue(string command, string node, object value)
        {
            xmlBuilder b = Settings(command);
            b.AddNode("InfoElement", null, node, null, BinaryObjectSerialization.Serialization(value));
            Send(b.message);
        }

        /// <summary>This server holds no licence key: every option is 0.</summary>
        private void SendLicence()
        {
            XmlDocument doc = xmlBuilder.SetupBaseDoc("LICENSE");
            xmlBuilder.AddNode(doc, "LICENSE", null, null, null, "COMMAND", null, null, "ACTIVATION_STATE_ACK");
            xmlBuilder.AddNode(doc, "ACTIVATION_STATE_ACK", null, null, null, "VALUE", null, null, "NOT_ACTIVATED");
            for (int i = 0; i < 20; i++) xmlBuilder.AddNode(doc, "ACTIVATION_STATE_ACK", null, null, null, i < 4 ? "INFO" : "OPTION", null, null, "0");
            Send(doc);
        }

        /// <summary>SETTUPD: the user's own extension, extensions, groups and settings are kept in the config file.</summary>
        private void StoreSettings(xmlParser parser)
        {
            parser.ParseSettings();
            User.Ext = parser.MyExt ?? User.Ext;
            if (parser.command != "SET_GROUPS_ONLY") User.Exts = parser.Exts;
            if (parser.command != "SET_EXTS_ONLY") User.Groups = parser.Groups;
            XmlNode received = parser.clientMessage.SelectSingleNode("//UserSettings");
            if (received != null)
            {
                XmlDocument doc = new XmlDocument();
                User.UserSettings = doc.CreateElement("UserSettings");
                foreach (XmlNode item in received.ChildNodes)
                    User.UserSettings.AppendChild(doc.CreateElement(item.Name.ToLower())).InnerText = item.InnerText;
            }
            lock (server.Config) server.Config.Save();
        }

        private void Chat(XmlDocument doc, ChatCommand chat)
        {
            if (chat.Command == ChatControlCommands.CONTACTS_REQUEST)
            {
                ChatCommand contacts = new ChatCommand(ChatControlCommands.CONTACTS, CommandOrigin.SERVER)
                {
                    Contacts = server.Config.Users.ToDictionary(u => u.Login, u => u.Nick)
                };
                XmlDocument reply = new XmlDocument();
                XmlElement root = (XmlElement)reply.AppendChild(reply.CreateElement("CHAT"));
                root.AppendChild(reply.CreateElement("COMMAND")).InnerText = "CONTACTS";
                root.AppendChild(reply.CreateElement("CONTACTS")).AppendChild(reply.CreateElement("VALUE")).InnerText =
                    BinaryObjectSerialization.Serialization(contacts);
                Send(reply);
            }
            if (chat.Command == ChatControlCommands.CHAT_MESSAGE)
            {
                foreach (ClientSession session in server.Sessions.Where(s => s.User.Login == chat.Route.to)) session.Send(doc);
            }
        }
    }
}
