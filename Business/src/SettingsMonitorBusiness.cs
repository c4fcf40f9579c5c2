/*
 * Loads application settings from a configuration XML into a SettingsInfo, filling each property
 * by reflection from the <config> child element of the same name. Writes go through the settings
 * data layer and then reset the cache, so the next read reflects them. It also shows or hides the
 * notifier tray icon.
 */
using System;
using Aspect;
using DataInterface;
using Entity;
using System.Reflection;
using System.Xml;
using System.IO;
using Entity.Attribute;

namespace Business
{
    [CanExecute]
    [LogAspect]
    public class SettingsMonitorBusiness : MonitorBusiness<SettingsInfo>
    {
        private static object settingsLock = new object();
        private ISettingsData settingsData;

        public SettingsMonitorBusiness(IDataFactory dataFactory)
            : base(dataFactory)
        {
            settingsData = dataFactory.GetSettingsData();
        }

        protected override object GetMyLock()
        {
            return settingsLock;
        }

        protected override SettingsInfo GetInfo()
        {
            SettingsInfo settingsInfo = new SettingsInfo();
            // true is the fallback when the status check fails.
            settingsInfo.lscNotifyVisible = ErrorHandler.getInstance().TryExecute<bool>(() => settingsData.VerifyLSCNotifyStatus(), true);

            XmlDocument xml = settingsData.GetSettingsXml();
            PropertyInfo[] pi = typeof(SettingsInfo).GetProperties();
            foreach (PropertyInfo p in pi)
            {
                if (!StringUtil.Equals(p.Name, "lscNotifyVisible")) // Except this value. The lscNotify. GetInformation handles settings value.
                {
                    try
                    {
                        if (p.PropertyType.Equals(typeof(bool)))
                        {
                            string value = GetSettingsValue(xml, p.Name);
                            // Convert.ToInt32(null) returns 0, so a missing element reads as
                            // false. Any number other than 1 is also false, and non-numeric text
                            // goes to the catch below.
                            if (Convert.ToInt32(value).Equals(1) == true)
                            {
                                p.SetValue(settingsInfo, true, null);
                            }
                            else
                            {
                                p.SetValue(settingsInfo, false, null);
                            }
                        }
                        else if (p.PropertyType.Equals(typeof(int)))
                        {
                            // Int32.Parse throws on a missing or non-numeric value, which sends
                            // this property to the catch.
                            p.SetValue(settingsInfo, Int32.Parse(GetSettingsValue(xml, p.Name)), null);
                        }
                        else
                        {
                            p.SetValue(settingsInfo, GetSettingsValue(xml, p.Name), null);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.getInstance().error("Error accessing property ", p.Name, e);
                        // A failed property is logged and then set to null instead of aborting the
                        // whole load.
                        p.SetValue(settingsInfo, null, null);
                    }
                }
            }
            return settingsInfo;
        }

        private string GetSettingsValue(XmlDocument xml, string key)
        {
            XmlElement e = xml["config"][key];

            if (e == null)
                return null;
            else
                return xml["config"][key].InnerText;
        }

        /// <summary>
        /// Resetting the cache after writing ensures that the next GetInformation rereads the XML
        /// instead of returning stale values.
        /// </summary>
        public void SetSettingsValue(string key, string value)
        {
            settingsData.SetSettingsValue(key, value);
            ResetCache();
        }

        public void ChangeLSCNotifyVisibility(bool visibility)
        {
            if (visibility)
            {
                Logger.getInstance().info("Showing LSCNotify");
            }
            else
            {
                Logger.getInstance().info("Hiding LSCNotify");
            }

            string pathLSCNotify = Path.Combine(Util.LSCRootPath, "LSCNotify.exe");
            if (File.Exists(pathLSCNotify))
            {
                if (visibility)
                {
                    Logger.getInstance().info("Showing LSCNotify icon with command: ", pathLSCNotify, " /show");
                    // Showing does not wait for the notifier, but hiding uses the waiting variant,
                    // so the hide command has finished before the visibility is recorded.
                    Util.RunApplication(pathLSCNotify, " /show", true);
                }
                else
                {
                    Logger.getInstance().info("Hiding LSCNotify icon with command: ", pathLSCNotify, " /hide");
                    Util.RunApplicationAndWaitForExit(pathLSCNotify, " /hide", true);
                }
            }
            else
            {
                Logger.getInstance().error("Path to LSCNotify not found: ", pathLSCNotify);
            }

            // Recorded even when the executable is missing, so the stored visibility can differ
            // from the icon actually shown.
            settingsData.SetTrayIconVisibility(visibility);

        }
    }
}
