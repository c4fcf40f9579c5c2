using System.Collections.Generic;
using System.Management;
using DataInterface;
using Entity;

namespace Data
{
    public class MemoryData : IMemoryData
    {
        /// <summary>
        /// Lazy: the query runs when the caller enumerates, so its errors surface there.
        /// MaxCapacity is in kilobytes.
        /// </summary>
        public IEnumerable<PhysicalMemoryArrayInfo> GetPhysicalMemoryArrays()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(WmiQuery.CIMV2, "SELECT * FROM Win32_PhysicalMemoryArray");
            foreach (ManagementBaseObject mo in searcher.Get())
            {
                yield return new PhysicalMemoryArrayInfo
                {
                    MaxCapacity = WmiQuery.Value(mo, "MaxCapacity"),
                    MemoryDevices = WmiQuery.Value(mo, "MemoryDevices")
                };
            }
        }
    }
}
