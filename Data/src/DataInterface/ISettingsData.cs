/*
 * Declares reading the settings XML, writing one key's value, setting tray icon visibility and a
 * notify status check.
 */
using System.Xml;

namespace DataInterface
{
    public interface ISettingsData
    {
        bool VerifyLSCNotifyStatus();
        XmlDocument GetSettingsXml();
        void SetSettingsValue(string key, string value);
        void SetTrayIconVisibility(bool visible);
    }
}
