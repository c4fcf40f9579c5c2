/*
 * Collects one row per pointing device from WMI Win32_PointingDevice with its name and
 * manufacturer. GetDriverInformation then adds the driver version, followed by the driver date
 * when present, and the INF file name from the first driver record that
 * Util.GetDriverInformationById returns for the device's DeviceId.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo {
    /// <summary>
    /// Class use to get the information of the mouse
    /// </summary>
    public class Mouse {
        /// <summary>
        /// Get mouse info
        /// </summary>
        /// <returns>return a list of datas</returns>
        public static List<Dictionary<string, string>> GetMouse(){
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();

            string query = "SELECT * FROM Win32_PointingDevice";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            ManagementObjectCollection searchCollection = searcher.Get();
            foreach (ManagementObject report in searchCollection)
            {
                Dictionary<string, string> outResult = new Dictionary<string, string>();

                // DeviceId is used only to look up the driver record and is not stored in the row.
                string deviceId = Util.GetValue(report["DeviceId"]);

                outResult["Name"] = Util.GetValue(report["Name"]);
                outResult["Manufacturer"] = Util.GetValue(report["Manufacturer"]);
                outResult["DeviceVersion"] = Util.GetValue(string.Empty);

                GetDriverInformation(deviceId, outResult);
                outResult["DIV"] = "DIV";
                list.Add(outResult);
            }
            searchCollection.Dispose();
            searcher.Dispose();
            return list;
        }
        
        /// <summary>
        /// Get dirver info
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="properties"></param>
        private static void GetDriverInformation(string deviceId, Dictionary<string, string> properties)
        {
            ManagementObjectCollection searchCollectionDriver = Util.GetDriverInformationById(deviceId);
            // With no driver collection the row lacks the DriverVersion, Driver and DriverPath
            // keys.
            if (searchCollectionDriver != null)
            {
                foreach (ManagementObject reportDriver in searchCollectionDriver)
                {
                    // The first 8 characters of the CIM datetime are read as yyyyMMdd. A record
                    // without a date gives the version alone.
                    string driverDate = Util.GetValue(reportDriver["DriverDate"]);
                    // The plain version is stored first so it stays when the date is too short to
                    // parse; a full date overwrites it.
                    properties["DriverVersion"] = Util.GetValue(reportDriver["DriverVersion"]);
                    if (driverDate.Length >= 8)
                    {
                        DateTime dateTime = DateTime.ParseExact(driverDate.Substring(0, 8), "yyyyMMdd", new System.Globalization.CultureInfo("en-US"));
                        // Example: version 10.0.1 with date 20060621000000.******+*** gives
                        // "10.0.1 06-21-2006"; the parse uses en-US, and an invalid date throws
                        // out of GetMouse.
                        properties["DriverVersion"] = Util.GetValue(reportDriver["DriverVersion"]) + " " + dateTime.ToString("MM-dd-yyyy");
                    }
                    // Driver holds the INF file name from the driver record.
                    properties["Driver"] = Util.GetValue(reportDriver["InfName"]);
                    properties["DriverPath"] = Util.GetValue(string.Empty);
                    // Only the first driver record is read.
                    break;
                }
            }
        }
    }
}
