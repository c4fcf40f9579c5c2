/*
 * Implements IStorageDeviceData by querying WMI in root\CIMV2 and turning each row into an entity,
 * with values converted to text by Util.GetValue. GetStorageDevice lists the drives.
 * GetLogicalDisk takes one of those drives and finds its Index by DeviceID. It then walks the
 * partitions on that index, their logical-disk links and the logical disks to build its list.
 * GetVolumes lists volumes on its own. Every public method runs fresh queries through Select, so
 * nothing is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Business.DataAccess.Interfaces;
using Entity;

namespace Business.DataAccess
{
    /// <summary>
    /// Drives, their logical disks and the volumes, as WMI reports them. A drive's logical disks
    /// are found through its partitions (Win32_DiskPartition.DiskIndex = the drive's Index) and
    /// Win32_LogicalDiskToPartition.
    /// </summary>
    public class StorageDeviceData : Data, IStorageDeviceData
    {
        private const string WMI_ROOT_PATH = "root\\CIMV2";

        public List<StorageDeviceInfo> GetStorageDevice()
        {
            List<StorageDeviceInfo> devices = new List<StorageDeviceInfo>();
            foreach (ManagementBaseObject drive in Select("SELECT * FROM Win32_DiskDrive"))
            {
                string mediaType = Util.GetValue(drive["MediaType"]);
                // A drive counts as removable when MediaType contains "Removable" or "External" in
                // any case, or when InterfaceType upper-cased equals "USB", so an interface
                // reported as "usb" also matches. SerialNumber is trimmed of surrounding
                // whitespace; the other fields are kept as read.
                devices.Add(new StorageDeviceInfo
                {
                    Caption = Util.GetValue(drive["Caption"]),
                    DeviceID = Util.GetValue(drive["DeviceID"]),
                    Removable = mediaType.IndexOf("Removable", StringComparison.OrdinalIgnoreCase) >= 0
                        || mediaType.IndexOf("External", StringComparison.OrdinalIgnoreCase) >= 0
                        || StringUtil.Equals(Util.GetValue(drive["InterfaceType"]).ToUpperInvariant(), "USB"),
                    Size = Util.GetValue(drive["Size"]),
                    Status = Util.GetValue(drive["Status"]),
                    SerialNumber = Util.GetValue(drive["SerialNumber"]).Trim(),
                    FirmwareRevision = Util.GetValue(drive["FirmwareRevision"]),
                    Manufacturer = Util.GetValue(drive["Manufacturer"]),
                    Model = Util.GetValue(drive["Model"])
                });
            }
            return devices;
        }

        /// <summary>
        /// The logical disks (drive letters) on the device's partitions, sized in bytes.
        /// </summary>
        public List<LogicalDiskInfo> GetLogicalDisk(StorageDeviceInfo storageDevice)
        {
            List<LogicalDiskInfo> disks = new List<LogicalDiskInfo>();

            // Stays null when no drive has the given DeviceID; if several drives match, the Index
            // of the last one wins.
            string diskIndex = null;
            foreach (ManagementBaseObject drive in Select("SELECT * FROM Win32_DiskDrive"))
            {
                if (StringUtil.Equals(Util.GetValue(drive["DeviceID"]), storageDevice.DeviceID))
                {
                    diskIndex = Util.GetValue(drive["Index"]);
                }
            }
            // For an unknown device the method returns an empty list without running the partition
            // queries.
            if (diskIndex == null)
            {
                return disks;
            }

            // The link and logical-disk tables are read once here and reused for every partition,
            // instead of being queried inside the loops.
            List<ManagementBaseObject> links = Select("SELECT * FROM Win32_LogicalDiskToPartition");
            List<ManagementBaseObject> logicalDisks = Select("SELECT * FROM Win32_LogicalDisk");
            foreach (ManagementBaseObject partition in Select("SELECT * FROM Win32_DiskPartition"))
            {
                // Only partitions whose DiskIndex text equals the drive's Index are kept.
                if (!StringUtil.Equals(Util.GetValue(partition["DiskIndex"]), diskIndex))
                {
                    continue;
                }

                // The ID is wrapped in double quotes because links hold object paths; the closing
                // quote stops an ID ending in "Partition 1" from also matching a path whose ID
                // ends in "Partition 10".
                string partitionId = "\"" + Util.GetValue(partition["DeviceID"]) + "\"";
                foreach (ManagementBaseObject link in links)
                {
                    if (Util.GetValue(link["Antecedent"]).IndexOf(partitionId, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        continue;
                    }

                    string dependent = Util.GetValue(link["Dependent"]);
                    foreach (ManagementBaseObject logicalDisk in logicalDisks)
                    {
                        string deviceId = Util.GetValue(logicalDisk["DeviceID"]);
                        // Logical disks with an empty DeviceID are skipped; the others are matched
                        // the same quoted way against the link's Dependent path, and a logical
                        // disk is added once for each matching link.
                        if (!string.IsNullOrEmpty(deviceId) && dependent.IndexOf("\"" + deviceId + "\"", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            disks.Add(new LogicalDiskInfo
                            {
                                DeviceID = deviceId,
                                Dsk_DeviceID = storageDevice.DeviceID,
                                Caption = Util.GetValue(logicalDisk["Caption"]),
                                FileSystem = Util.GetValue(logicalDisk["FileSystem"]),
                                VolumeName = logicalDisk["VolumeName"] == null ? null : Util.GetValue(logicalDisk["VolumeName"]),
                                Size = ToLong(Util.GetValue(logicalDisk["Size"])),
                                FreeSpace = ToLong(Util.GetValue(logicalDisk["FreeSpace"])),
                                BootVolume = StringUtil.Equals(Util.GetValue(partition["BootPartition"]), "True")
                            });
                        }
                    }
                }
            }
            return disks;
        }

        /// <summary>
        /// Every Win32_Volume, all values as text ("True"/"False" for the flags).
        /// </summary>
        public List<SystemVolumeInfo> GetVolumes()
        {
            List<SystemVolumeInfo> volumes = new List<SystemVolumeInfo>();
            foreach (ManagementBaseObject volume in Select("SELECT * FROM Win32_Volume"))
            {
                volumes.Add(new SystemVolumeInfo
                {
                    Caption = Util.GetValue(volume["Caption"]),
                    DeviceID = Util.GetValue(volume["DeviceID"]),
                    DriveType = Util.GetValue(volume["DriveType"]),
                    Label = Util.GetValue(volume["Label"]),
                    FileSystem = Util.GetValue(volume["FileSystem"]),
                    BootVolume = Util.GetValue(volume["BootVolume"]),
                    SystemVolume = Util.GetValue(volume["SystemVolume"])
                });
            }
            return volumes;
        }

        /// <summary>
        /// Copies the query results into a list so the same rows can be walked several times, as
        /// GetLogicalDisk does with the links and the logical disks.
        /// </summary>
        private static List<ManagementBaseObject> Select(string query)
        {
            List<ManagementBaseObject> rows = new List<ManagementBaseObject>();
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(WMI_ROOT_PATH, query);
            foreach (ManagementBaseObject mo in searcher.Get())
            {
                rows.Add(mo);
            }
            return rows;
        }

        /// <summary>
        /// Parses a WMI number given as text; anything long.TryParse rejects, including empty text
        /// or a value beyond the long range, gives 0.
        /// </summary>
        private static long ToLong(string value)
        {
            long result;
            return long.TryParse(value, out result) ? result : 0;
        }
    }
}
