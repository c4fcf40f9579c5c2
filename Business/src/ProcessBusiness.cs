using System;
using System.Collections.Generic;
using System.Management;
using Aspect;

namespace Business
{
    /// <summary>
    /// Reads the running processes from WMI.
    /// </summary>
    [LogAspect]
    public class ProcessBusiness
    {
        /// <summary>
        /// Command lines of the running processes with the given image name, for example
        /// "LSC.exe". A process whose command line cannot be read gives an empty string.
        /// </summary>
        public List<string> GetRunningProcessInformation(string processName)
        {
            var list = new List<string>();
            // Single quotes are escaped because WQL string literals treat them as special.
            string query = "SELECT CommandLine FROM Win32_Process WHERE Name = '" + Util.WqlString(processName) + "'";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query);
            foreach (ManagementObject objeto in searcher.Get())
            {
                list.Add(Util.GetValue(objeto["CommandLine"]));
            }
            return list;
        }
    }
}
