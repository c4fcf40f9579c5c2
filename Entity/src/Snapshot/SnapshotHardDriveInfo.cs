/*
 * Drive snapshot device that also lists its partitions as devices.
 */
using System.Collections.Generic;

namespace Entity.Snapshot
{
    public class SnapshotHardDriveInfo : SnapshotDeviceInfo
    {
        public List<SnapshotDeviceInfo> Partitions { get; set; }
    }
}
