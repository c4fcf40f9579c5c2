namespace DataInterface
{
    /// <summary>
    /// Hands out the data providers the monitors read the machine through. Each call returns a
    /// new, non-null provider.
    /// </summary>
    public interface IDataFactory
    {
        IPredictiveData GetPredictiveData();
        ISettingsData GetSettingsData();
        IDebugData GetDebugData();
        IInitialValuesData GetInitialValuesData();
        IMachineData GetMachineData();
        IFPSMBiosData GetFPSMBiosData();
        IEventLogData GetEventLogData();
        IMemoryData GetMemoryData();
        IStorageDeviceData GetStorageDeviceData();
        ISystemMonitorData GetSystemData();
        ISnapshotData GetSnapshotData();
    }
}
