/*
 * Lists USB controllers through WMI's Win32_USBController class, one dictionary per controller
 * with its name, manufacturer, an empty DeviceVersion and a closing DIV entry.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo
{
    public class USBController
    {
        public static List<Dictionary<string, string>> GetUSB()
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            string query = "SELECT * FROM Win32_USBController";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query);
            // If the query or the loop throws, ErrorHandler handles it and the method returns
            // whatever rows were added before the failure. The searcher is disposed in finally on
            // both paths.
            try
            {
                ManagementObjectCollection collection = searcher.Get();
                foreach (ManagementObject objeto in collection)
                {
                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    #pragma warning disable 219
                    string deviceId = Util.GetValue(objeto["DeviceId"]);
                    #pragma warning restore 219
                    properties["Name"] = Util.GetValue(objeto["Name"]);
                    properties["Manufacturer"] = Util.GetValue(objeto["Manufacturer"]);
                    // DeviceVersion carries no WMI data; it holds whatever Util.GetValue returns
                    // for an empty string.
                    properties["DeviceVersion"] = Util.GetValue(string.Empty);
                    properties["DIV"] = "DIV";
                    list.Add(properties);
                    // Each row object is disposed as soon as its values have been copied into the
                    // dictionary.
                    objeto.Dispose();
                }
                collection.Dispose();
            }
            catch (Exception exception)
            {
                ErrorHandler.getInstance().Handle(exception);
            }
            finally
            {
                searcher.Dispose();
            }

            return list;
        }
    }
}
