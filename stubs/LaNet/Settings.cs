// Stands in for the maker's LaNet library (namespaces LaNet.Settings and LaNet.Settings.Updates),
// which no registry serves: written from its callers in this tree.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace LaNet.Settings
{
    /// <summary>
    /// Keeps one settings object in an XML file. The type is the runtime type of the object given to
    /// the constructor; obj_settings is null until DeserializeObjSettings reads the file, and stays
    /// null when the file is missing or unreadable. Dispose releases nothing, so the object stays usable.
    /// </summary>
    public class CfgManager : IDisposable
    {
        private readonly string path;
        private readonly Type type;

        public object obj_settings { get; private set; }

        public CfgManager(string path, object settings)
        {
            this.path = path;
            type = settings.GetType();
        }

        public void DeserializeObjSettings()
        {
            obj_settings = null;
            try
            {
                using (FileStream fs = File.OpenRead(path))
                    obj_settings = new XmlSerializer(type).Deserialize(fs);
            }
            catch (Exception) { }
        }

        public void SerializeObjSettings(object settings)
        {
            using (FileStream fs = File.Create(path))
                new XmlSerializer(type).Serialize(fs, settings);
        }

        public void Dispose() { }
    }

    public class DictionaryX<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }

    [Serializable]
    public struct Options
    {
        public int value;
        public bool trial;
    }

    public class LicOptions
    {
        public Options[] optionsArray = new Options[16];
    }
}

namespace LaNet.Settings.Updates
{
    public enum UpdateKinds
    {
        SaveNamesSettingsForDevice,
        UpdateName,
        ChangeActiveDevice,
        RgsState
    }
}

namespace BradaTro.Settings
{
    /// <summary>The same settings file manager under its older namespace.</summary>
    public class CfgManager : LaNet.Settings.CfgManager
    {
        public CfgManager(string path, object settings) : base(path, settings) { }
    }
}
