/*
 * Collects one row per baseboard from WMI Win32_BaseBoard, taking manufacturer and serial number
 * from it and the product name from InitialValuesMonitorBusiness. GetInformationBIOS then adds
 * BIOS vendor, release date, BIOS and SMBIOS versions, and may replace the serial number.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Data;

namespace Business.SystemInfo {
    /// <summary>
    /// Class use to get the information of the Device motherboard
    /// </summary>
    public class Motherboard {
        /// <summary>
        /// Get motherboard
        /// </summary>
        /// <returns>return a list of datas</returns>
        public static List<Dictionary<string, string>> GetMotherboard(){
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();

            string query = "SELECT * FROM Win32_BaseBoard ";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            ManagementObjectCollection searchCollection = searcher.Get();
            foreach (ManagementObject report in searchCollection)
            {
                Dictionary<string, string> outResult = new Dictionary<string, string>();

                outResult["Manufacturer"] = Util.GetValue(report["Manufacturer"]);
                outResult["Product"] = new InitialValuesMonitorBusiness(new DataFactory()).GetProduct();
                outResult["Chipset"] = Util.GetValue(string.Empty);
                outResult["Southbridge"] = Util.GetValue(string.Empty);
                // SerialNumber must be set before GetInformationBIOS runs, because that method
                // reads it and a missing key would throw.
                outResult["SerialNumber"] = Util.GetValue(report["SerialNumber"]);
                GetInformationBIOS(outResult);
                outResult["DIV"] = "DIV";
                list.Add(outResult);
            }
            
            return list;
        }
        /// <summary>
        /// Get bios information
        /// </summary>
        /// <param name="properties"></param>
        private static void GetInformationBIOS(Dictionary<string, string> properties)
        {
            string query = "SELECT * FROM Win32_BIOS ";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            ManagementObjectCollection searchCollection = searcher.Get();
            // Each BIOS row overwrites the same keys, so with several rows the last one wins.
            foreach (ManagementObject report in searchCollection)
            { 
                //Get information Bios
                properties["Vendor"] = Util.GetValue(report["Manufacturer"]);
                // ReleaseDate must start with at least 8 characters forming a yyyyMMdd date, e.g.
                // 20150312000000.000000+000 becomes 03-12-2015; otherwise the exception reaches
                // the caller of GetMotherboard.
                DateTime dateTime = DateTime.ParseExact(Util.GetValue(report["ReleaseDate"]).Substring(0, 8), "yyyyMMdd", new System.Globalization.CultureInfo("en-US"));
                properties["ReleaseDate"] = dateTime.ToString("MM-dd-yyyy");
                properties["BIOSVersion"] = Util.GetValue(report["SMBIOSBIOSVersion"]);
                properties["ROMSize"] = Util.GetValue(string.Empty);
                // Joins the major and minor SMBIOS numbers with a dot, e.g. 2 and 7 give 2.7.
                properties["SMVersion"] = Util.GetValue(report["SMBIOSMajorVersion"]) + "." + Util.GetValue(report["SMBIOSMinorVersion"]);
                // Only a baseboard serial that StringUtil.Equals matches with INVALID is replaced
                // by the BIOS serial.
                if (StringUtil.Equals(properties["SerialNumber"], "INVALID"))
                {
                    properties["SerialNumber"] = Util.GetValue(report["SerialNumber"]);
                }
            }
        }
    }
}
