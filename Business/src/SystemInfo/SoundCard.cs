using System.Collections.Generic;
using System;
using System.Management;
using System.Globalization;

namespace Business.SystemInfo
{
    /// <summary>
    /// Lists sound devices, one record per device, each ending with a "DIV" entry.
    /// </summary>
    public class SoundCard
    {
        public static List<Dictionary<string, string>> GetSoundCard()
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            string query = "SELECT * FROM Win32_SoundDevice ";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query);
            ManagementObjectCollection collection = searcher.Get();
            foreach (ManagementObject objeto in collection)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties["Name"] = Util.GetValue(objeto["Caption"]);
                properties["DeviceID"] = Util.GetValue(objeto["DeviceID"]);
                properties["DriverProvider"] = Util.GetValue(objeto["Manufacturer"]);
                properties["DriverVersion"] = GetDriverInformation(Util.GetValue(objeto["DeviceId"]));
                properties["DIV"] = "DIV";
                list.Add(properties);
            }
            collection.Dispose();
            searcher.Dispose();
            return list;
        }

        /// <summary>
        /// Uses only the first driver record for the device and returns an empty string when there
        /// is none. The first 8 characters of DriverDate are read as yyyyMMdd. For example, a date
        /// beginning "20150312" with version 6.0.1 gives "6.0.1 03-12-2015"; a record without a
        /// date gives the version alone.
        /// </summary>
        internal static string GetDriverInformation(string deviceId)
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
