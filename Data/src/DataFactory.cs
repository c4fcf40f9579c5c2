/*
 * Maps each DataInterface provider type to its concrete Data class, constructing it with no
 * arguments, so callers depend only on the interfaces.
 */
using DataInterface;

namespace Data
{
    /// <summary>
    /// Stateless: every call returns a new data object, never null.
    /// </summary>
    public class DataFactory : IDataFactory
    {
        public IPredictiveData GetPredictiveData()
        {
            return new PredictiveData();
        }

        public ISettingsData GetSettingsData()
        {
            return new SettingsData();
        }

        public IDebugData GetDebugData()
        {
            return new DebugData();
        }

        public IInitialValuesData GetInitialValuesData()
        {
            return new InitialValuesData();
        }

        public IMachineData GetMachineData()
        {
            return new MachineData();
        }

        /// <summary>
        /// FPSMBiosData builds its keyed text from fresh WMI queries on every GetFPSMBiosInfo call.
        /// </summary>
        public IFPSMBiosData GetFPSMBiosData()
        {
            return new FPSMBiosData();
        }

        public IEventLogData GetEventLogData()
        {
            return new EventLogData();
        }

        public IMemoryData GetMemoryData()
        {
            return new MemoryData();
        }

        /// <summary>
        /// The storage provider is DiskData, which reads disks, partitions and volumes from WMI.
        /// </summary>
        public IStorageDeviceData GetStorageDeviceData()
        {
            return new DiskData();
        }

        /// <summary>
        /// Named GetSystemData, though it returns the ISystemMonitorData provider,
        /// SystemMonitorData.
        /// </summary>
        public ISystemMonitorData GetSystemData()
        {
            return new SystemMonitorData();
        }

        public ISnapshotData GetSnapshotData()
        {
            return new SnapshotData();
        }
    }
}
