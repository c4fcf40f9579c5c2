/*
 * Lists the Plug and Play devices that Windows reports with a configuration problem. It reads them
 * through WMI and copies four properties of each into DeviceManagerInfo objects for the
 * data-access layer.
 */
using System.Collections.Generic;
using System.Management;
using Business.DataAccess.Interfaces;
using Entity;

namespace Business.DataAccess
{
    public class DeviceManagerData : Data, IDeviceManagerData
    {
        /// <summary>
        /// Only the devices Device Manager flags with a problem (a configuration error code other
        /// than 0).
        /// </summary>
        public List<DeviceManagerInfo> GetDeviceManager()
        {
            List<DeviceManagerInfo> devices = new List<DeviceManagerInfo>();
            // WMI applies the filter, so working devices never reach the loop; when no device has
            // a problem, the list comes back empty.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2",
                "SELECT DeviceID, Name, Description, Status FROM Win32_PnPEntity WHERE ConfigManagerErrorCode <> 0");
            foreach (ManagementBaseObject mo in searcher.Get())
            {
                devices.Add(new DeviceManagerInfo
                {
                    DeviceId = Util.GetValue(mo["DeviceID"]),
                    Name = Util.GetValue(mo["Name"]),
                    Description = Util.GetValue(mo["Description"]),
                    Status = Util.GetValue(mo["Status"])
                });
            }
            return devices;
        }
    }
}
