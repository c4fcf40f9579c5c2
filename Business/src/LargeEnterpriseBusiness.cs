/*
 * Reads enterprise customization settings through an ILargeEnterpriseData object into a
 * LargeEnterpriseInfo, whose customFlags and policies are bit masks tested with CustomFlagsEnum
 * values. GetInformation loads the custom menu, the flags and the application title, and may clear
 * battery bits on some notebooks. It also records in hasLERegistry what GetCustomFlags reports.
 * TreatFlagHierarchy and UpdateDisabledAlerts both use the tab table from CreateTabsHierarchy to
 * clear every child bit under a disabled tab. UpdateDisabledAlerts also pairs alert bits with
 * screen bits and writes settings, and IsCustomFlagEnabled combines reading and the hierarchy rule
 * into one per-flag check.
 */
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

        /// <summary>
        /// Assigned by both constructors; GetInformation and GetLEHttpPort fall back to defaults
        /// when it is null.
        /// </summary>
        private ILargeEnterpriseData data = null;
        /// <summary>
        /// Set through ref by GetCustomFlags during GetInformation. It stays false on an instance
        /// where GetInformation has not run, which makes UpdateDisabledAlerts skip both preference
        /// handling steps.
        /// </summary>
        private bool hasLERegistry = false;
        /// <summary>
        /// One per thread, overwritten by each IsCustomFlagEnabled call on that thread, so it holds
        /// that thread's most recent read.
        /// </summary>
        [ThreadStatic]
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
            // Stays true when no info comes back, so a missing configuration reads as enabled.
            bool flagEnabled = true;

            LargeEnterpriseBusiness bsn = new LargeEnterpriseBusiness("");
            // Each call builds a new instance with an empty culture and rereads the information;
            // nothing is cached across calls apart from this thread's last result.
            leInfo = bsn.GetInformation();
            
            LargeEnterpriseBusiness.TreatFlagHierarchy(leInfo); 
            
            long? flags = null;

            if (leInfo != null)
            {
                flags = leInfo.customFlags;
                // Every bit of flag must be set. For example, with flag 0b0110 and flags 0b0100
                // the AND gives 0b0100, which does not equal flag, so the result is false. The
                // test sees the mask after the hierarchy rule has run.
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
                // Edits a local copy and writes it back once, so a child bit cleared here stays
                // cleared even if the data source had it set.
                long CustomFlags = le.customFlags;
                LargeEnterpriseBusiness bsn = new LargeEnterpriseBusiness("");
                // A new instance is made only to call CreateTabsHierarchy, which reads no instance
                // state.
                Dictionary<CustomFlagsEnum, List<CustomFlagsEnum>> hierarchy = bsn.CreateTabsHierarchy();

                foreach (KeyValuePair<CustomFlagsEnum, List<CustomFlagsEnum>> kv in hierarchy)
                {
                    // Example: with Security_ShowSecurity off, all seven security children, such
                    // as Security_ShowFirewall, are cleared; with it on, they are left as read.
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
        /// Both constructors fill the data field that GetInformation and GetLEHttpPort read.
        /// </summary>
        public LargeEnterpriseBusiness(string culture)
        {
            this.data = new LargeEnterpriseData(culture);
        }

        public LargeEnterpriseBusiness(ILargeEnterpriseData data)
            : base(data)
        {
            this.data = data;
        }

        #endregion

        #region Public Overriden Methods

        [CanExecute]
        public override LargeEnterpriseInfo GetInformation()
        {
            bool useCustomFolder = false;
            string result = string.Empty;
            string customFolder = string.Empty;
            LargeEnterpriseInfo info = new LargeEnterpriseInfo();
            // With no data object, the info is returned with only its constructor defaults.
            if (this.data != null)
            {
                // ReadFlag returns the flag text and, through the out value, a bool that
                // GetRegValue takes as its first argument. The text goes through Convert.ToInt32
                // and then ToBoolean: "1" or any other non-zero number enables the custom folder,
                // "0" disables it, and non-numeric text makes Convert.ToInt32 throw a
                // FormatException.
                customFolder = this.data.ReadFlag(USE_CUSTOM_FOLDER, out useCustomFolder);
                if (!string.IsNullOrEmpty(customFolder) && Convert.ToBoolean(Convert.ToInt32(customFolder)))
                {
                    result = this.data.GetRegValue(useCustomFolder, CUSTOMIZATIONS, CUSTOM_FOLDER);
                    if (!string.IsNullOrEmpty(result))
                    {
                        // The custom menu is loaded only when the flag is on and the folder value
                        // is non-empty.
                        info.customMenu = this.data.GetCustomMenuInfo(result);
                    }
                }
                
                // GetCustomFlags also sets hasLERegistry through ref, so this instance keeps that
                // result for UpdateDisabledAlerts.
                info.customFlags = this.data.GetCustomFlags(info, ref this.hasLERegistry);
                long aux = info.customFlags;
                // aux is passed by ref and the returned value is stored, so both routes give the
                // same adjusted mask.
                info.customFlags = this.AdditionalBatteryFlagCheck(ref aux);
                info.ApplicationTitle = this.data.GetApplicationName();
            }
           
            return info;
        }

        public long AdditionalBatteryFlagCheck(ref long customFlags)
        {
            // Builds a new DataFactory on each call rather than taking one from the caller.
            DataFactory dataFactory = new DataFactory();
            FPSMBiosMonitorBusiness fpSMBiosMonitorBsn = new FPSMBiosMonitorBusiness(dataFactory);
            fpSMBiosMonitorBsn.GetInformation();
            // Only an Idea-family notebook without Energy Manager loses the two battery bits; on
            // any other machine customFlags passes through unchanged. The result of the
            // GetInformation call above is not kept.
            if (fpSMBiosMonitorBsn.IsNotebook() && fpSMBiosMonitorBsn.IsIdeaFamily())
            {
                Logger.getInstance().info("Notebook is Idea");
                BatteryMonitorBusiness batteryMonitorBsn = new BatteryMonitorBusiness(dataFactory);
                if (!batteryMonitorBsn.IsEnergyManagerInstalled())
                {
                    Logger.getInstance().info("Energy Manager is not installed");
                    FlagUtil.SetFlag(ref customFlags, (long)CustomFlagsEnum.System_ShowBatteryAlert_SA, false);
                    FlagUtil.SetFlag(ref customFlags, (long)CustomFlagsEnum.System_ShowBattery, false);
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
                // True only when the stored UpdatePreferences setting is on and GetInformation on
                // this same instance found the LE data.
                bool updatePreferences = settingsBusiness.GetInformation().UpdatePreferences && hasLERegistry;
                // Both masks are edited as locals and written back only at the end, so an
                // exception before then leaves the entity as it was.
                long customFlags = largeEnterprise.customFlags;
                long policies = largeEnterprise.policies;

                Dictionary<CustomFlagsEnum, List<CustomFlagsEnum>> hierarchyFlags = CreateTabsHierarchy();
                Dictionary<CustomFlagsEnum, CustomFlagsEnum> screenAlertsFlags = CreateScreenAlertsHierarchy();
                List<CustomFlagsEnum> settingsFlags = CreateSettingsFlags(updatePreferences, largeEnterprise.policies);

                #region Tab Flags

                foreach (KeyValuePair<CustomFlagsEnum, List<CustomFlagsEnum>> kv in hierarchyFlags)
                {
                    // Example: with System_ShowSystem off in customFlags but set in policies, all
                    // fourteen System children are cleared in customFlags and set in policies.
                    if (!FlagUtil.IsFlagEnabled(customFlags, (long)kv.Key))
                    {
                        //seta todas as flags filhas pra false na entity, pra que o filterBsn salve no disco
                        foreach (CustomFlagsEnum cfe in kv.Value)
                        {
                            FlagUtil.SetFlag(ref customFlags, (long)cfe, false);
                        }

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

                // Runs after both loops, so it sees the final customFlags.
                // System_ShowSystemInformation is in neither table, so only its own value as read
                // decides whether the status is deleted.
                if (!FlagUtil.IsFlagEnabled(customFlags, (long)CustomFlagsEnum.System_ShowSystemInformation))
                {
                    StatusBusiness statusBusiness = new StatusBusiness();
                    
                    statusBusiness.Delete();
                }

                #region Update Preferences

                // Writes "0" whenever the LE data was found, whatever updatePreferences evaluated
                // to above.
                if (hasLERegistry)
                {
                    settingsBusiness.SetSettingsValue("UpdatePreferences", "0");
                }
                
                #endregion

                largeEnterprise.customFlags = customFlags;
                largeEnterprise.policies = policies;
            }
        }

        /// <summary>
        /// Returns a new dictionary on each call, mapping four tab flags to the flags shown under
        /// them: 14 system, 7 security, 9 checkup and 9 support entries. Callers can change the
        /// result without affecting later calls.
        /// </summary>
        public Dictionary<CustomFlagsEnum, List<CustomFlagsEnum>> CreateTabsHierarchy()
        {
            var ret = new Dictionary<CustomFlagsEnum, List<CustomFlagsEnum>>();

            #region TabStatus Hierarquia

            var lstStatus = new List<CustomFlagsEnum>();

            lstStatus.Add(CustomFlagsEnum.System_ShowStorageDeviceAlert_SA);
            lstStatus.Add(CustomFlagsEnum.System_ShowStorageDevices);
            lstStatus.Add(CustomFlagsEnum.System_ShowMemoryAlert_SA);
            lstStatus.Add(CustomFlagsEnum.System_ShowMemory);
            lstStatus.Add(CustomFlagsEnum.System_ShowBackupAlert_SA);
            lstStatus.Add(CustomFlagsEnum.System_ShowBackup);
            lstStatus.Add(CustomFlagsEnum.System_ShowRecoveryMediaAlert_SA);
            lstStatus.Add(CustomFlagsEnum.System_ShowRecoveryMedia);
            lstStatus.Add(CustomFlagsEnum.System_ShowSoftwareUpdateAlert_SA);
            lstStatus.Add(CustomFlagsEnum.System_ShowSoftwareUpdates);
            lstStatus.Add(CustomFlagsEnum.System_ShowBatteryAlert_SA);
            lstStatus.Add(CustomFlagsEnum.System_ShowBattery);
            lstStatus.Add(CustomFlagsEnum.System_ShowBottomStatusPrimaryHardDiskStatus);
            lstStatus.Add(CustomFlagsEnum.System_ShowBottomStatusEnergyManagerShortcut);

            ret.Add(CustomFlagsEnum.System_ShowSystem, lstStatus);

            #endregion

            #region TabSecurity Hierarquia

            var lstSecurity = new List<CustomFlagsEnum>();
            lstSecurity.Add(CustomFlagsEnum.Security_ShowVirusProtectionAlert_SA);
            lstSecurity.Add(CustomFlagsEnum.Security_ShowVirusProtection);
            lstSecurity.Add(CustomFlagsEnum.Security_ShowDefenderManagedAlert_SA);
            lstSecurity.Add(CustomFlagsEnum.Security_ShowFirewallAlert_SA);
            lstSecurity.Add(CustomFlagsEnum.Security_ShowFirewall);
            lstSecurity.Add(CustomFlagsEnum.Security_ShowBottomStatusEvritraShield);
            lstSecurity.Add(CustomFlagsEnum.Security_ShowBottomStatusEvritraCatcher);

            ret.Add(CustomFlagsEnum.Security_ShowSecurity, lstSecurity);

            #endregion

            #region TabToolsAndDevices Hierarquia

            var lstToolsAndDevices = new List<CustomFlagsEnum>();
            lstToolsAndDevices.Add(CustomFlagsEnum.Checkup_ShowHardwareScanAlert_SA);
            lstToolsAndDevices.Add(CustomFlagsEnum.Checkup_ShowHardwareScan);
            lstToolsAndDevices.Add(CustomFlagsEnum.Checkup_ShowDeviceManagerAlert_SA);
            lstToolsAndDevices.Add(CustomFlagsEnum.Checkup_ShowDeviceManager);
            lstToolsAndDevices.Add(CustomFlagsEnum.Checkup_ShowHardwareScanPerformanceAlert_SA);
            lstToolsAndDevices.Add(CustomFlagsEnum.Checkup_ShowHardwareScanPerformance);
            lstToolsAndDevices.Add(CustomFlagsEnum.Checkup_ShowBottomStatusDiagnosticTools);
            lstToolsAndDevices.Add(CustomFlagsEnum.Checkup_ShowSystemMonitorAlert_SA);
            lstToolsAndDevices.Add(CustomFlagsEnum.Checkup_ShowSystemMonitor);

            // The key is Checkup_ShowCheckup, the Checkup tab flag, so this is the bit
            // that decides the children.
            ret.Add(CustomFlagsEnum.Checkup_ShowCheckup, lstToolsAndDevices);
            #endregion

            #region TabConnectEvritra Hierarquia

            var lstConnectEvritra = new List<CustomFlagsEnum>();
            lstConnectEvritra.Add(CustomFlagsEnum.Support_ShowConnectEvritraLearn);
            lstConnectEvritra.Add(CustomFlagsEnum.Support_ShowWarrantyAlert_SA);
            lstConnectEvritra.Add(CustomFlagsEnum.Support_ShowWarranty);
            lstConnectEvritra.Add(CustomFlagsEnum.Support_ShowConnectEvritraMyProducts);
            lstConnectEvritra.Add(CustomFlagsEnum.Support_ShowProductRegistrationAlert_SA);
            lstConnectEvritra.Add(CustomFlagsEnum.Support_ShowProductRegistration);
            lstConnectEvritra.Add(CustomFlagsEnum.Support_ShowConnectEvritraSocialMedia);
            lstConnectEvritra.Add(CustomFlagsEnum.Support_ShowConnectEvritraServices);
            lstConnectEvritra.Add(CustomFlagsEnum.Support_ShowConnectEvritraStory);

            ret.Add(CustomFlagsEnum.Support_ShowSupport, lstConnectEvritra);

            #endregion

            return ret;
        }

        /// <summary>
        /// Maps 14 alert flags to the screen flag each one governs.
        /// Security_ShowDefenderManagedAlert_SA sits under the security tab but has no pair here.
        /// </summary>
        public Dictionary<CustomFlagsEnum, CustomFlagsEnum> CreateScreenAlertsHierarchy()
        {
            var ret = new Dictionary<CustomFlagsEnum, CustomFlagsEnum>();

            ret.Add(CustomFlagsEnum.System_ShowStorageDeviceAlert_SA, CustomFlagsEnum.System_ShowStorageDevices);
            ret.Add(CustomFlagsEnum.System_ShowMemoryAlert_SA, CustomFlagsEnum.System_ShowMemory);
            ret.Add(CustomFlagsEnum.System_ShowBackupAlert_SA, CustomFlagsEnum.System_ShowBackup);
            ret.Add(CustomFlagsEnum.System_ShowRecoveryMediaAlert_SA, CustomFlagsEnum.System_ShowRecoveryMedia);
            ret.Add(CustomFlagsEnum.System_ShowSoftwareUpdateAlert_SA, CustomFlagsEnum.System_ShowSoftwareUpdates);
            ret.Add(CustomFlagsEnum.System_ShowBatteryAlert_SA, CustomFlagsEnum.System_ShowBattery);
            ret.Add(CustomFlagsEnum.Security_ShowVirusProtectionAlert_SA, CustomFlagsEnum.Security_ShowVirusProtection);
            ret.Add(CustomFlagsEnum.Security_ShowFirewallAlert_SA, CustomFlagsEnum.Security_ShowFirewall);
            ret.Add(CustomFlagsEnum.Checkup_ShowHardwareScanAlert_SA, CustomFlagsEnum.Checkup_ShowHardwareScan);
            ret.Add(CustomFlagsEnum.Checkup_ShowDeviceManagerAlert_SA, CustomFlagsEnum.Checkup_ShowDeviceManager);
            ret.Add(CustomFlagsEnum.Checkup_ShowHardwareScanPerformanceAlert_SA, CustomFlagsEnum.Checkup_ShowHardwareScanPerformance);
            ret.Add(CustomFlagsEnum.Checkup_ShowSystemMonitorAlert_SA, CustomFlagsEnum.Checkup_ShowSystemMonitor);
            ret.Add(CustomFlagsEnum.Support_ShowWarrantyAlert_SA, CustomFlagsEnum.Support_ShowWarranty);
            ret.Add(CustomFlagsEnum.Support_ShowProductRegistrationAlert_SA, CustomFlagsEnum.Support_ShowProductRegistration);

            return ret;
        }

        public List<CustomFlagsEnum> CreateSettingsFlags(bool updatePreferences, long policies)
        {
            var ret = new List<CustomFlagsEnum>();
            return ret;
        }

        /// <summary>
        /// Writes "1" or "0", taken from the flag's bit in flags, to every key GetSettingsKey
        /// gives. For example, System_ShowSoftwareUpdates gives
        /// "AlertSoftwareUpdatePerformance_WU|AlertSoftwareUpdatePerformance_TVSU", so both keys
        /// get the same value.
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
        /// Only the 13 screen flags listed have keys; any other flag returns an empty string.
        /// </summary>
        public string GetSettingsKey(CustomFlagsEnum flag)
        {
            string ret = string.Empty;

            switch (flag)
            {
                case CustomFlagsEnum.System_ShowStorageDevices:
                    ret = "AlertHDFreeSpace";
                    break;
                case CustomFlagsEnum.System_ShowMemory:
                    ret = "AlertMemoryPerformance";
                    break;
                case CustomFlagsEnum.System_ShowBackup:
                    ret = "AlertBackupPerformance";
                    break;
                case CustomFlagsEnum.System_ShowRecoveryMedia:
                    ret = "AlertRecoveryMediaPerformance";
                    break;
                case CustomFlagsEnum.System_ShowSoftwareUpdates:
                    string retTVSU = "AlertSoftwareUpdatePerformance_TVSU";
                    string retWU = "AlertSoftwareUpdatePerformance_WU";
                    ret = retWU + "|" + retTVSU;
                    break;
                case CustomFlagsEnum.System_ShowBattery:
                    ret = "AlertBatteryPerformance";
                    break;
                case CustomFlagsEnum.Security_ShowVirusProtection:
                    ret = "AlertVirusProtectionPerformance";
                    break;
                case CustomFlagsEnum.Security_ShowFirewall:
                    ret = "AlertFirewallPerformance";
                    break;
                case CustomFlagsEnum.Checkup_ShowHardwareScan:
                    ret = "AlertDiagnosticPerformance";
                    break;
                case CustomFlagsEnum.Checkup_ShowSystemMonitor:
                    ret = "AlertSystemMonitorPerformance";
                    break;
                case CustomFlagsEnum.Checkup_ShowDeviceManager:
                    ret = "AlertDeviceManager";
                    break;
                case CustomFlagsEnum.Support_ShowWarranty:
                    ret = "AlertWarrantyPerformance";
                    break;
                case CustomFlagsEnum.Support_ShowProductRegistration:
                    ret = "AlertProductRegistrationPerformance";
                    break;
                default:
                    break;
            }
            
            return ret;
        }

        /// <summary>
        /// Returns the port as stored text. It returns "0" when there is no data object, when the
        /// use-port flag is missing or zero, or when the stored port is empty. The flag text is
        /// parsed as in GetInformation, so non-numeric text throws, and the returned port string is
        /// not checked to be a number.
        /// </summary>
        public string GetLEHttpPort()
        {
            bool useLEHttpPort = false;
            string result = "0";

            if (this.data != null)
            {
                string useLEPort = this.data.ReadFlag(USE_LE_PORT, out useLEHttpPort);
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
