// Telephony-server stand-in (stubs/Server): stands in for the maker's telephony server, which sits between the
// client and the PBX. Its one config file (XmlSerializer of ServerConfig) holds the users, devices, speed dial,
// evaluation marks, the database coordinates and the customer-card service; relative paths in it are taken from
// the config file's folder.
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Server
{
    public class ServerConfig
    {
        public string Address = "127.0.0.1";
        public int Port = 7010;
        public string ServerVersion = "6.0";
        public string PbxID = "127.0.0.1-1";
        public string PbxModel = "KX-TDE";
        public string CoAccess = "9";
        public string Trunk = "CO 1";
        public string DbPath = "";
        public string DbNetPath = "";
        public string PgIp = "127.0.0.1";
        public int PgPort = 5432;
        public string MainDbName = "agent";
        public string CallsDbName = "agent";
        public string PgLogin = "agent";
        /// <summary>EnrDcr-encrypted, as the client gets it.</summary>
        public string PgPassword;
        public string PgDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>When empty, the customer-card service is not started.</summary>
        public string ToolsServiceAddress = "http://127.0.0.1:7011/ToolsService";
        public string ToolsDataFile = "clients.csv";
        public string FieldsMapFile = "fieldsmap.xml";
        public List<User> Users = new List<User>();
        public List<Device> Devices = new List<Device>();
        public List<SpeedDial> SpeedDialing = new List<SpeedDial>();
        public List<Evaluation> Evaluations = new List<Evaluation>();

        [XmlIgnore]
        public string FilePath;

        public static ServerConfig Load(string path)
        {
            using (FileStream fs = File.OpenRead(path))
            {
                ServerConfig config = (ServerConfig)new XmlSerializer(typeof(ServerConfig)).Deserialize(fs);
                config.FilePath = Path.GetFullPath(path);
                return config;
            }
        }

        public void Save()
        {
            if (FilePath == null) return;
            using (FileStream fs = File.Create(FilePath))
                new XmlSerializer(typeof(ServerConfig)).Serialize(fs, this);
        }

        public string FullPath(string file)
        {
            return FilePath == null ? file : Path.Combine(Path.GetDirectoryName(FilePath), file);
        }
    }

    public class User
    {
        [XmlAttribute] public string Login;
        [XmlAttribute] public string Password;
        [XmlAttribute] public string Nick;
        [XmlAttribute] public long DbID;
        [XmlAttribute] public string Ext;
        /// <summary>Colon lists, as the client keeps them.</summary>
        [XmlAttribute] public string Exts = "";
        [XmlAttribute] public string Groups = "";
        [XmlAttribute] public string AllowedExts = "";
        [XmlAttribute] public string AllowedGroups = "";
        /// <summary>The extension's class-of-service items (EXTCoS), colon-joined; the third enables intrude/monitor.</summary>
        [XmlAttribute] public string CoS = "enable:enable:enable";
        /// <summary>Sent as they stand in EXT; UserSettings is what the client last stored by SETTUPD (lowercase names).</summary>
        [XmlAnyElement("UserRigths")] public XmlElement UserRigths;
        [XmlAnyElement("UserSettings")] public XmlElement UserSettings;

        /// <summary>The devices whose calls this user sees: own extension, monitored extensions and groups.</summary>
        public bool Watches(string device)
        {
            if (string.IsNullOrEmpty(device)) return false;
            return device == Ext || (":" + Exts + ":" + Groups + ":").Contains(":" + device + ":");
        }
    }

    /// <summary>One DEVICELIST row: category station, group or networkInterface; State ins or ous.</summary>
    public class Device
    {
        [XmlAttribute] public string DN;
        [XmlAttribute] public string Category = "station";
        [XmlAttribute] public string State = "ins";
        [XmlAttribute] public string Name;
        [XmlAttribute] public string UsedForCLI = "";
        [XmlAttribute] public string Mcr = "";
        [XmlAttribute] public string Agent = "";
        /// <summary>Of a group: its members, each "i" (logged on) or "o" plus the DN, colon-joined.</summary>
        [XmlAttribute] public string Members = "";
        /// <summary>Of a station: the KmeSystemData.PortType number.</summary>
        [XmlAttribute] public int PortType = 4;
        /// <summary>Of a station on an NSX PBX: which device of its container takes its calls (0 to 2).</summary>
        [XmlAttribute] public int ActiveDevice;
    }

    public class SpeedDial
    {
        [XmlAttribute] public string Phone;
        [XmlAttribute] public string Name;
    }

    public class Evaluation
    {
        [XmlAttribute] public int Id;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string NameEn;
        [XmlAttribute] public string NameRu;
        [XmlAttribute] public string NameRo;
    }
}
