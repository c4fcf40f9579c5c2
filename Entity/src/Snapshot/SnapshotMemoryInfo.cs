/*
 * Memory snapshot device holding its physical memory modules as child devices.
 */
using System.Collections.Generic;

namespace Entity.Snapshot
{
    public class SnapshotMemoryInfo : SnapshotDeviceInfo
    {
        public List<SnapshotDeviceInfo> PhysicalMemories { get; set; }

        /// <summary>
        /// Creates an empty list when none exists, then returns the first device with a matching
        /// id, or null.
        /// </summary>
        public SnapshotDeviceInfo GetPhysicalMemory(string deviceId)
        {
            if (PhysicalMemories == null)
            {
                PhysicalMemories = new List<SnapshotDeviceInfo>();
            }

            return PhysicalMemories.Find(m => StringUtil.Equals(m.DeviceId, deviceId));
        }
    }
}
