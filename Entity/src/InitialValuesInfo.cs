/*
 * Bundles startup values: machine identity strings, OS and culture names, font and DPI values, an
 * alert list, a processor list and the settings, plus flags for EULA, Energy Manager and Windows
 * 10.
 */
using System;
using System.Collections.Generic;
using Entity;

namespace Entity
{
    public class InitialValuesInfo
    {
        public string SerialNumber { get; set; }

        public string SMBIOSBIOSVersion { get; set; }

        public string ChassisTypes { get; set; }

        public string MachineType { get; set; }

        public string MachineTypeExtension { get; set; }

        public string Manufacturer { get; set; }

        public string Product { get; set; }

        public string OS { get; set; }

        public string Platform { get; set; }

        public string SystemDirectory { get; set; }

        public string InstalledUICulture { get; set; }

        public string CurrentUICulture { get; set; }

        public double fontSize { get; set; }

        public string fontFamily { get; set; }

        public string ERRO { get; set; }

        /// <summary>
        /// Each Alert built by its constructor starts with Reloaded true and RemindMeType -1.
        /// </summary>
        public List<Alert> ListAlertsXML { get; set; }

        /// <summary>
        /// Processor entries, whose counts are strings.
        /// </summary>
        public List<CPUInfo> LstCPUS { get; set; }

        public float DPI { get; set; }

        public string ProgramDataPath { get; set; }

        public SettingsInfo Settings { get; set; }

        public Boolean EULACheck { get; set; }

        public Boolean IsEnergyManagerInstalled { get; set; }

        public Boolean IsWindows10 { get; set; }
    }
}
