using System;
using System.Collections.Generic;
using Business.DataAccess;
using Business.DataAccess.Interfaces;
using Data;
using Entity;
using Entity.Attribute;
using Aspect;

namespace Business
{
    /// <summary>
    /// Exposes enterprise customization settings as a set of long bit flags, plus a custom menu,
    /// the application title and the HTTP port.
    /// </summary>
    [LogAspect]
    [CanExecute]
    public class LargeEnterpriseBusiness : Business<LargeEnterpriseInfo, ILargeEnterpriseData>
    {
        #region Constants

        private const string USE_LE_PORT = "Customizations_UseLEHttpPort";
        private const string USE_CUSTOM_FOLDER = "Customizations_UseCustomFolder";
        private const string CUSTOMIZATIONS = "Customizations";
        private const string CUSTOM_FOLDER = "CustomFolder";
        private const string LE_PORT = "LEHttpPort";

        #endregion

        #region Attributes

        private ILargeEnterpriseData data = null;
        private bool hasLERegistry = false;
        /// <summary>
        /// Shared by every caller and overwritten by each IsCustomFlagEnabled call, so it holds the
        /// result of the most recent read.
        /// </summary>
        private static LargeEnterpriseInfo leInfo = null;

        #endregion

        #region Methods

        /// <summary>
        /// Valida se a customização está habilitada ou não
        /// </summary>
        /// <param name="flag">flags customizadas lidas</param>
        /// <returns></returns>
        public static bool IsCustomFlagEnabled(CustomFlagsEnum flag)
        {
            // With no settings read, every flag counts as enabled; disabling a feature needs a
            // settings object with the bit cleared.
            bool flagEnabled = true;

            // Settings are read fresh on every call, and each read also runs the SMBIOS and
            // battery checks inside GetInformation.
            LargeEnterpriseBusiness bsn = new LargeEnterpriseBusiness("");
            leInfo = bsn.GetInformation();
            
            // Clears the children of disabled tabs before the test, so a child flag reads as
            // disabled whenever its parent tab is off.
            LargeEnterpriseBusiness.TreatFlagHierarchy(leInfo); 
            
            long? flags = null;

            if (leInfo != null)
            {
                flags = leInfo.customFlags;
                // All bits of the flag must be set. For a flag value of 0x6 and stored flags 0x4,
                // the result is false.
                flagEnabled = (flags.Value & (long)flag) == (long)flag;
            }

            return flagEnabled;
        }

        /// <summary>
        /// Metodo que mantem o fluxo na hierarquia das abas.        
        /// </summary>
        /// <param name="le">LargeEnterprise info entity</param>
        public static void TreatFlagHierarchy(LargeEnterpriseInfo le)
        {
            if (le != null)
            {
                // Works on a local copy and writes it back once at the end, because SetFlag takes
                // a ref long.
                long CustomFlags = le.customFlags;
                LargeEnterpriseBusiness bsn = new LargeEnterpriseBusiness("");
                Dictionary<CustomFlagsEnum, List<CustomFlagsEnum>> hierarchy = bsn.CreateTabsHierarchy();

                foreach (KeyValuePair<CustomFlagsEnum, List<CustomFlagsEnum>> kv in hierarchy)
                {
                    if (!FlagUtil.IsFlagEnabled(CustomFlags, (long)kv.Key))
                    {
                        //set all below with false
                        foreach (CustomFlagsEnum cfe in kv.Value)
                        {
                            FlagUtil.SetFlag(ref CustomFlags, (long)cfe, false);
                        }
                    }
                }

                le.customFlags = CustomFlags;
            }
        }

        #endregion
               
        #region Constructors

        /// <summary>
        /// Only this constructor fills the data field that GetInformation and GetLEHttpPort read.
        /// The other constructor leaves it null, so those methods return defaults.
        /// </summary>
        public LargeEnterpriseBusiness(string culture)
        {
            this.data = new LargeEnterpriseData(culture);
        }

        public LargeEnterpriseBusiness(ILargeEnterpriseData data)
            : base(data)
        {
        }

        #endregion

        #region Public Overriden Methods

        /// <summary>
        /// Returns an empty info object, with customFlags 0, when no data access was built.
        /// </summary>
        [CanExecute]
        public override LargeEnterpriseInfo GetInformation()
        {
            bool useCustomFolder = false;
            string result = string.Empty;
            string customFolder = string.Empty;
            LargeEnterpriseInfo info = new LargeEnterpriseInfo();
            if (this.data != null)
            {
                customFolder = this.data.ReadFlag(USE_CUSTOM_FOLDER, out useCustomFolder);
                // Expects a numeric string. "1" enables the custom folder and "0" disables it. A
                // non-numeric value makes Convert.ToInt32 throw.
                if (!string.IsNullOrEmpty(customFolder) && Convert.ToBoolean(Convert.ToInt32(customFolder)))
                {
                    // useCustomFolder, filled by ReadFlag, tells GetRegValue which location to
                    // read from.
                    result = this.data.GetRegValue(useCustomFolder, CUSTOMIZATIONS, CUSTOM_FOLDER);
                    if (!string.IsNullOrEmpty(result))
                    {
                        info.customMenu = this.data.GetCustomMenuInfo(result);
                    }
                }
                
                // Also sets hasLERegistry, which later decides in UpdateDisabledAlerts whether
                // UpdatePreferences is reset.
                info.customFlags = this.data.GetCustomFlags(info, ref this.hasLERegistry);
                long aux = info.customFlags;
                // The battery check must run after GetCustomFlags so that it can clear bits the
                // settings turned on.
                info.customFlags = this.AdditionalBatteryFlagCheck(ref aux);
                info.ApplicationTitle = this.data.GetApplicationName();
            }
           
            return info;
        }

        /// <summary>
        /// Clears both battery flags on notebooks of the Idea family when the energy manager is
        /// missing. The flags are changed through ref and also returned.
        /// </summary>
        public long AdditionalBatteryFlagCheck(ref long customFlags)
        {
            DataFactory dataFactory = new DataFactory();
            FPSMBiosMonitorBusiness fpSMBiosMonitorBsn = new FPSMBiosMonitorBusiness(dataFactory);
            fpSMBiosMonitorBsn.GetInformation();
            if (fpSMBiosMonitorBsn.IsNotebook() && fpSMBiosMonitorBsn.IsIdeaFamily())
            {
                Logger.getInstance().info("Notebook is Idea");
                BatteryMonitorBusiness batteryMonitorBsn = new BatteryMonitorBusiness(dataFactory);
                if (!batteryMonitorBsn.IsEnergyManagerInstalled())
                {
                    Logger.getInstance().info("Energy Manager is not installed");
                    FlagUtil.SetFlag(ref customFlags, (long)CustomFlagsEnum.AlertBattery, false);
                    FlagUtil.SetFlag(ref customFlags, (long)CustomFlagsEnum.BatteryPerformance, false);
                }
            }

           
            Logger.getInstance().info("Resulting CustomFlags: " + customFlags);

            return customFlags;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Atualiza as opções de alertas desabilitadas baseado na configuração do Large Enterprise
        /// </summary>
        public void UpdateDisabledAlerts(LargeEnterpriseInfo largeEnterprise)
        {
            if (largeEnterprise != null)
            {
                SettingsMonitorBusiness settingsBusiness = new SettingsMonitorBusiness(new DataFactory());
                // Settings preferences count only when enterprise settings were found by a
                // GetInformation call on this same instance.
                bool updatePreferences = settingsBusiness.GetInformation().UpdatePreferences && hasLERegistry;
                long customFlags = largeEnterprise.customFlags;
                long policies = largeEnterprise.policies;

                Dictionary<CustomFlagsEnum, List<CustomFlagsEnum>> hierarchyFlags = CreateTabsHierarchy();
                Dictionary<CustomFlagsEnum, CustomFlagsEnum> screenAlertsFlags = CreateScreenAlertsHierarchy();
                // This currently returns an empty list and is not used afterwards.
                List<CustomFlagsEnum> settingsFlags = CreateSettingsFlags(updatePreferences, largeEnterprise.policies);

                #region Tab Flags

                foreach (KeyValuePair<CustomFlagsEnum, List<CustomFlagsEnum>> kv in hierarchyFlags)
                {
                    if (!FlagUtil.IsFlagEnabled(customFlags, (long)kv.Key))
                    {
                        //seta todas as flags filhas pra false na entity, pra que o filterBsn salve no disco
                        foreach (CustomFlagsEnum cfe in kv.Value)
                        {
                            FlagUtil.SetFlag(ref customFlags, (long)cfe, false);
                        }

                        // Children inherit the policy from their parent only for a disabled
                        // parent.
                        if (FlagUtil.IsFlagEnabled(policies, (long)kv.Key))
                        {
                            //seta todas as flags de policies dependentes como habilitadas pra que o processInfo mostre a tela
                            foreach (CustomFlagsEnum cfe in kv.Value)
                            {
                                FlagUtil.SetFlag(ref policies, (long)cfe, true);
                            }
                        }
                    }
                }

                #endregion

                #region Screen Alert Flags

                //no caso dos screenAlerts, eles não tem filhos e não tem policies, por isso são setados separadamente
                foreach (KeyValuePair<CustomFlagsEnum, CustomFlagsEnum> kv in screenAlertsFlags)
                {
                    // Runs after the tab pass, so a child alert cleared by its tab then also
                    // clears its paired performance flag.
                    if (!FlagUtil.IsFlagEnabled(customFlags, (long)kv.Key))
                    {
                        FlagUtil.SetFlag(ref customFlags, (long)kv.Value, false);

                        if (FlagUtil.IsFlagEnabled(policies, (long)kv.Key))
                        {
                            FlagUtil.SetFlag(ref policies, (long)kv.Value, true);
                        }
                    }
                }

                #endregion

                // Status data is deleted when this flag is clear.
                if (!FlagUtil.IsFlagEnabled(customFlags, (long)CustomFlagsEnum.StatusPowerfulPCInformation))
                {
                    StatusBusiness statusBusiness = new StatusBusiness();
                    
                    statusBusiness.Delete();
                }

                #region Update Preferences

                if (hasLERegistry)
                {
                    // Reset after each pass, so preferences from settings apply only until the
                    // next update.
                    settingsBusiness.SetSettingsValue("UpdatePreferences", "0");
                }
                
                #endregion

                largeEnterprise.customFlags = customFlags;
            }
        }

        /// <summary>
        /// Maps each tab flag to the flags that depend on it. Each call builds a new dictionary.
        /// </summary>
        public Dictionary<CustomFlagsEnum, List<CustomFlagsEnum>> CreateTabsHierarchy()
        {
            var ret = new Dictionary<CustomFlagsEnum, List<CustomFlagsEnum>>();

            #region TabStatus Hierarquia

            var lstStatus = new List<CustomFlagsEnum>();

            lstStatus.Add(CustomFlagsEnum.AlertHDFreeSpace);
            lstStatus.Add(CustomFlagsEnum.HDFreeSpace);
            lstStatus.Add(CustomFlagsEnum.AlertMemoryPerformance);
            lstStatus.Add(CustomFlagsEnum.MemoryPerformance);
            lstStatus.Add(CustomFlagsEnum.AlertBackupPerformance);
            lstStatus.Add(CustomFlagsEnum.BackupPerformance);
            lstStatus.Add(CustomFlagsEnum.AlertRecoveryMediaPerformance);
            lstStatus.Add(CustomFlagsEnum.RecoveryMediaPerformance);
            lstStatus.Add(CustomFlagsEnum.AlertSoftwareUpdatePerformance);
            lstStatus.Add(CustomFlagsEnum.SoftwareUpdatePerformance);
            lstStatus.Add(CustomFlagsEnum.AlertBattery);
            lstStatus.Add(CustomFlagsEnum.BatteryPerformance);
            lstStatus.Add(CustomFlagsEnum.BottomStatusPrimaryHardDiskStatus);
            lstStatus.Add(CustomFlagsEnum.BottomStatusEnergyManagerShortcut);

            ret.Add(CustomFlagsEnum.TabStatus, lstStatus);

            #endregion

            #region TabSecurity Hierarquia

            var lstSecurity = new List<CustomFlagsEnum>();
            lstSecurity.Add(CustomFlagsEnum.AlertVirusProtectionPerformance);
            lstSecurity.Add(CustomFlagsEnum.VirusProtectionPerformance);
            lstSecurity.Add(CustomFlagsEnum.AlertDefenderManaged);
            lstSecurity.Add(CustomFlagsEnum.AlertFirewallPerformance);
            lstSecurity.Add(CustomFlagsEnum.FirewallPerformance);
            lstSecurity.Add(CustomFlagsEnum.BottomStatusEvritraShield);
            lstSecurity.Add(CustomFlagsEnum.BottomStatusEvritraCatcher);

            ret.Add(CustomFlagsEnum.TabSecurity, lstSecurity);

            #endregion

            #region TabToolsAndDevices Hierarquia

            var lstToolsAndDevices = new List<CustomFlagsEnum>();
            lstToolsAndDevices.Add(CustomFlagsEnum.AlertDiagnosticPerformance);
            lstToolsAndDevices.Add(CustomFlagsEnum.DiagnosticPerformance);
            lstToolsAndDevices.Add(CustomFlagsEnum.AlertDeviceManager);
            lstToolsAndDevices.Add(CustomFlagsEnum.DeviceManager);
            lstToolsAndDevices.Add(CustomFlagsEnum.AlertHardwareScanPerformance);
            lstToolsAndDevices.Add(CustomFlagsEnum.HardwareScanPerformance);
            lstToolsAndDevices.Add(CustomFlagsEnum.BottomStatusDiagnosticTools);
            lstToolsAndDevices.Add(CustomFlagsEnum.AlertSystemMonitorPerformance);
            lstToolsAndDevices.Add(CustomFlagsEnum.SystemMonitorPerformance);

            // The key is TabToolsAndDevicesAlt, not a TabToolsAndDevices flag, so this is the bit
            // that decides the children.
            ret.Add(CustomFlagsEnum.TabToolsAndDevicesAlt, lstToolsAndDevices);
            #endregion

            #region TabConnectEvritra Hierarquia

            var lstConnectEvritra = new List<CustomFlagsEnum>();
            lstConnectEvritra.Add(CustomFlagsEnum.ConnectEvritraLearn);
            lstConnectEvritra.Add(CustomFlagsEnum.AlertWarrantyPerformance);
            lstConnectEvritra.Add(CustomFlagsEnum.WarrantyPerformance);
            lstConnectEvritra.Add(CustomFlagsEnum.ConnectEvritraMyProducts);
            lstConnectEvritra.Add(CustomFlagsEnum.AlertProductRegistrationPerformance);
            lstConnectEvritra.Add(CustomFlagsEnum.ProductRegistrationPerformance);
            lstConnectEvritra.Add(CustomFlagsEnum.ConnectEvritraSocialMedia);
            lstConnectEvritra.Add(CustomFlagsEnum.ConnectEvritraServices);
            lstConnectEvritra.Add(CustomFlagsEnum.ConnectEvritraStory);

            ret.Add(CustomFlagsEnum.TabConnectEvritra, lstConnectEvritra);

            #endregion

            return ret;
        }

        /// <summary>
        /// Pairs each alert flag with its one performance flag. Dictionary.Add throws if a key
        /// appears twice.
        /// </summary>
        public Dictionary<CustomFlagsEnum, CustomFlagsEnum> CreateScreenAlertsHierarchy()
        {
            var ret = new Dictionary<CustomFlagsEnum, CustomFlagsEnum>();

            ret.Add(CustomFlagsEnum.AlertHDFreeSpace, CustomFlagsEnum.HDFreeSpace);
            ret.Add(CustomFlagsEnum.AlertMemoryPerformance, CustomFlagsEnum.MemoryPerformance);
            ret.Add(CustomFlagsEnum.AlertBackupPerformance, CustomFlagsEnum.BackupPerformance);
            ret.Add(CustomFlagsEnum.AlertRecoveryMediaPerformance, CustomFlagsEnum.RecoveryMediaPerformance);
            ret.Add(CustomFlagsEnum.AlertSoftwareUpdatePerformance, CustomFlagsEnum.SoftwareUpdatePerformance);
            ret.Add(CustomFlagsEnum.AlertBattery, CustomFlagsEnum.BatteryPerformance);
            ret.Add(CustomFlagsEnum.AlertVirusProtectionPerformance, CustomFlagsEnum.VirusProtectionPerformance);
            ret.Add(CustomFlagsEnum.AlertFirewallPerformance, CustomFlagsEnum.FirewallPerformance);
            ret.Add(CustomFlagsEnum.AlertDiagnosticPerformance, CustomFlagsEnum.DiagnosticPerformance);
            ret.Add(CustomFlagsEnum.AlertDeviceManager, CustomFlagsEnum.DeviceManager);
            ret.Add(CustomFlagsEnum.AlertHardwareScanPerformance, CustomFlagsEnum.HardwareScanPerformance);
            ret.Add(CustomFlagsEnum.AlertSystemMonitorPerformance, CustomFlagsEnum.SystemMonitorPerformance);
            ret.Add(CustomFlagsEnum.AlertWarrantyPerformance, CustomFlagsEnum.WarrantyPerformance);
            ret.Add(CustomFlagsEnum.AlertProductRegistrationPerformance, CustomFlagsEnum.ProductRegistrationPerformance);

            return ret;
        }

        public List<CustomFlagsEnum> CreateSettingsFlags(bool updatePreferences, long policies)
        {
            var ret = new List<CustomFlagsEnum>();
            return ret;
        }

        /// <summary>
        /// Writes "1" or "0" to every settings key mapped to the flag. When the flag has no
        /// mapping, the split yields one empty key.
        /// </summary>
        public void UpdateKeyOnSettings(CustomFlagsEnum flag, long flags, SettingsMonitorBusiness settingsBusiness)
        {
            string keys = GetSettingsKey(flag);
            string value = FlagUtil.IsFlagEnabled(flags, (long)flag) ? "1" : "0";
            string[] splitkeys = keys.Split('|');

            foreach (string key in splitkeys)
            {
                settingsBusiness.SetSettingsValue(key, value);
            }
        }

        /// <summary>
        /// Returns a "|"-separated list of keys, or an empty string for flags with no mapping.
        /// </summary>
        public string GetSettingsKey(CustomFlagsEnum flag)
        {
            string ret = string.Empty;

            switch (flag)
            {
                case CustomFlagsEnum.HDFreeSpace:
                    ret = "AlertHDFreeSpace";
                    break;
                case CustomFlagsEnum.MemoryPerformance:
                    ret = "AlertMemoryPerformance";
                    break;
                case CustomFlagsEnum.BackupPerformance:
                    ret = "AlertBackupPerformance";
                    break;
                case CustomFlagsEnum.RecoveryMediaPerformance:
                    ret = "AlertRecoveryMediaPerformance";
                    break;
                case CustomFlagsEnum.SoftwareUpdatePerformance:
                    string retTVSU = "AlertSoftwareUpdatePerformance_TVSU";
                    string retWU = "AlertSoftwareUpdatePerformance_WU";
                    // Software update has two settings keys, and both get the same value.
                    ret = retWU + "|" + retTVSU;
                    break;
                case CustomFlagsEnum.BatteryPerformance:
                    ret = "AlertBatteryPerformance";
                    break;
                case CustomFlagsEnum.VirusProtectionPerformance:
                    ret = "AlertVirusProtectionPerformance";
                    break;
                case CustomFlagsEnum.FirewallPerformance:
                    ret = "AlertFirewallPerformance";
                    break;
                case CustomFlagsEnum.DiagnosticPerformance:
                    ret = "AlertDiagnosticPerformance";
                    break;
                case CustomFlagsEnum.SystemMonitorPerformance:
                    ret = "AlertSystemMonitorPerformance";
                    break;
                case CustomFlagsEnum.DeviceManager:
                    ret = "AlertDeviceManager";
                    break;
                case CustomFlagsEnum.WarrantyPerformance:
                    ret = "AlertWarrantyPerformance";
                    break;
                case CustomFlagsEnum.ProductRegistrationPerformance:
                    ret = "AlertProductRegistrationPerformance";
                    break;
                default:
                    break;
            }
            
            return ret;
        }

        /// <summary>
        /// Returns the port as a string, and "0" when it is not enabled, not set or no data access
        /// exists.
        /// </summary>
        public string GetLEHttpPort()
        {
            bool useLEHttpPort = false;
            string result = "0";

            if (this.data != null)
            {
                string useLEPort = this.data.ReadFlag(USE_LE_PORT, out useLEHttpPort);
                // The flag value must be numeric, as in GetInformation.
                if (!string.IsNullOrEmpty(useLEPort) && Convert.ToBoolean(Convert.ToInt32(useLEPort)))
                {
                    result = this.data.GetRegValue(useLEHttpPort, CUSTOMIZATIONS, LE_PORT);

                    if (string.IsNullOrEmpty(result))
                    {
                        result = "0";
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
