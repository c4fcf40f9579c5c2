using System;
using System.Collections.Generic;
using System.Diagnostics;
using Business;
using Data;
using Entity;

namespace LSCController
{
    /// <summary>
    /// Front-end actions: the device-manager launcher, and the status refresh that Service runs
    /// behind the install check.
    /// </summary>
    public class Actions
    {
        /// <summary>
        /// Opens the device-manager applet. As with the printer properties, only the start of the
        /// process is reported.
        /// </summary>
        public static List<Dictionary<string, string>> RunDeviceManeger()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                Process p = new Process();
                p.StartInfo.FileName = "mmc.exe";
                p.StartInfo.Arguments = "devmgmt.msc";
                p.Start();

                result.Add("ReturnValue", "true");
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
                result.Add("ReturnValue", "false");
            }
            result.Add("DIV", "DIV");
            results.Add(result);

            return results;
        }

        /// <summary>
        /// Sets each screen's status in the status file from the main alert of the alert business
        /// behind it (None without an alert), then returns the statuses.
        /// </summary>
        public List<StatusInfo> UpdateStatus()
        {
            StaticFields.IsService = true;

            DataFactory dataFactory = new DataFactory();
            UpdateStatus(() => new BatteryMonitorBusiness(dataFactory), AlertCategoryType.BATTERY);
            UpdateStatus(() => new StorageDeviceMonitorBusiness(dataFactory), AlertCategoryType.HARD_DRIVE);
            UpdateStatus(() => new MemoryMonitorBusiness(dataFactory), AlertCategoryType.MEMORY);
            UpdateStatus(() => new SoftwareUpdateBusiness(), AlertCategoryType.SOFTWARE_UPDATE);
            UpdateStatus(() => new DiagBusiness(), AlertCategoryType.HARDWARE_SCAN);
            UpdateStatus(() => new DeviceManagerBusiness(), AlertCategoryType.DEVICE_MANAGER);
            UpdateStatus(() => new PredictiveMonitorBusiness(dataFactory), AlertCategoryType.PREDICTIVE);

            return new StatusBusiness().GetInformation();
        }

        private static void UpdateStatus(Func<IAlertBusiness> business, string alertCategory)
        {
            try
            {
                StaticFields.UpdateAlert(business().GetMainAlert(StaticFields.AlertsXML), alertCategory);
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
            }
        }
    }
}
