using System.Collections.Generic;
using System;
using System.Management;
using System.Globalization;

namespace Business.SystemInfo
{
    /// <summary>
    /// Lists video controllers, one record per controller, each ending with a "DIV" entry.
    /// </summary>
    public class VideoCard
    {
        public static List<Dictionary<string, string>> GetVideoCard()
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            string query = "SELECT * FROM Win32_VideoController ";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query);
            ManagementObjectCollection collection = searcher.Get();
            foreach (ManagementObject objeto in collection)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties["Name"] = Util.GetValue(objeto["Caption"]);
                properties["PNPDeviceID"] = Util.GetValue(objeto["PNPDeviceID"]);
                properties["VideoCardName"] = Util.GetValue(objeto["Name"]);
                // AdapterRAM is in bytes.
                properties["VideoCardMemory"] = Util.GetValue(objeto["AdapterRAM"]);
                properties["DriverProvider"] = Util.GetValue(objeto["AdapterCompatibility"]);
                properties["DriverVersionOnly"] = Util.GetValue(objeto["DriverVersion"]);
                properties["DriverVersion"] = GetDriverInformation(Util.GetValue(objeto["PNPDeviceID"]));
                properties["DIV"] = "DIV";
                list.Add(properties);
            }
            return list;
        }

        /// <summary>
        /// Uses only the first driver record for the device and returns an empty string when there
        /// is none. The first 8 characters of DriverDate are read as yyyyMMdd, as SoundCard does; a
        /// record without a date gives the version alone.
        /// </summary>
        private static string GetDriverInformation(string deviceId)
        {
            ManagementObjectCollection collection = Util.GetDriverInformationById(deviceId);
            if (collection != null)
            {
                foreach (ManagementObject objeto in collection)
                {
                    string date = Util.GetValue(objeto["DriverDate"]);
                    if (date.Length < 8)
                    {
                        return Util.GetValue(objeto["DriverVersion"]);
                    }
                    DateTime driverDate = DateTime.ParseExact(date.Substring(0, 8), "yyyyMMdd", new CultureInfo("en-US"));
                    return Util.GetValue(objeto["DriverVersion"]) + " " + driverDate.ToString("MM-dd-yyyy");
                }
            }
            return string.Empty;
        }

    }
}
