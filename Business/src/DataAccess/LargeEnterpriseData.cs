/*
 * Reads custom flags and parses a custom menu folder. Flag values come from the policies registry
 * key, first under HKEY_LOCAL_MACHINE, where a value also marks the flag as a policy, and then
 * from the current user's hive in HKEY_USERS, found through Util.GetCurrentUserSIDAsService.
 * GetCustomFlags turns those values into a bitmask over CustomFlagsEnum. GetCustomMenuInfo loads
 * Custom.xml, a resources.xml chosen by culture for translated labels, and an Icon folder, and
 * returns tabs of menu items that are marked when an item cannot run.
 */
using Business.DataAccess.Interfaces;
using Entity;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Business.DataAccess
{
    public class LargeEnterpriseData : Data, ILargeEnterpriseData
    {
        private const string BASE_POLICIES_REG_PATH = @"SOFTWARE\Policies\Evritra\Evritra Solution Center\";
        private const string EXE = "exe";
        private const string URL = "url";
        private const string ResourcesFolderNameDefault = @"resources\en_US\resources.xml";
        /// <summary>
        /// Flags listed here get the value 0, so they never set a bit in the result or in
        /// info.policies. Their registry value is still read and can still set hasLERegistry.
        /// </summary>
        private string[] rejects = new string[] { "Security_ShowVirusProtection", "Security_ShowVirusProtectionAlert_SA", "Security_ShowFingerprint",
                                                  "System_ShowRecoveryMedia", "System_ShowRecoveryMediaAlert_SA", "System_ShowBackup",
                                                  "System_ShowBackupAlert_SA", "Security_ShowFirewall", "Security_ShowFirewallAlert",
                                                  "Security_ShowFirewallAlert_SA", "System_ShowFilePrinter" };

        /// <summary>
        /// Converted to the folder form used by the resource paths; for example, en-US becomes
        /// en_US.
        /// </summary>
        private string culture = CultureInfo.CurrentUICulture.ToString().Replace('-', '_');
        private string resourcesFolderName = string.Empty;

        /// <summary>
        /// A null or empty culture keeps the current UI culture.
        /// </summary>
        public LargeEnterpriseData(string culture)
        {
            if (!string.IsNullOrEmpty(culture))
                this.culture = culture;
        }

        /// <summary>
        /// Returns null when the subkey or the value is missing; otherwise returns the value's text
        /// with surrounding white space trimmed.
        /// </summary>
        private string ReadSpecialFlag(RegistryKey baseReg, string path, string flagName)
        {
            string result = null;
            object tmpValue = null;

            using (RegistryKey tmpRK = baseReg.OpenSubKey(path))
            {
                if (tmpRK != null)
                {
                    tmpValue = tmpRK.GetValue(flagName);

                    if (tmpValue != null)
                    {
                        result = tmpValue.ToString().Trim();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads one value from the machine policy key or, when isPolicy is false, from the same
        /// subpath in the current user's hive. path is appended directly after the base path's
        /// trailing backslash. Without a user SID, the non-policy read returns null.
        /// </summary>
        public string GetRegValue(bool isPolicy, string path, string flagName)
        {
            string userSID = Util.GetCurrentUserSIDAsService();
            string result = null;

            if (isPolicy)
            {
                result = ReadSpecialFlag(Registry.LocalMachine, BASE_POLICIES_REG_PATH + path, flagName);
            }
            else if (!string.IsNullOrEmpty(userSID))
            {
                result = ReadSpecialFlag(Registry.Users, userSID + @"\SOFTWARE\Policies\Evritra\Evritra Solution Center\" + path, flagName);
            }

            return result;
        }

        /// <summary>
        /// Splits flagName at underscores: the first part names a subkey under path and the second
        /// names the value, so System_ShowBackup reads value ShowBackup of subkey System. flagName
        /// needs at least one underscore, and any part after a second one is ignored. Returns an
        /// empty string, not null, when nothing is found.
        /// </summary>
        private string ReadRegValues(RegistryKey baseReg, string path, string flagName)
        {
            string result = "";

            string keyName = flagName.Split('_')[0];
            string valueName = flagName.Split('_')[1];
            using (RegistryKey tmpRK = baseReg.OpenSubKey(path + "\\" + keyName))
            {
                if (tmpRK != null)
                {
                    object tmpValue = tmpRK.GetValue(valueName);
                    if (tmpValue != null)
                    {
                        result = tmpValue.ToString();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A non-empty machine value wins and sets isPolicy. Otherwise the user's value is returned
        /// with isPolicy false, or an empty string when there is no SID or no value.
        /// </summary>
        public string ReadFlag(string flagName, out bool isPolicy)
        {
            isPolicy = false;

            string result = ReadRegValues(Registry.LocalMachine, BASE_POLICIES_REG_PATH, flagName);

            if (!string.IsNullOrEmpty(result))
            {
                isPolicy = true;
                return result;
            }

            string userSID = Util.GetCurrentUserSIDAsService();
            if (!string.IsNullOrEmpty(userSID))
            {
                result = ReadRegValues(Registry.Users, userSID + @"\SOFTWARE\Policies\Evritra\Evritra Solution Center\", flagName);
            }

            return result;
        }

        /// <summary>
        /// Updates the given Flags and Policies with the ones defined as Custom Configurations
        /// </summary>
        /// <param name="info">LargeEnterpriseInfo instance with the default Flags and Policies values</param>
        /// <param name="hasLERegistry">This param is set to true when the Custom Flag Values are set.</param>
        /// <returns>The Custom Flag Values</returns>
        public long GetCustomFlags(LargeEnterpriseInfo info, ref bool hasLERegistry)
        {
            long newFlags = 0;
            string[] flagsNames = Enum.GetNames(typeof(CustomFlagsEnum));

            foreach (string customFlagName in flagsNames)
            {
                bool isPolicy = false;
                // Rejected names contribute 0, so the XOR steps below leave both masks unchanged
                // for them.
                long flagValue = !rejects.Contains(customFlagName) ? (long)Enum.Parse(typeof(CustomFlagsEnum), customFlagName) : 0;
                // A flag with no registry value counts as on.
                bool value = true;
                
                // Names containing _SA are never read from the registry, so they stay on and are
                // never policies.
                if (!customFlagName.Contains("_SA"))
                {
                    string flagValueString = ReadFlag(customFlagName, out isPolicy);
                    if (!string.IsNullOrEmpty(flagValueString))
                    {
                        // The stored text is parsed as an integer: "0" turns the flag off and any
                        // other number turns it on. Non-numeric text throws out of this method.
                        value = Convert.ToBoolean(Convert.ToInt32(flagValueString));
                        hasLERegistry = true;
                    }
                }

                if (value)
                {
                    // newFlags starts at 0, and each flag that is on is XORed in once. Example:
                    // with flag bits 1 and 2, registry "0" for the first and no value for the
                    // second, newFlags ends as 2.
                    newFlags ^= flagValue;
                }

                if (isPolicy)
                {
                    // A flag read from the machine key toggles its bit in the policies mask the
                    // caller passed in, whether the flag is on or off.
                    info.policies ^= flagValue;
                }
            }
            return newFlags;
        }

        /// <summary>
        /// Built once per instance from culture and reused afterwards; fr_FR, for example, gives
        /// resources\fr_FR\resources.xml.
        /// </summary>
        private string ResourcesFolderName
        {
            get
            {
                if (string.IsNullOrEmpty(resourcesFolderName))
                {
                    string format = @"resources\{0}\resources.xml";
                    resourcesFolderName = string.Format(format, culture);
                }
                return resourcesFolderName;
            }
        }

        /// <summary>
        /// Returns null when the folder does not exist, or when loading Custom.xml or the chosen
        /// resources file throws FileNotFoundException. Any other failure, such as a missing menu
        /// root or a missing translation key, keeps the tabs parsed so far and sets HasErrors.
        /// </summary>
        public CustomMenuInfo GetCustomMenuInfo(string customFolderPath)
        {
            CustomMenuInfo customMenu = null;

            if (Directory.Exists(customFolderPath))
            {
                customMenu = new CustomMenuInfo();
                customMenu.Tabs = new List<CustomMenuTabInfo>();
                string xmlFile = Path.Combine(customFolderPath, "Custom.xml");
                string xmlResourceFile = Path.Combine(customFolderPath, ResourcesFolderName);

                // Falls back to the en_US resources when the culture has none.
                if (!File.Exists(xmlResourceFile))
                {
                    xmlResourceFile = Path.Combine(customFolderPath, ResourcesFolderNameDefault);
                }

                string customIconPath = Path.Combine(customFolderPath, "Icon");

                try
                {
                    var xmlDoc = LoadXmlDocument(xmlFile);
                    var xmlDocResource = LoadXmlDocument(xmlResourceFile);

                    customMenu.LogoPath = Path.Combine(customIconPath, "logo.png");

                    // An absent logo gives an empty path rather than a path to a missing file.
                    if (!File.Exists(customMenu.LogoPath))
                    {
                        customMenu.LogoPath = "";
                    }

                    // Each element child of the menu root becomes a tab, and each element child of
                    // a tab becomes a menu item; OfType skips comments and text nodes.
                    foreach (XmlElement topMenu in xmlDoc["menu"].OfType<XmlElement>())
                    {
                        var customMenuRootTab = new CustomMenuTabInfo();
                        customMenuRootTab.Id = GetAttributeValue(topMenu, "id");
                        customMenuRootTab.Label = GetTranslatedAttributeValue(topMenu, "label", xmlDocResource);
                        customMenuRootTab.IconPath = GetIconPath(topMenu, "icon", customIconPath);
                        customMenuRootTab.Description = GetTranslatedAttributeValue(topMenu, "tooltip", xmlDocResource);
                        customMenuRootTab.MenuItems = new List<CustomMenuItemInfo>();
                        customMenu.Tabs.Add(customMenuRootTab);

                        // Read information inside every menu item
                        foreach (XmlElement menuItem in topMenu.OfType<XmlElement>())
                        {
                            var customMenuItem = new CustomMenuItemInfo();
                            customMenuItem.Id = GetAttributeValue(menuItem, "id");
                            customMenuItem.Label = GetTranslatedAttributeValue(menuItem, "label", xmlDocResource);
                            customMenuItem.IconPath = GetIconPath(menuItem, "icon", customIconPath);

                            // Item icons that are missing on disk are cleared.
                            if (!File.Exists(customMenuItem.IconPath))
                            {
                                customMenuItem.IconPath = string.Empty;
                            }

                            customMenuItem.Type = GetAttributeValue(menuItem, "type");
                            customMenuItem.Command = GetAttributeValue(menuItem, "command");
                            customMenuItem.Parameters = GetAttributeValue(menuItem, "params");

                            // A faulty item is still added, only marked, so the caller decides how
                            // to show it.
                            if (IsInvalidExecutable(customMenuItem) || IsBlankURL(customMenuItem))
                            {
                                customMenuItem.HasError = true;
                            }

                            customMenuRootTab.MenuItems.Add(customMenuItem);
                        }
                    }
                }
                catch (FileNotFoundException)
                {
                    customMenu = null;
                }
                catch (Exception)
                {
                    customMenu.HasErrors = true;
                }
            }
            return customMenu;
        }

        private XmlDocument LoadXmlDocument(string filename)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(filename);

            return xmlDoc;
        }

        /// <summary>
        /// Returns an empty string when the element or the attribute is missing.
        /// </summary>
        private string GetAttributeValue(XmlElement xmlElement, string attributeName)
        {
            string value = string.Empty;

            if (xmlElement != null && xmlElement.Attributes != null && xmlElement.Attributes[attributeName] != null)
            {
                value = xmlElement.Attributes[attributeName].Value;
            }

            return value;
        }

        /// <summary>
        /// Only labels of the form $(Key) are translated: $(Save) looks up the Save element under
        /// the resources root of the translation file. Any other text, even a literal label, gives
        /// an empty string, and a key with no matching element throws.
        /// </summary>
        private string GetTranslatedAttributeValue(XmlElement xmlElement, string attributeName, XmlDocument xmlTranslations)
        {
            string translatedValue = string.Empty;
            string key = GetAttributeValue(xmlElement, attributeName);
            string regExpression = @"\$\((\w+)\)";

            if (!string.IsNullOrEmpty(key) && Regex.IsMatch(key, regExpression))
            {
                string keyName = Regex.Match(key, regExpression).Groups[1].Value;
                translatedValue = xmlTranslations["resources"][keyName].InnerText;
            }
            return translatedValue;
        }

        private string GetIconPath(XmlElement xmlElement, string attributeName, string iconFolderPath)
        {
            string iconPath = string.Empty;
            string iconName = GetAttributeValue(xmlElement, attributeName);

            if (!string.IsNullOrEmpty(iconName))
            {
                iconPath = Path.Combine(iconFolderPath, iconName);
            }

            return iconPath;
        }

        /// <summary>
        /// True only for url items whose command and params are both empty.
        /// </summary>
        private bool IsBlankURL(CustomMenuItemInfo menuItem)
        {
            if (menuItem.Type == URL
                && string.IsNullOrEmpty(menuItem.Command)
                && string.IsNullOrEmpty(menuItem.Parameters))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True for exe items whose command is empty or is not an existing file. A failure during
        /// the check is logged, and the item then counts as valid. Type comparisons are
        /// case-sensitive.
        /// </summary>
        private bool IsInvalidExecutable(CustomMenuItemInfo menuItem)
        {
            bool invalid = false;

            try
            {
                if (menuItem.Type == EXE)
                {
                    if (string.IsNullOrEmpty(menuItem.Command)
                        || !File.Exists(menuItem.Command))
                    {
                        invalid = true;
                    }
                }
            }
            //Logging each error
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
            }

            return invalid;
        }

        public string GetApplicationName()
        {
            return RegistryUtil.GetApplicationTitleRegistry();
        }
    }
}
