using System.Globalization;
using System.IO;
using System.Management;
using DataInterface;

namespace Data
{
    public class InitialValuesData : IInitialValuesData
    {
        /// <summary>
        /// Written in the per-machine data folder once the licence agreement is accepted.
        /// </summary>
        public const string EULA_FILENAME = "EULA.txt";

        public string GetEULAPath()
        {
            return Path.Combine(Util.ProgramDataLSCPath, EULA_FILENAME);
        }

        public string GetCurrentUICulture()
        {
            return CultureInfo.CurrentUICulture.Name;
        }

        public string GetInstalledUICulture()
        {
            return CultureInfo.InstalledUICulture.Name;
        }

        /// <summary>
        /// Win32_BIOS.SMBIOSBIOSVersion of the first BIOS row; empty when there is none.
        /// </summary>
        public string GetBIOSVersion()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(WmiQuery.CIMV2, "SELECT SMBIOSBIOSVersion FROM Win32_BIOS");
            foreach (ManagementBaseObject mo in searcher.Get())
            {
                return Util.GetValue(mo["SMBIOSBIOSVersion"]);
            }
            return string.Empty;
        }

        /// <summary>
        /// The product (machine type and model) the firmware reports, Win32_ComputerSystemProduct.Name.
        /// </summary>
        public string GetProductInfo()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(WmiQuery.CIMV2, "SELECT Name FROM Win32_ComputerSystemProduct");
            foreach (ManagementBaseObject mo in searcher.Get())
            {
                return Util.GetValue(mo["Name"]);
            }
            return string.Empty;
        }
    }
}
