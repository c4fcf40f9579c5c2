using Business;
using Data;
using Entity;
using Entity.Attribute;
using System.Collections.Generic;

namespace LSCController
{
    /// <summary>
    /// System area monitors: battery, memory, storage devices and software updates.
    /// </summary>
    public class SystemController
    {
        /// <summary>
        /// The battery data comes from the 32-bit battery software, as in the battery helper.
        /// </summary>
        [Requires32BitMode]
        public BatteryInfo GetBatteryInformation()
        {
            return new BatteryMonitorBusiness(new DataFactory()).GetInformation();
        }

        public MemoryInfo GetMemoryInformation()
        {
            return new MemoryMonitorBusiness(new DataFactory()).GetInformation();
        }

        public List<StorageDeviceInfo> GetStorageDevicesInformation()
        {
            return new StorageDeviceMonitorBusiness(new DataFactory()).GetInformation();
        }

        public SoftwareUpdatesInfo GetSoftwareUpdatesInformation()
        {
            return new SoftwareUpdateBusiness().GetInformation();
        }
    }
}
