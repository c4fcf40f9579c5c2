/*
 * Lists each CD-ROM drive that WMI reports in Win32_CDROMDrive as one string dictionary, closed by
 * a "DIV" entry. The drive fields come from Win32_CDROMDrive, and a driver version and date come
 * from the first record that Util.GetDriverInformationById returns for the drive's DeviceID.
 * Errors from the WMI query are not caught here and reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo
{
    /// <summary>
    /// Classe CDRomDriveBusiness
    /// </summary>
    public class CdRomDrive
    {
        /// <summary>
        /// Retorna informações do CD-ROM
        /// </summary>
        /// <returns></returns>
        public static List<Dictionary<String, String>> GetDiskDrive()
        {
            List<Dictionary<String, String>> listEntity = new List<Dictionary<String, String>>();
            String requestWMI = "SELECT * FROM Win32_CDROMDrive";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", requestWMI);

            ManagementObjectCollection collection = searcher.Get();

            foreach (ManagementObject info in collection)
            {
                Dictionary<String, String> properties = new Dictionary<string, string>();
                properties["Identification"] = Util.GetValue(info["Caption"]);
                properties["ModelNumber"] = Util.GetValue(info["Name"]);
                properties["DriveSerialNumber"] = Util.GetValue(info["SerialNumber"]);                
                properties["FirmwareRevision"] = Util.GetValue(info["MfrAssignedRevisionLevel"]);
                properties["SupportedStandards"] = String.Empty;
                properties["DriveLetter"] = Util.GetValue(info["Drive"]);
                properties["ReadableMedia"] = Util.GetValue(string.Empty);
                properties["WritableMedia"] = Util.GetValue(string.Empty);
                properties["WriteStrategy"] = Util.GetValue(string.Empty);
                // Runs before the "DIV" entry is written, so SpecificationVersion, when present,
                // sits among the drive fields. A drive with no driver record gets no
                // SpecificationVersion key at all.
                GetDriverInformation(Util.GetValue(info["DeviceID"]), properties);
                properties["DIV"] = "DIV";
                listEntity.Add(properties);
            }
            collection.Dispose();
            searcher.Dispose();
            return listEntity;
        }

        private static void GetDriverInformation(String deviceId, Dictionary<String, String> properties)
        {
            ManagementObjectCollection collection = Util.GetDriverInformationById(deviceId);
            if (collection != null)
            {
                foreach (ManagementObject info in collection)
                {
                    String driverDate = Util.GetValue(info["DriverDate"]);
                    // A DriverDate longer than eight characters has its first eight parsed as
                    // yyyyMMdd with a fixed en-US culture. A shorter or empty value falls back to
                    // the current date, so the date part is never blank. A prefix that is not a
                    // valid yyyyMMdd date makes ParseExact throw out of GetDiskDrive.
                    DateTime dateTime = (driverDate.Length > 8 ? DateTime.ParseExact(driverDate.Substring(0, 8), "yyyyMMdd", new System.Globalization.CultureInfo("en-US")) : DateTime.Now);

                    properties["SpecificationVersion"] = Util.GetValue(info["DriverVersion"]) + " " + dateTime.ToString("MM-dd-yyyy");                    
                    // Only the first driver record is used; any further records are ignored.
                    break;
                }
            }
        }
    }
}
