/*
 * Lists printers found through WMI's Win32_Printer class, one dictionary per printer holding its
 * caption, driver name, device ID, default flag and a closing DIV entry.
 */
using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo
{
    public class Printers
    {
        public static List<Dictionary<string, string>> GetPrinters()
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            // The WQL filter drops any printer whose caption equals Fax; other fax-style printers
            // still pass.
            string query = "SELECT * FROM Win32_Printer WHERE Caption <> 'Fax'";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query);
            ManagementObjectCollection collection = searcher.Get();
            foreach (ManagementObject objeto in collection)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties["Name"] = Util.GetValue(objeto["Caption"]);
                properties["Model"] = Util.GetValue(objeto["DriverName"]);
                properties["Path"] = Util.GetValue(objeto["DeviceID"]);
                properties["IsDefault"] = Util.GetValue(objeto["Default"]);
                properties["DIV"] = "DIV";
                list.Add(properties);
            }
            return list;
        }

    }
}
