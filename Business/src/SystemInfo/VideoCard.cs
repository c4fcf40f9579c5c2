/*
 * Queries every Win32_VideoController and turns each into a string dictionary of caption, names,
 * adapter memory, driver provider and version, plus a driver record looked up by the PNP device id
 * through SoundCard; the searcher and collection are disposed once the loop ends.
 */
using System.Collections.Generic;
using System;
using System.Management;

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
                // Name carries the WMI Caption, while VideoCardName carries the WMI Name.
                properties["Name"] = Util.GetValue(objeto["Caption"]);
                properties["PNPDeviceID"] = Util.GetValue(objeto["PNPDeviceID"]);
                properties["VideoCardName"] = Util.GetValue(objeto["Name"]);
                // AdapterRAM is in bytes.
                properties["VideoCardMemory"] = Util.GetValue(objeto["AdapterRAM"]);
                properties["DriverProvider"] = Util.GetValue(objeto["AdapterCompatibility"]);
                // DriverVersionOnly is the bare WMI version string; DriverVersion below holds the
                // SoundCard driver record instead.
                properties["DriverVersionOnly"] = Util.GetValue(objeto["DriverVersion"]);
                // The driver record is read as SoundCard reads it.
                properties["DriverVersion"] = SoundCard.GetDriverInformation(Util.GetValue(objeto["PNPDeviceID"]));
                // Closes each record, as the other device lists do.
                properties["DIV"] = "DIV";
                list.Add(properties);
            }
            collection.Dispose();
            searcher.Dispose();
            return list;
        }

    }
}
