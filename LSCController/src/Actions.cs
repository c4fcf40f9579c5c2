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
            // Refreshing the status file is the service's work; StaticFields.UpdateAlert writes
            // only in the service process.
            StaticFields.IsService = true;

            DataFactory dataFactory = new DataFactory();
            UpdateScreenStatus(() => new BatteryMonitorBusiness(dataFactory), AlertCategoryType.BATTERY);
            UpdateScreenStatus(() => new StorageDeviceMonitorBusiness(dataFactory), AlertCategoryType.HARD_DRIVE);
            UpdateScreenStatus(() => new MemoryMonitorBusiness(dataFactory), AlertCategoryType.MEMORY);
            UpdateScreenStatus(() => new SoftwareUpdateBusiness(), AlertCategoryType.SOFTWARE_UPDATE);
            UpdateScreenStatus(() => new DiagBusiness(), AlertCategoryType.HARDWARE_SCAN);
            UpdateScreenStatus(() => new DeviceManagerBusiness(), AlertCategoryType.DEVICE_MANAGER);
            UpdateScreenStatus(() => new PredictiveMonitorBusiness(dataFactory), AlertCategoryType.PREDICTIVE);

            return new StatusBusiness().GetInformation();
        }

        private static void UpdateScreenStatus(Func<IAlertBusiness> business, string alertCategory)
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
