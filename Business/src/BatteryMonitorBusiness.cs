using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Aspect;
using Business.DataAccess.Interfaces;
using Entity;
using Entity.Attribute;
using Microsoft.Win32;
using WindowsRegistry;

namespace Business
{
    /// <summary>
    /// Batteries reported by Windows and whether the power management software is installed.
    /// </summary>
    [LogAspect]
    [CanExecute]
    public class BatteryMonitorBusiness : MonitorAlertBusiness<BatteryInfo, IData>
    {
        private const string KEY_SOFTWARE = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\pwmui.exe\\";
        private const string KEY_SOFTWARE_WOW6432 = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\App Paths\\pwmui.exe\\";
        private const string SOFTWARE_INSTALLED = "BatterySoftwareInstaled";

        private static object batteryLock = new object();
        protected override object GetMyLock()
        {
            return batteryLock;
        }

        public BatteryMonitorBusiness(DataInterface.IDataFactory dataFactory) : base(dataFactory)
        {
        }

        /// <summary>
        /// The first battery only; ReturnCode tells a missing battery or missing software apart.
        /// </summary>
        protected override BatteryInfo GetInfo()
        {
            BatteryInfo info = new BatteryInfo();
            info.SoftwarePath = GetSoftwarePath();
            info.BatterySoftwareInstalled = !string.IsNullOrEmpty(info.SoftwarePath);
            info.ReturnCode = BatteryInfo.BatteryReturnCodesEnum.SUCCESS;
            if (!info.BatterySoftwareInstalled)
            {
                info.ReturnCode |= BatteryInfo.BatteryReturnCodesEnum.PWR_MNGR_NOT_INSTALLED;
            }

            Dictionary<string, string> battery = GetBatteries().FirstOrDefault();
            if (battery == null)
            {
                info.ReturnCode |= BatteryInfo.BatteryReturnCodesEnum.NO_BATTERY_INSTALLED;
            }
            else
            {
                info.ID = battery["BatteryNo"];
                info.BarCodingNumber = battery["BarCodingNumber"];
            }
            return info;
        }

        public override CustomFlagsEnum GetFlag()
        {
            return CustomFlagsEnum.System_ShowBattery;
        }

        public override Alert GetMainAlert(List<Alert> alerts, BatteryInfo result)
        {
            Alert alert = null;
            if (result != null && result.Alert != null && alerts != null)
            {
                // An alert whose id is not in the known list is marked new.
                if (!alerts.Any(a => a.Id == result.Alert.Id))
                {
                    result.Alert.IsNewAlert = true;
                }

                if (!alerts.Any(a => (a.RemindMeType > -1) && a.Id == result.Alert.Id))
                {
                    alert = result.Alert;
                }
            }
            return alert;
        }

        /// <summary>
        /// Installed when the software's App Paths key names a folder, in the 64-bit or the 32-bit
        /// view.
        /// </summary>
        public bool IsEnergyManagerInstalled()
        {
            return !string.IsNullOrEmpty(GetSoftwarePath());
        }

        /// <summary>
        /// The rows of the 32-bit helper: one per battery with BatterySoftwareInstaled,
        /// DeviceName, BatteryNo and BarCodingNumber, each ending with "DIV". With no battery
        /// there is still one row, with an empty DeviceName, so the flag always reaches the caller.
        /// </summary>
        public List<Dictionary<string, string>> GetBatteryData32()
        {
            string installed = IsEnergyManagerInstalled() ? "true" : "false";
            List<Dictionary<string, string>> list = GetBatteries();
            if (list.Count == 0)
            {
                list.Add(new Dictionary<string, string> { { "DeviceName", "" }, { "BatteryNo", "" }, { "BarCodingNumber", "" } });
            }
            foreach (Dictionary<string, string> item in list)
            {
                item[SOFTWARE_INSTALLED] = installed;
                item["DIV"] = "DIV";
            }
            return list;
        }

        /// <summary>
        /// The 32-bit helper sees only the 32-bit registry view, so it may report the software as
        /// missing when only the 64-bit copy is installed; the caller's own check corrects the flag.
        /// </summary>
        public static void WorkarroundPathSoftware(List<Dictionary<string, string>> batteryData)
        {
            string installed = null;
            foreach (Dictionary<string, string> item in batteryData)
            {
                if (item.ContainsKey(SOFTWARE_INSTALLED) && StringUtil.Equals(item[SOFTWARE_INSTALLED], "false"))
                {
                    if (installed == null)
                    {
                        installed = string.IsNullOrEmpty(GetSoftwarePath()) ? "false" : "true";
                    }
                    item[SOFTWARE_INSTALLED] = installed;
                }
            }
        }

        /// <summary>
        /// Batteries as Win32_Battery lists them: DeviceName is the name, BatteryNo the position
        /// from 1, and BarCodingNumber the device id the battery reports.
        /// </summary>
        private static List<Dictionary<string, string>> GetBatteries()
        {
            var list = new List<Dictionary<string, string>>();
            string query = "SELECT * FROM Win32_Battery";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query);
            foreach (ManagementObject objeto in searcher.Get())
            {
                var properties = new Dictionary<string, string>();
                properties["DeviceName"] = Util.GetValue(objeto["Name"]);
                properties["BatteryNo"] = (list.Count + 1).ToString();
                properties["BarCodingNumber"] = Util.GetValue(objeto["DeviceID"]);
                list.Add(properties);
            }
            return list;
        }

        private static string GetSoftwarePath()
        {
            string path = "";
            using (RegistryKey software = RegistryClass.GetRegistry(KEY_SOFTWARE) ?? RegistryClass.GetRegistry(KEY_SOFTWARE_WOW6432))
            {
                if (software != null)
                {
                    path = Util.GetValue(software.GetValue("Path"));
                }
            }
            return path;
        }
    }
}
