/*
 * Prepares and loads one panel instance's two XML files in the application folder: dss_cfg +
 * fileName + .xml with a List<string[]> of settings, and dssColors + fileName + .xml with the
 * ColorSettings. The constructor creates any missing per-instance file by copying a shared
 * template, first writing the template itself with an empty list or default colours if it is
 * absent. Start reloads the colours, recreates an empty settings file if needed and forces a fresh
 * read through SettDeserialize, and Save overwrites the settings file.
 */
using BradaTro.Settings;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DSS_Panel
{
    public class DSS_Config
    {
        /// <summary>
        /// Full path of this instance's settings file, set at the end of the constructor and
        /// checked by Start.
        /// </summary>
        public string cfgPath;
        /// <summary>
        /// Loaded settings rows; null means not yet loaded, which SettDeserialize relies on.
        /// </summary>
        public List<string[]> dss_settings;

        public ColorSettings colorSettings;

        public CfgManager cfgManager;

        private string fileName;        

        public DSS_Config(string fileName)
        {
            this.fileName = fileName;

            // Example: fileName "3" checks dss_cfg3.xml; if absent it is copied from dss_cfg.xml,
            // which is first created holding an empty list when missing.
            if (!System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "dss_cfg" + fileName + ".xml"))
            {
                if (!System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "dss_cfg.xml"))
                {
                    dss_settings = new List<string[]>();
                    using (System.IO.FileStream sett = new System.IO.FileStream(AppDomain.CurrentDomain.BaseDirectory + "dss_cfg.xml", System.IO.FileMode.Create))
                    {
                        XmlSerializer sr = new XmlSerializer(typeof(List<string[]>));
                        sr.Serialize(sett, dss_settings);
                    }
                }

                // File.Copy throws on an existing target, which the outer existence check rules
                // out.
                System.IO.File.Copy(AppDomain.CurrentDomain.BaseDirectory + "dss_cfg.xml", AppDomain.CurrentDomain.BaseDirectory + "dss_cfg" + fileName + ".xml");
            }

            // The colour file follows the same template scheme, its template holding a default
            // ColorSettings.
            if (!System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "dssColors" + fileName + ".xml"))
            {
                if (!System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "dssColors.xml"))
                {
                    colorSettings = new ColorSettings();

                    using (System.IO.FileStream sett = new System.IO.FileStream(AppDomain.CurrentDomain.BaseDirectory + "dssColors.xml", System.IO.FileMode.Create))
                    {
                        XmlSerializer sr = new XmlSerializer(typeof(ColorSettings));
                        sr.Serialize(sett, colorSettings);
                    }
                }

                System.IO.File.Copy(AppDomain.CurrentDomain.BaseDirectory + "dssColors.xml", AppDomain.CurrentDomain.BaseDirectory + "dssColors" + fileName + ".xml");
            }

            cfgPath = AppDomain.CurrentDomain.BaseDirectory + "dss_cfg" + fileName + ".xml";
            // Left empty here; Start replaces it with the list read from cfgPath.
            dss_settings = new List<string[]>();

            // desterilaizarea color_settings
            colorSettings = new ColorSettings();
            // Each read makes its own manager for this instance's file, as the using block disposes it.
            using (cfgManager = new CfgManager(AppDomain.CurrentDomain.BaseDirectory + "dssColors" + fileName + ".xml", colorSettings))
            {
                cfgManager.DeserializeObjSettings();
                colorSettings = (ColorSettings)cfgManager.obj_settings;                
            }

            // SetBrushes runs after every load of colorSettings, here and in Start.
            colorSettings.SetBrushes();
            // end

        }

        /// <summary>
        /// Reloads both files and returns the settings list; it relies on cfgPath and fileName,
        /// which only the constructor sets.
        /// </summary>
        public List<string[]> Start()
        {
            // desterilaizarea color_settings
            using (cfgManager = new CfgManager(AppDomain.CurrentDomain.BaseDirectory + "dssColors" + fileName + ".xml", colorSettings))
            {
                cfgManager.DeserializeObjSettings();
                colorSettings = (ColorSettings)cfgManager.obj_settings;           
            }
            colorSettings.SetBrushes();
            // end

            if (!System.IO.File.Exists(cfgPath))
            {
                // A missing settings file is recreated empty so the read below finds it.
                dss_settings = new List<string[]>();
                Save(dss_settings);
            }

            // SettDeserialize loads only when dss_settings is null, so clearing it forces a fresh
            // read of the file.
            dss_settings = null;

            // desterilaizarea setarilor cu extensii si grupuri
            SettDeserialize();
            // end            

            return dss_settings;
        }

        public void SettDeserialize()
        {
            // Does nothing while a list is loaded; set dss_settings to null to force a reload.
            if (dss_settings == null)
            {
                try
                {
                    using (System.IO.FileStream sett = new System.IO.FileStream(AppDomain.CurrentDomain.BaseDirectory + "dss_cfg" + fileName + ".xml", System.IO.FileMode.Open))
                    {
                        XmlSerializer sr = new XmlSerializer(typeof(List<string[]>));
                        dss_settings = (List<string[]>)sr.Deserialize(sett);
                    }
                }
                catch
                {
                    // Any failure, such as a missing or malformed file, leaves an empty list
                    // instead of throwing.
                    dss_settings = new List<string[]>();
                }
            }
        }

        public void Save(List<string[]> _settings)
        {
            // FileMode.Create overwrites an existing file, so the given list replaces the stored
            // one entirely.
            using (System.IO.FileStream sett = new System.IO.FileStream(AppDomain.CurrentDomain.BaseDirectory + "dss_cfg" + fileName + ".xml", System.IO.FileMode.Create))
            {             
                XmlSerializer sr = new XmlSerializer(typeof(List<string[]>));
                sr.Serialize(sett, _settings);
            }            
        }
    }
}
