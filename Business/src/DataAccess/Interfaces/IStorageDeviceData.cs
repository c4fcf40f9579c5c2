/*
 * Data-access contract that lists storage drives, the logical disks on a given drive, and the
 * system volumes.
 */
using System.Collections.Generic;
using Entity;

namespace Business.DataAccess.Interfaces
{
    public interface IStorageDeviceData : IData
    {
        List<StorageDeviceInfo> GetStorageDevice();
        List<LogicalDiskInfo> GetLogicalDisk(StorageDeviceInfo storageDevice);
        List<SystemVolumeInfo> GetVolumes();
    }
}
