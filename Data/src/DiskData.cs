/*
 * Reads the partition, link and logical-disk tables once, then turns each Win32_DiskDrive row into
 * a Disk whose partitions are found by scanning that table for the drive's index. Each partition's
 * volume is resolved through the link rows and its length is added to a running total; after the
 * scan the partitions are sorted and the unallocated space is derived from the total. ToInt and
 * ToLong turn WMI text into numbers, giving 0 for anything unparsable.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using DataInterface;
using DiskPartitionInterface;

namespace Data
{
    /// <summary>
    /// The machine's disks with their partitions and volumes, as WMI exposes them: one Disk per
    /// Win32_DiskDrive, its Win32_DiskPartition rows (DiskIndex = the drive's Index), and for a
    /// partition with a drive letter the Win32_LogicalDisk tied to it by
    /// Win32_LogicalDiskToPartition.
    /// </summary>
    public class DiskData : IStorageDeviceData
    {
        /// <summary>
        /// GUID_DEVINTERFACE_DISK, the last part of a disk's device path.
        /// </summary>
        private const string DISK_INTERFACE_GUID = "{53f56307-b6bf-11d0-94f2-00a0c91efb8b}";

        public List<Disk> GetDisks()
        {
            List<Disk> disks = new List<Disk>();
            // Read once and rescanned for every drive, so the per-drive loops below work on these
            // in-memory lists without further queries.
            List<ManagementBaseObject> partitions = WmiQuery.Select("SELECT * FROM Win32_DiskPartition");
            List<ManagementBaseObject> links = WmiQuery.Select("SELECT * FROM Win32_LogicalDiskToPartition");
            List<ManagementBaseObject> logicalDisks = WmiQuery.Select("SELECT * FROM Win32_LogicalDisk");

            foreach (ManagementBaseObject drive in WmiQuery.Select("SELECT * FROM Win32_DiskDrive"))
            {
                string interfaceType = WmiQuery.Value(drive, "InterfaceType");
                string mediaType = WmiQuery.Value(drive, "MediaType");
                string manufacturer = WmiQuery.Value(drive, "Manufacturer");
                // MediaRemovable and DeviceHotplug come from text: media "Removable Media" sets
                // the first, and interface "USB" or "1394" or any media text containing "External"
                // sets the second. PartitionStyle starts as RAW and keeps it when no partition row
                // matches the drive.
                Disk disk = new Disk
                {
                    DiskIndex = ToInt(WmiQuery.Value(drive, "Index")),
                    // WMI gives a generic "(Standard disk drives)" where the drive reports no vendor.
                    Vendor = manufacturer.StartsWith("(") ? "" : manufacturer,
                    ProductId = WmiQuery.Value(drive, "Model"),
                    ProductRevision = WmiQuery.Value(drive, "FirmwareRevision"),
                    SerialNumber = EncodeSerialNumber(WmiQuery.Value(drive, "SerialNumber")),
                    DevicePath = GetDevicePath(WmiQuery.Value(drive, "PNPDeviceID")),
                    MediaType = mediaType,
                    MediaRemovable = mediaType.IndexOf("Removable", StringComparison.OrdinalIgnoreCase) >= 0,
                    DeviceHotplug = StringUtil.Equals(interfaceType.ToUpperInvariant(), "USB") || StringUtil.Equals(interfaceType.ToUpperInvariant(), "1394")
                        || mediaType.IndexOf("External", StringComparison.OrdinalIgnoreCase) >= 0,
                    DiskSize = ToLong(WmiQuery.Value(drive, "Size")),
                    PartitionStyle = PartitionStyle.RAW,
                    Partitions = new List<Partition>()
                };

                // Sum of the matched partitions' lengths, used for UnallocatedSpace after the
                // scan.
                long allocated = 0;
                foreach (ManagementBaseObject mo in partitions)
                {
                    // Rows of other drives are skipped; an unparsable DiskIndex reads as 0 through
                    // ToInt and so lands on disk 0.
                    if (ToInt(WmiQuery.Value(mo, "DiskIndex")) != disk.DiskIndex)
                    {
                        continue;
                    }

                    Partition partition = GetPartition(mo);
                    partition.Volume = GetVolume(WmiQuery.Value(mo, "DeviceID"), links, logicalDisks);
                    // Overwritten for every matched partition, so the last matched row decides the
                    // disk's style.
                    disk.PartitionStyle = partition.PartitionStyle;
                    allocated += partition.PartitionLength;
                    disk.Partitions.Add(partition);
                }
                // Sorted by the 1-based PartitionNumber, so the list follows the layout order
                // whatever order the rows arrived in.
                disk.Partitions.Sort((a, b) => a.PartitionNumber.CompareTo(b.PartitionNumber));
                // For example, Size 1000 with partitions of 100 and 800 leaves 100; Math.Max holds
                // the result at 0 if the lengths add up past Size.
                disk.UnallocatedSpace = Math.Max(0, disk.DiskSize - allocated);
                disks.Add(disk);
            }
            return disks;
        }

        /// <summary>
        /// Type text decides the style: "GPT: Basic Data" gives a GPT partition of type BasicData
        /// with MBR type EntryUnused, while "Installable File System" gives MBR
        /// InstallableFileSystem with GPT type EntryUnused. A type ending in "Unknown" is marked
        /// unrecognized.
        /// </summary>
        private static Partition GetPartition(ManagementBaseObject mo)
        {
            string type = WmiQuery.Value(mo, "Type");
            bool isGpt = type.StartsWith("GPT", StringComparison.OrdinalIgnoreCase);
            return new Partition
            {
                // WMI numbers partitions from 0, the disk layout from 1.
                PartitionNumber = ToInt(WmiQuery.Value(mo, "Index")) + 1,
                StartingOffset = ToLong(WmiQuery.Value(mo, "StartingOffset")),
                PartitionLength = ToLong(WmiQuery.Value(mo, "Size")),
                PartitionStyle = isGpt ? PartitionStyle.GPT : PartitionStyle.MBR,
                BootIndicator = StringUtil.Equals(WmiQuery.Value(mo, "BootPartition"), "True"),
                RecognizedPartition = !type.EndsWith("Unknown", StringComparison.OrdinalIgnoreCase),
                HiddenSectors = ToInt(WmiQuery.Value(mo, "HiddenSectors")),
                GPTPartitionType = isGpt ? GetGPTPartitionType(type) : GPTPartitionType.EntryUnused,
                MBRPartitionType = isGpt ? MBRPartitionType.EntryUnused : GetMBRPartitionType(type)
            };
        }

        /// <summary>
        /// The Win32_DiskPartition.Type texts of GPT partitions.
        /// </summary>
        private static GPTPartitionType GetGPTPartitionType(string type)
        {
            // Keeps the text after the first colon, so "GPT: System" gives "SYSTEM"; with no
            // colon, IndexOf returns -1 and the whole text is matched.
            switch (type.Substring(type.IndexOf(':') + 1).Trim().ToUpperInvariant())
            {
                case "BASIC DATA":
                    return GPTPartitionType.BasicData;
                case "SYSTEM":
                    return GPTPartitionType.EFISystem;
                case "MICROSOFT RESERVED":
                    return GPTPartitionType.MicrosoftReserved;
                case "LOGICAL DISK MANAGER METADATA":
                    return GPTPartitionType.LDMMetadata;
                case "LOGICAL DISK MANAGER DATA":
                    return GPTPartitionType.LDMData;
                case "MICROSOFT RECOVERY":
                case "RECOVERY":
                    return GPTPartitionType.MicrosoftRecovery;
                // Any text not listed here, including an empty one, maps to EntryUnused.
                default:
                    return GPTPartitionType.EntryUnused;
            }
        }

        /// <summary>
        /// The Win32_DiskPartition.Type texts of MBR partitions, as their one-byte type codes.
        /// </summary>
        private static MBRPartitionType GetMBRPartitionType(string type)
        {
            // Matched on the whole uppercased text, e.g. "Win95 w/Extended Int 13" gives Fat32LBA;
            // unlisted texts give EntryUnused.
            switch (type.ToUpperInvariant())
            {
                case "12-BIT FAT":
                    return MBRPartitionType.Fat12;
                case "16-BIT FAT":
                    return MBRPartitionType.Fat16;
                case "EXTENDED PARTITION":
                    return MBRPartitionType.Extended;
                case "MS-DOS V4 HUGE":
                    return MBRPartitionType.Huge;
                case "INSTALLABLE FILE SYSTEM":
                    return MBRPartitionType.InstallableFileSystem;
                case "OS/2 BOOT MANAGER":
                    return MBRPartitionType.OS2BootManager;
                case "WIN95 W/EXTENDED INT 13":
                    return MBRPartitionType.Fat32LBA;
                case "EXTENDED W/EXTENDED INT 13":
                    return MBRPartitionType.ExtendedLBA;
                case "LOGICAL DISK MANAGER":
                    return MBRPartitionType.LogicalDiskManager;
                default:
                    return MBRPartitionType.EntryUnused;
            }
        }

        /// <summary>
        /// The volume of the logical disk linked to the partition, or null when it has none.
        /// </summary>
        private static Volume GetVolume(string partitionId, List<ManagementBaseObject> links, List<ManagementBaseObject> logicalDisks)
        {
            // A partition with no DeviceID cannot be matched in the link rows, so it gets no
            // volume.
            if (string.IsNullOrEmpty(partitionId))
            {
                return null;
            }

            foreach (ManagementBaseObject link in links)
            {
                // Antecedent is an object path with the partition id in quotes, so matching the id
                // with its quotes keeps "Disk #0, Partition #1" from also matching "Disk #0,
                // Partition #10".
                if (WmiQuery.Value(link, "Antecedent").IndexOf("\"" + partitionId + "\"", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }

                string dependent = WmiQuery.Value(link, "Dependent");
                foreach (ManagementBaseObject logicalDisk in logicalDisks)
                {
                    string driveLetter = WmiQuery.Value(logicalDisk, "DeviceID");
                    // Dependent names the logical disk the same way, e.g. "C:" in quotes; the
                    // first listed logical disk found in it gives the volume.
                    if (!string.IsNullOrEmpty(driveLetter) && dependent.IndexOf("\"" + driveLetter + "\"", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // Capacity and FreeSpace pass through ToLong, so missing values read as 0;
                        // the only path is the drive letter root, e.g. "C:\".
                        return new Volume
                        {
                            Label = WmiQuery.Value(logicalDisk, "VolumeName"),
                            FileSystem = WmiQuery.Value(logicalDisk, "FileSystem"),
                            Capacity = (ulong)ToLong(WmiQuery.Value(logicalDisk, "Size")),
                            FreeSpace = (ulong)ToLong(WmiQuery.Value(logicalDisk, "FreeSpace")),
                            Paths = new List<string> { driveLetter + "\\" }
                        };
                    }
                }
            }
            // Reached when no link names the partition, or when its linked logical disk is not in
            // the list.
            return null;
        }

        /// <summary>
        /// The disk interface path of the device, e.g. "USBSTOR\DISK&amp;VEN_X&amp;REV_1.0\123&amp;0" gives
        /// "\\?\usbstor#disk&amp;ven_x&amp;rev_1.0#123&amp;0#{53f56307-…}".
        /// </summary>
        private static string GetDevicePath(string pnpDeviceId)
        {
            if (string.IsNullOrEmpty(pnpDeviceId))
            {
                return "";
            }
            return @"\\?\" + pnpDeviceId.ToLowerInvariant().Replace('\\', '#') + "#" + DISK_INTERFACE_GUID;
        }

        /// <summary>
        /// The serial as the disk's device descriptor holds it: the ASCII bytes in lowercase hex,
        /// each pair of characters swapped ("AB" is "4241"), padded with a space to an even length.
        /// </summary>
        private static string EncodeSerialNumber(string serialNumber)
        {
            // For example, "ABC" is padded to "ABC ", whose bytes 41 42 43 20 come out as "4241"
            // then "2043", giving "42412043"; characters outside ASCII become '?' (3f) under
            // Encoding.ASCII.
            string serial = serialNumber.Trim();
            if (serial.Length % 2 != 0)
            {
                serial += " ";
            }

            StringBuilder hex = new StringBuilder();
            byte[] bytes = Encoding.ASCII.GetBytes(serial);
            for (int i = 0; i + 1 < bytes.Length; i += 2)
            {
                hex.Append(bytes[i + 1].ToString("x2")).Append(bytes[i].ToString("x2"));
            }
            return hex.ToString();
        }

        private static int ToInt(string value)
        {
            // Empty or unparsable text gives 0, so a drive with no Size reads as DiskSize 0 and as
            // having no unallocated space.
            int result;
            return int.TryParse(value, out result) ? result : 0;
        }

        private static long ToLong(string value)
        {
            long result;
            return long.TryParse(value, out result) ? result : 0;
        }
    }
}
