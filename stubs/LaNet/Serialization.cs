// Stands in for the maker's LaNet library (namespace LaNet.Serialization), which no registry serves:
// written from its callers in this tree.
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace LaNet.Serialization
{
    /// <summary>Objects that cross the wire: Base64 text of a BinaryFormatter stream, both ways.</summary>
    public static class BinaryObjectSerialization
    {
        public static string Serialization(object obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, obj);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static void Deserialization(string base64, ref object result)
        {
            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(base64)))
                result = new BinaryFormatter().Deserialize(ms);
        }
    }

    /// <summary>XmlSerializer files; reading gives null when the file is missing or unreadable.</summary>
    public static class ObjectToXmlSerialization
    {
        public static void SerializeObjSettings(string fileName, object obj)
        {
            using (FileStream fs = File.Create(fileName))
                new XmlSerializer(obj.GetType()).Serialize(fs, obj);
        }

        public static object DeserializeObjSettings(string fileName, Type type)
        {
            try
            {
                using (FileStream fs = File.OpenRead(fileName))
                    return new XmlSerializer(type).Deserialize(fs);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
