using System.IO;
using System.Xml;
using DataInterface;
using Microsoft.Win32;

namespace Data
{
    /// <summary>
    /// settings.xml in the per-machine data folder, root "config", one element per setting. The
    /// tray-icon visibility is kept in the registry, not in that file.
    /// </summary>
    public class SettingsData : ISettingsData
    {
        public const string SETTINGS_FILENAME = "settings.xml";
        private const string LSC_REGISTRY_KEY = "SOFTWARE\\Evritra\\Evritra Solution Center";
        private const string NOTIFY_VISIBLE_VALUE = "LSCNotifyVisible";

        private static object settingsFileLock = new object();

        /// <summary>
        /// A machine without its own settings.xml yet gets a copy of the shipped defaults first.
        /// </summary>
        private string SettingsPath
        {
            get
            {
                string settingsPath = Path.Combine(Util.ProgramDataLSCPath, SETTINGS_FILENAME);
                if (!File.Exists(settingsPath))
                {
                    Util.CheckIfProgramDataFilesExist();
                }
                return settingsPath;
            }
        }

        /// <summary>
        /// True unless the tray icon was last stored as hidden.
        /// </summary>
        public bool VerifyLSCNotifyStatus()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LSC_REGISTRY_KEY))
            {
                if (key == null)
                {
                    return true;
                }
                return !StringUtil.Equals(Util.GetValue(key.GetValue(NOTIFY_VISIBLE_VALUE)), "0");
            }
        }

        public XmlDocument GetSettingsXml()
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            lock (settingsFileLock)
            {
                xml.Load(SettingsPath);
            }
            return xml;
        }

        /// <summary>
        /// An empty key is ignored; a setting the file does not have yet is added.
        /// </summary>
        public void SetSettingsValue(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            lock (settingsFileLock)
            {
                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                xml.Load(SettingsPath);
                XmlElement element = xml["config"][key];
                if (element == null)
                {
                    element = xml.CreateElement(key);
                    xml["config"].AppendChild(element);
                }
                element.InnerText = value ?? string.Empty;
                xml.Save(SettingsPath);
            }
        }

        public void SetTrayIconVisibility(bool visible)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(LSC_REGISTRY_KEY))
            {
                key.SetValue(NOTIFY_VISIBLE_VALUE, visible ? "1" : "0", RegistryValueKind.String);
            }
        }
    }
}
