/*
 * Builds the storage view from the disks the data layer reports and raises free-space alerts for
 * fixed volumes. GetInfo sorts the disks and turns each into a StorageDeviceInfo with one
 * LogicalDiskInfo per partition, plus one entry for large unallocated space. It attaches alerts
 * through GetAlert, sets return-code flags and picks a primary disk. GetMainAlert then marks
 * alerts missing from the previous list as new and chooses the one to show. Serial numbers and
 * captions come from small helper chains, and all instances share one static lock returned by
 * GetMyLock.
 */
namespace Business
{
    using DataInterface;
    using DiskPartitionInterface;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Entity;
    using Aspect;
    using Entity.Attribute;
    using System.Text.RegularExpressions;

    /// <summary>
    /// A partition's alert Id is built from the disk device ID and the partition caption, so the
    /// same device and caption give the same Id on every run; GetMainAlert relies on that when it
    /// compares against the previous alert list.
    /// </summary>
    [LogAspect]
    [CanExecute]
    public class StorageDeviceMonitorBusiness : MonitorAlertBusiness<List<StorageDeviceInfo>, IStorageDeviceData>
    {
        /// <summary>
        /// Business constructor, set the current Business instance data property.
        /// </summary>
        /// <param name="dataFactory">Current Data Interface factory.</param>
        public StorageDeviceMonitorBusiness(IDataFactory dataFactory) :
            base(dataFactory)
        {
            // Data comes from the factory passed in; the base constructor gets the same factory,
            // which IsValid later uses through DataFactory.
            this.Data = dataFactory.GetStorageDeviceData();
        }

        /// <summary>
        /// Get My lock from the current intance.
        /// </summary>
        /// <returns>Current instance lock.</returns>
        protected override object GetMyLock()
        {
            // This is a static object, so every instance of this class serializes on the same lock
            // instead of one lock per instance.
            return storageLock;
        }

        /// <summary>
        /// Makes two passes over the same volumes. A null alerts list makes both conditions false,
        /// and an empty result skips the loops; either way the method returns null.
        /// </summary>
        public override Alert GetMainAlert(List<Alert> alerts, List<StorageDeviceInfo> result)
        {
            Alert mainAlert = null;
            bool isCriticalFound = false;
            if (result != null && result.Count > 0)
            {
                foreach (StorageDeviceInfo storageDevice in result)
                {
                    foreach (LogicalDiskInfo logicalDisk in storageDevice.LogicalDisks)
                    {
                        // An alert whose Id is absent from the previous list is flagged new;
                        // alerts already in the list keep whatever IsNewAlert value they carry.
                        if (logicalDisk.Alert != null && alerts != null &&
                            !alerts.Any(a => StringUtil.Equals(a.Id, logicalDisk.Alert.Id)))
                        {
                            logicalDisk.Alert.IsNewAlert = true;
                        }
                    }
                }

                foreach (StorageDeviceInfo storageDevice in result)
                {
                    foreach (LogicalDiskInfo logicalDisk in storageDevice.LogicalDisks)
                    {
                        // Skips volumes whose alert Id matches a listed alert with RemindMeType
                        // above -1; every other alerted volume is a candidate.
                        if (logicalDisk.Alert != null && alerts != null &&
                            !alerts.Any(a => a.RemindMeType > -1 && StringUtil.Equals(a.Id, logicalDisk.Alert.Id)))
                        {
                            // The first Critical candidate wins and ends both loops; otherwise the
                            // first non-critical candidate found is kept. For example, NonCritical
                            // on C: and Critical on D: gives D:.
                            if (logicalDisk.Alert.Type == "Critical")
                            {
                                mainAlert = logicalDisk.Alert;
                                isCriticalFound = true;
                                break;
                            }
                            else if (mainAlert == null)
                            {
                                mainAlert = logicalDisk.Alert;
                            }
                        }
                    }

                    // The break inside only ends the partition loop, so this one leaves the device
                    // loop too.
                    if (isCriticalFound)
                    {
                        break;
                    }
                }
            }

            return mainAlert;
        }

        public override CustomFlagsEnum GetFlag()
        {
            return CustomFlagsEnum.System_ShowStorageDevices;
        }

        /// <summary>
        /// Uses zero decimals, so "5368709120" gives "5".
        /// </summary>
        public string ConvertToGBs(string size)
        {
            return ConvertToGBs(size, 0);
        }

        /// <summary>
        /// Negative precision is clamped to zero, so the format string is always "F" followed by a
        /// non-negative digit count.
        /// </summary>
        public string ConvertToGBs(string size, int precision)
        {
            if (precision < 0)
            {
                precision = 0;
            }
            // If parsing or formatting throws, the error is reported and the input text is
            // returned unchanged.
            string convertedSize = size;
            try
            {
                decimal provisioningBytes = Convert.ToDecimal(size);
                // Divides by 2^30, so the unit is binary gigabytes: 5368709120 bytes is exactly 5,
                // and "1610612736" with precision 2 gives "1.50", with the decimal separator of
                // the current culture.
                provisioningBytes = provisioningBytes / 1073741824;

                convertedSize = provisioningBytes.ToString("F" + precision.ToString());
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
            }

            return convertedSize;
        }

        public override bool IsValid()
        {
            // Monitoring also needs the AlertHDFreeSpace setting switched on, and the settings are
            // read fresh on each call.
            return base.IsValid() &&
                new SettingsMonitorBusiness(this.DataFactory).GetInformation(true).AlertHDFreeSpace;
        }

        protected override List<StorageDeviceInfo> GetInfo()
        {
            List<StorageDeviceInfo> result = new List<StorageDeviceInfo>();
            string systemDir = Environment.SystemDirectory;
            try
            {
                var disks = this.Data.GetDisks();
                // Sorting on a bool puts non-hotplug disks (false) first, then orders by
                // DiskIndex. Fixed disks therefore come first, and the primary fallback below
                // picks a fixed disk whenever one exists.
                disks = disks.OrderBy(d => d.DeviceHotplug).ThenBy(d => d.DiskIndex).ToList<Disk>();
                foreach (var disk in disks)
                {
                    // Zero-size disks are skipped entirely, so they get no entry and no return
                    // code.
                    if (disk.DiskSize > 0)
                    {
                        string caption = GetCaption(disk);
                        string serialNumber = GetSerialNumber(disk);
                        // DeviceID is the caption, with the serial added after a space when one is
                        // known, e.g. "Vendor Model SN1"; it is the prefix of every partition ID
                        // below.
                        var info = new StorageDeviceInfo
                        {
                            Caption = caption,
                            DeviceID = caption + (string.IsNullOrEmpty(serialNumber) ? "" : " " + serialNumber),
                            FreeSpace = disk.UnallocatedSpace.ToString(),
                            Removable = disk.DeviceHotplug || disk.MediaRemovable,
                            Manufacturer = disk.Vendor,
                            FirmwareRevision = disk.ProductRevision,
                            Model = disk.ProductId,
                            SerialNumber = serialNumber,
                            Size = disk.DiskSize.ToString(),
                            Primary = false,
                            LogicalDisks = new List<LogicalDiskInfo>()
                        };

                        foreach (Partition partition in disk.Partitions)
                        {
                            var logicalDisk = new LogicalDiskInfo();
                            logicalDisk.BootVolume = partition.BootIndicator;
                            // A partition ID adds ":::" and the partition number, e.g. "Vendor
                            // Model SN1:::2".
                            logicalDisk.DeviceID = info.DeviceID + ":::" + partition.PartitionNumber;

                            string specialPartitionDescription = GetSpecialPartitionDescription(partition);
                            bool isSpecialPartition = !string.IsNullOrEmpty(specialPartitionDescription);

                            logicalDisk.Caption = GetCaptionFromLogicalDisk(partition, specialPartitionDescription);
                            // A missing volume, or one with no file system, is reported as RAW
                            // with the partition length as its size; GetAlert skips RAW entries.
                            if (partition.Volume == null || string.IsNullOrEmpty(partition.Volume.FileSystem))
                            {
                                logicalDisk.FileSystem = "RAW";
                                logicalDisk.Size = partition.PartitionLength;
                                if (partition.Volume != null)
                                {
                                    logicalDisk.FreeSpace = (long)partition.Volume.FreeSpace;
                                }
                                else
                                {
                                    logicalDisk.FreeSpace = 0;
                                }
                                logicalDisk.VolumeName = logicalDisk.Caption;
                            }
                            else
                            {
                                logicalDisk.FileSystem = partition.Volume.FileSystem;
                                logicalDisk.FreeSpace = (long)partition.Volume.FreeSpace;
                                logicalDisk.Size = (long)partition.Volume.Capacity;
                                // The label may be null, and GetAlert skips volumes with a null
                                // VolumeName.
                                logicalDisk.VolumeName = partition.Volume.Label;
                                // The disk holding the system directory is marked primary: its
                                // caption is the drive of "C:\Windows\system32", here "C:".
                                if (StringUtil.Equals(systemDir.Split('\\')[0], logicalDisk.Caption))
                                {
                                    info.Primary = true;
                                }
                            }
                            
                            // Removable disks and recognised special partitions get no free-space
                            // alert.
                            if(!info.Removable && !isSpecialPartition)
                            {
                                logicalDisk.Alert = GetAlert(logicalDisk);
                            }
                            info.LogicalDisks.Add(logicalDisk);
                        }
                        // Unallocated space of at least 1 GiB (1073741824 bytes) is listed as a
                        // separate RAW pseudo-partition; smaller gaps are not shown.
                        if (disk.UnallocatedSpace >= 1073741824)
                        {
                            LogicalDiskInfo logicalDiskUnalloc = new LogicalDiskInfo();
                            logicalDiskUnalloc.DeviceID = info.DeviceID + ":::StorageDevices_UnallocatedSpace";
                            logicalDiskUnalloc.Caption = "StorageDevices_UnallocatedSpace";
                            logicalDiskUnalloc.Size = disk.UnallocatedSpace;
                            logicalDiskUnalloc.FreeSpace = disk.UnallocatedSpace;
                            logicalDiskUnalloc.FileSystem = "RAW";
                            info.LogicalDisks.Add(logicalDiskUnalloc);
                        }
                        result.Add(info);
                    }
                    // Runs after each disk over the whole list built so far. Flags are only OR-ed
                    // in, so running it again leaves earlier entries with the same codes.
                    GetReturnCode(result);
                }
            }
            catch (Exception ex)
            {
                // An exception stops processing of the remaining disks, but the devices already
                // added are still returned.
                ErrorHandler.getInstance().Handle(ex);
            }

            if (result.Count > 0)
            {
                // When no volume matched the system drive, the first device in sort order is
                // marked primary.
                if (!result.Any(x => x.Primary))
                {
                    result[0].Primary = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Each missing field sets its own bit, so several flags can combine on one device.
        /// </summary>
        private void GetReturnCode(List<StorageDeviceInfo> storageDevices)
        {
            foreach (StorageDeviceInfo sdInfo in storageDevices)
            {
                if (string.IsNullOrEmpty(sdInfo.Caption))
                {
                    sdInfo.ReturnCode |= StorageDeviceInfo.StorageDeviceInfoReturnCode.UNABLE_TO_READ_CAPTION;
                }
                if (string.IsNullOrEmpty(sdInfo.DeviceID))
                {
                    sdInfo.ReturnCode |= StorageDeviceInfo.StorageDeviceInfoReturnCode.UNABLE_TO_READ_DEVICE_ID;
                }
                if (string.IsNullOrEmpty(sdInfo.FirmwareRevision))
                {
                    sdInfo.ReturnCode |= StorageDeviceInfo.StorageDeviceInfoReturnCode.UNABLE_TO_READ_FIRMWARE_REVISION;
                }
                // FreeSpace holds the disk's unallocated bytes, so a fully partitioned disk reads
                // "0" and also gets this flag.
                if (StringUtil.Equals(sdInfo.FreeSpace, "0"))
                {
                    sdInfo.ReturnCode |= StorageDeviceInfo.StorageDeviceInfoReturnCode.UNABLE_TO_READ_FREE_SPACE;
                }
                if (string.IsNullOrEmpty(sdInfo.Manufacturer))
                {
                    sdInfo.ReturnCode |= StorageDeviceInfo.StorageDeviceInfoReturnCode.UNABLE_TO_READ_MANUFACTURER;
                }
                if (string.IsNullOrEmpty(sdInfo.Model))
                {
                    sdInfo.ReturnCode |= StorageDeviceInfo.StorageDeviceInfoReturnCode.UNABLE_TO_READ_MODEL;
                }
                if (string.IsNullOrEmpty(sdInfo.SerialNumber))
                {
                    sdInfo.ReturnCode |= StorageDeviceInfo.StorageDeviceInfoReturnCode.UNABLE_TO_READ_SERIAL_NUMBER;
                }
                if (StringUtil.Equals(sdInfo.Size, "0"))
                {
                    sdInfo.ReturnCode |= StorageDeviceInfo.StorageDeviceInfoReturnCode.UNABLE_TO_READ_SIZE;
                }
                if(!base.IsValid())
                {
                    sdInfo.ReturnCode |= StorageDeviceInfo.StorageDeviceInfoReturnCode.DISABLED_BY_ADMINISTRATOR;
                }
                // Masking with Int32.MaxValue clears bit 31, which keeps the code non-negative as
                // an int.
                sdInfo.ReturnCode = sdInfo.ReturnCode & (StorageDeviceInfo.StorageDeviceInfoReturnCode)Int32.MaxValue;
            }
        }

        /// <summary>
        /// Joins vendor and product with a space only when both are present; when both are missing
        /// it returns an empty string.
        /// </summary>
        private string GetCaption(Disk disk)
        {
            StringBuilder caption = new StringBuilder();
            if (!string.IsNullOrEmpty(disk.Vendor))
            {
                caption.Append(disk.Vendor);
                if (!string.IsNullOrEmpty(disk.ProductId))
                {
                    caption.Append(" ");
                }
            }
            if (!string.IsNullOrEmpty(disk.ProductId))
            {
                caption.Append(disk.ProductId);
            }

            return caption.ToString();
        }

        private string GetSerialNumber(Disk disk)
        {
            string serialNumber = null;

            // For USB storage paths the serial comes from the device path: the text after
            // "&rev_...#" up to the next & or #, upper-cased. For example,
            // "...&rev_1.00#ab12&0#..." gives "AB12".
            bool isDiskUsb = StringUtil.StartsWith(disk.DevicePath, @"\\?\usbstor");
            if (isDiskUsb)
            {
                Match m1 = Regex.Match(disk.DevicePath, @"&rev_[^&#]*#([^&#]*)");
                if (m1.Success)
                {
                    serialNumber = m1.Groups[1].Value.ToUpper();
                }
            }

            // Otherwise the reported serial is first decoded as hex ASCII. If the result holds
            // anything but letters, digits or hyphens, the raw text is used instead with each pair
            // of adjacent characters swapped.
            if (serialNumber == null)
            {
                if (string.IsNullOrEmpty(disk.SerialNumber))
                {
                    serialNumber = "";
                }
                else
                {
                    serialNumber = InvertAsciiSerialNumberChars(disk.SerialNumber).Trim();

                    if (!IsValidSerialNumber(serialNumber))
                    {
                        serialNumber = InvertSerialNumberChars(disk.SerialNumber).Trim();
                    }
                }
            }

            return serialNumber;
        }

        /// <summary>
        /// The + quantifier needs at least one character, so an empty decode also fails and falls
        /// back to the swap.
        /// </summary>
        private bool IsValidSerialNumber(string serialNumber)
        {
            return Regex.IsMatch(serialNumber, @"^[a-zA-Z0-9-]+$");
        }

        /// <summary>
        /// Swaps each pair of characters: "BADC" gives "ABCD". An odd last character is dropped, so
        /// "BAC" gives "AB".
        /// </summary>
        private string InvertSerialNumberChars(string serialNumber)
        {
            StringBuilder result = new StringBuilder();
            char[] serialNumberChars = serialNumber.ToCharArray();
            for (int i = 0; i <= serialNumberChars.Length - 2; i += 2)
            {
                result.Append(serialNumberChars[i + 1]);
                result.Append(serialNumberChars[i]);
            }
            return result.ToString();
        }

        /// <summary>
        /// Reads four hex digits at a time as two bytes and writes the second byte before the
        /// first, so "4241" gives "AB". Only lowercase a-f count as letters, and any other
        /// character adds 0. A tail shorter than four characters is ignored.
        /// </summary>
        private string InvertAsciiSerialNumberChars(string serialNumber)
        {
            StringBuilder result = new StringBuilder();
            char[] serialNumberChars = serialNumber.ToCharArray();
            for (int i = 0; i <= serialNumberChars.Length - 4; i += 4)
            {
                for (int j = 1; j >= 0; j--)
                {
                    int value = 0;
                    for (int k = 0; k < 2; k++)
                    {
                        value *= 16;
                        switch (serialNumberChars[i + j * 2 + k])
                        {
                            case '0': break;
                            case '1': value += 1; break;
                            case '2': value += 2; break;
                            case '3': value += 3; break;
                            case '4': value += 4; break;
                            case '5': value += 5; break;
                            case '6': value += 6; break;
                            case '7': value += 7; break;
                            case '8': value += 8; break;
                            case '9': value += 9; break;
                            case 'a': value += 10; break;
                            case 'b': value += 11; break;
                            case 'c': value += 12; break;
                            case 'd': value += 13; break;
                            case 'e': value += 14; break;
                            case 'f': value += 15; break;
                            default:
                                break;
                        }
                    }
                    // Zero bytes are skipped, so padding never appears in the serial.
                    if (value > 0)
                    {
                        char charValue = (char)value;
                        result.Append(charValue);
                    }
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Tries these captions in order: a drive letter such as "C:", the volume label, the
        /// special-partition description, and finally the fixed "StorageDevices_UnnamedPartition"
        /// key.
        /// </summary>
        private string GetCaptionFromLogicalDisk(Partition partition, string specialPartitionDescription)
        {
            string caption = "";
            if (partition.Volume != null)
            {
                caption = GetVolumeMainPath(partition.Volume.Paths);
                if (string.IsNullOrEmpty(caption))
                {
                    caption = partition.Volume.Label;
                }
            }

            if (string.IsNullOrEmpty(caption))
            {
                caption = specialPartitionDescription;
            }

            if (string.IsNullOrEmpty(caption))
            {
                caption = "StorageDevices_UnnamedPartition";
            }

            return caption;
        }

        /// <summary>
        /// Partition styles other than MBR and GPT give null, so such a partition is not special
        /// and may get an alert.
        /// </summary>
        private string GetSpecialPartitionDescription(Partition partition)
        {
            string specialPart = null;
            switch (partition.PartitionStyle)
            {
                case PartitionStyle.MBR:
                    specialPart = GetSpecialPartitionDescFromMBR(partition);
                    break;

                case PartitionStyle.GPT:
                    specialPart = GetSpecialPartitionDescFromGPT(partition);
                    break;

                default:    
                    break;
            }
            
            return specialPart;
        }

        private string GetSpecialPartitionDescFromGPT(Partition partition)
        {
            switch (partition.GPTPartitionType)
            {
                case GPTPartitionType.EFISystem:
                    return "EFI_System_Partition";
                
                case GPTPartitionType.BiosBoot:
                    return "BIOS_Boot_Partition";

                case GPTPartitionType.Hibernation:
                    return "Hibernation_Partition";

                case GPTPartitionType.MicrosoftReserved:
                    // Reserved partitions of 200 MiB (209715200 bytes) or more are labelled
                    // ExpressCache; smaller ones are labelled Microsoft reserved.
                    if (partition.PartitionLength >= 200L * 1024 * 1024)
                    {
                        return "ExpressCache_partition";
                    }
                    else
                    {
                        return "Microsoft_Reserved_Partition";
                    }

                case GPTPartitionType.LDMMetadata:
                    return "Logical_Disk_Manager_Metadata_Partition";

                case GPTPartitionType.LDMData:
                    return "Logical_Disk_Manager_Data_Partition";
                
                case GPTPartitionType.MicrosoftRecovery:
                    return "Windows_Recovery_Environment";

                case GPTPartitionType.IBMGeneralParallelFS:
                    return "IBM_General_Parallel_File_System_Partition";

                default:
                    return null;
            }
        }

        private string GetSpecialPartitionDescFromMBR(Partition partition)
        {
            switch (partition.MBRPartitionType)
            {
                case MBRPartitionType.LenovoFactoryRecovery:
                    return "Lenovo_Factory_Recovery_Partition";

                case MBRPartitionType.RescueAndRecovery1:
                case MBRPartitionType.RescueAndRecovery2:
                    return "Rescue_and_Recovery_Partition";

                case MBRPartitionType.HibernatePartition:
                    return "Hibernation_Partition";

                case MBRPartitionType.ExpressCache:
                    return "ExpressCache_Partition";
                    
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only drive-root paths such as "D:\" count, and the trailing backslash is cut to give
        /// "D:". Folder mount paths are ignored, and when there are several roots the last one
        /// wins.
        /// </summary>
        private string GetVolumeMainPath(List<string> paths)
        {
            string volumeMainPath = "";
            if (paths != null && paths.Count > 0)
            {
                foreach (string path in paths)
                {
                    if (Regex.IsMatch(path, @"^[A-Z]:\\$", RegexOptions.IgnoreCase))
                    {
                        volumeMainPath = path.Substring(0, path.Length - 1);
                    }
                }
            }
            return volumeMainPath;
        }

        public Alert GetAlert(LogicalDiskInfo logicalDisk)
        {
            Alert alert = null;

            if (logicalDisk != null && logicalDisk.VolumeName != null
                && !StringUtil.Equals(logicalDisk.VolumeName, StorageDeviceMonitorBusiness.LENOVO_RECOVERY_PARTITION)
                && !StringUtil.Equals(logicalDisk.FileSystem, "RAW"))
            {
                // For example, 10 GB free of 100 GB gives 10.0, which rounds to 10 and is at most
                // 15, so an alert is raised; 10.0 is above 9.5, so it is NonCritical. With 9 GB
                // free it would be Critical.
                double freeSpacePerc =
                   100 * Convert.ToDouble(logicalDisk.FreeSpace) / Convert.ToDouble(logicalDisk.Size);
                // Convert.ToInt32 rounds half to even, so 15.4 becomes 15 and raises an alert,
                // while 15.5 becomes 16 and does not. The Critical test below uses the unrounded
                // value.
                if (Convert.ToInt32(freeSpacePerc) <= StorageDeviceMonitorBusiness.ALMOST_FULL)
                {
                    alert = new Alert();
                    // The Id joins the category, the device ID and the caption, so each volume has
                    // its own Id for GetMainAlert to track.
                    alert.Id = "HDFreeSpace" + logicalDisk.DeviceID + ":::" + logicalDisk.Caption;
                    alert.Title = "AlertHDSpaceTitle";
                    alert.Category = "HDFreeSpace";
                    alert.Module = "hardDriveScreen";
                    alert.Menu = "system";
                    alert.Img = null;
                    alert.ImgToken = "hardDriveAlert";
                    // Holds the device ID and the caption, separated by a comma.
                    alert.TargetPipe = logicalDisk.DeviceID + "," + logicalDisk.Caption;
                    alert.Ignored = false;
                    alert.Visible = true;
                    if (freeSpacePerc <= StorageDeviceMonitorBusiness.FULL)
                    {
                        alert.Description = StorageDeviceMonitorBusiness.ALERT_FULL_HD;
                        alert.Type = "Critical";
                    }
                    else
                    {
                        alert.Description = StorageDeviceMonitorBusiness.ALERT_ALMOST_FULL_HD;
                        alert.Type = "NonCritical";
                    }
                }
            }
            
            return alert;
        }

        /// <summary>
        /// Both thresholds are percentages of free space: 9.5 or less is Critical, and 15 or less
        /// after rounding is NonCritical.
        /// </summary>
        private const double FULL = 9.5;
        private const double ALMOST_FULL = 15;
        private const string ALERT_FULL_HD = "AlertHDSpaceMsg2_Critical";
        private const string ALERT_ALMOST_FULL_HD = "AlertHDSpaceMsg2_NonCritical";
        /// <summary>
        /// Static, so every instance shares it through GetMyLock.
        /// </summary>
        private static object storageLock = new object();
        /// <summary>
        /// Volumes with exactly this name never get a free-space alert.
        /// </summary>
        private const string LENOVO_RECOVERY_PARTITION = "LENOVO_RECOVERY";
    }
}
