/*
 * Declares one read returning the machine's disks; DiskData implements it from WMI.
 */
using System.Collections.Generic;
using DiskPartitionInterface;

namespace DataInterface
{
    public interface IStorageDeviceData
    {
        List<Disk> GetDisks();
    }
}
