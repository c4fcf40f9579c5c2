/*
 * Collects one row per keyboard from the WMI Win32_Keyboard class, taking its Description as Name,
 * then adds Manufacturer and DriverVersion from the first driver record that
 * Util.GetDriverInformationById returns for the keyboard's DeviceId.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo {
    /// <summary>
    /// Class use to get the information of the keyboard.
    /// </summary>
    public class Keyboard {
        /// <summary>
        /// Get keyboard info.
        /// </summary>
        /// <returns>return a list of datas</returns>
        public static List<Dictionary<string, string>> GetKeyboard() {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();

            string query = "SELECT * FROM Win32_Keyboard ";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            ManagementObjectCollection searchCollection = searcher.Get();
            foreach (ManagementObject report in searchCollection)
            {
                Dictionary<string, string> outResult = new Dictionary<string, string>();

                // The device ID is not stored in the row; it only selects the driver record.
                string deviceId = Util.GetValue(report["DeviceId"]);

                outResult["Name"] = Util.GetValue(report["Description"]);
                outResult["DriverPath"] = Util.GetValue(string.Empty);

                GetDriverInformation(deviceId, outResult);
                outResult["DIV"] = "DIV";
                list.Add(outResult);
            }
            searchCollection.Dispose();
            searcher.Dispose();
            return list;
        }
        /// <summary>
        /// Get driver information
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="properties"></param>
        private static void GetDriverInformation(string deviceId, Dictionary<string, string> properties)
        {
            ManagementObjectCollection searchCollectionDriver = Util.GetDriverInformationById(deviceId);
            // With no driver collection the row has no Manufacturer or DriverVersion key at all,
            // so readers must not assume either exists.
            if (searchCollectionDriver != null)
            {
                foreach (ManagementObject reportDriver in searchCollectionDriver)
                {
                    properties["Manufacturer"] = Util.GetValue(reportDriver["Manufacturer"]);
                    // DriverDate is a CIM datetime; its first 8 characters are parsed, so
                    // "20060621000000.******+***" gives 06-21-2006. A record without a date gives
                    // the version alone.
                    string driverDate = Util.GetValue(reportDriver["DriverDate"]);
                    if (driverDate.Length < 8)
                    {
                        properties["DriverVersion"] = Util.GetValue(reportDriver["DriverVersion"]);
                        // Both branches break, so only the first driver record is used.
                        break;
                    }
                    // The fixed en-US culture makes parsing independent of the machine's culture;
                    // first 8 characters that are not a valid date make ParseExact throw, and
                    // GetKeyboard does not catch it.
                    DateTime dateTime = DateTime.ParseExact(driverDate.Substring(0, 8), "yyyyMMdd", new System.Globalization.CultureInfo("en-US"));
                    // Example: version 10.0.1 with the date above gives "10.0.1 06-21-2006".
                    properties["DriverVersion"] = Util.GetValue(reportDriver["DriverVersion"]) + " " + dateTime.ToString("MM-dd-yyyy");
                    break;
                }
            }
        }
    }
}
