/*
 * Builds the list of physical storage devices with their partitions and raises low free-space
 * alerts for them. GetInformation first collects the system volumes. Then, for each device from
 * the data layer, GetLogicalDisks fills its partitions, totals and alerts, and
 * GetLogicalDisksFromSystemVolume attaches system volumes to the device holding the OS drive;
 * devices left without partitions are dropped. Data access errors go to ErrorHandler, and each
 * step returns what it gathered up to that point. CheckForVisibles and GetMainAlert then work on
 * that result to choose which alerts to show.
 */
using Aspect;
using Business.DataAccess;
using Business.DataAccess.Interfaces;
using Entity;
using Entity.Attribute;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business
{
    [LogAspect]
    [CanExecute]
    public class StorageDeviceBusiness : Business<List<StorageDeviceInfo>, IStorageDeviceData>
    {
        /// <summary>
        /// Free-space thresholds in percent: below 10 is Critical, and below 20 is NonCritical.
        /// </summary>
        private const double FULL = 10.0;
        private const double ALMOST_FULL = 20.0;
        private const string REMOVABLE_DISK = "2";
        private const string USB = "USB";
        /// <summary>
        /// Partitions with this volume name never get an alert.
        /// </summary>
        private const string EVRITRA_RECOVERY_PARTITION = "EVRITRA_RECOVERY";
        private const string ALERT_FULL_HD = "AlertHDSpaceMsg2_Critical";
        private const string ALERT_ALMOST_FULL_HD = "AlertHDSpaceMsg2_NonCritical";
        private const string USB_INTERFACE = "USB";
        /// <summary>
        /// Drive part of the system directory: C:\Windows\system32 gives C:. GetLogicalDisks and
        /// GetSystemVolumes use it to spot the OS partition.
        /// </summary>
        private string OS_DEFAULT_CAPTION = Environment.SystemDirectory.Split('\\')[0];

        public StorageDeviceBusiness()
        {
            // Supplies the concrete data source. The other constructor passes an injected one to
            // the base class instead.
            Data = new StorageDeviceData();
        }

        public StorageDeviceBusiness(IStorageDeviceData data)
            : base(data)
        {
        }

        public override CustomFlagsEnum GetFlag()
        {
            return CustomFlagsEnum.System_ShowStorageDevices;
        }

        [CanExecute]
        public override List<StorageDeviceInfo> GetInformation()
        {
            var systemVolumes = GetSystemVolumes();
            return GetStorageDevices(systemVolumes);
        }

        /// <summary>
        /// For each device, marks one alert visible: the first Critical alert among its partitions,
        /// or failing that the first NonCritical one. For partitions D NonCritical and E Critical,
        /// E is chosen and the inner loop stops. Other alerts are left as they are, and
        /// highestAlert is reset before the next device.
        /// </summary>
        public List<StorageDeviceInfo> CheckForVisibles(List<StorageDeviceInfo> list)
        {
            Alert highestAlert = null;
            if (list != null && list.Count > 0)
            {
                foreach (var device in list)
                {
                    if (device.LogicalDisks != null && device.LogicalDisks.Count > 0)
                    {
                        foreach (var disk in device.LogicalDisks)
                        {
                            if (disk.Alert != null)
                            {
                                if (disk.Alert.Type == "Critical")
                                {
                                    highestAlert = disk.Alert;
                                    disk.Alert.Visible = true;
                                    break;
                                }
                                else if (highestAlert == null)
                                {
                                    highestAlert = disk.Alert;
                                }
                            }
                        }

                        if (highestAlert != null)
                        {
                            highestAlert.Visible = true;
                            highestAlert = null;
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// First flags as new every partition alert whose Id is not in the known alerts list. Then
        /// it picks the main alert across all devices, ignoring alerts that match a known alert
        /// with RemindMeType above -1. The first Critical one ends both loops; otherwise the first
        /// NonCritical one met is returned. A null alerts list yields null and sets no flags. Every
        /// device needs a non-null LogicalDisks, which GetStorageDevices ensures by dropping
        /// devices without partitions.
        /// </summary>
        public override Alert GetMainAlert(List<Alert> alerts, List<StorageDeviceInfo> result)
        {
            Alert mainAlert = null;
            bool found = false;

            if (result != null && result.Count > 0)
            {
                foreach (var device in result)
                {
                    foreach (var logicalDisk in device.LogicalDisks)
                    {
                        if (logicalDisk.Alert != null && alerts != null && !alerts.Any(a => StringUtil.Equals(a.Id, logicalDisk.Alert.Id)))
                        {
                            logicalDisk.Alert.IsNewAlert = true;
                        }
                    }
                }

                foreach (var device in result)
                {
                    foreach (var logicalDisk in device.LogicalDisks)
                    {
                        if (logicalDisk.Alert != null && alerts != null &&
                            !alerts.Any(a => a.RemindMeType > -1 && StringUtil.Equals(a.Id, logicalDisk.Alert.Id)))
                        {
                            if (logicalDisk.Alert.Type == "Critical")
                            {
                                mainAlert = logicalDisk.Alert;
                                found = true;
                                break;
                            }
                            else if (mainAlert == null)
                            {
                                mainAlert = logicalDisk.Alert;
                            }
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }
            }

            return mainAlert;
        }

        private List<StorageDeviceInfo> GetStorageDevices(List<SystemVolumeInfo> systemVolumes)
        {
            List<StorageDeviceInfo> list = new List<StorageDeviceInfo>();

            try
            {
                var devices = Data.GetStorageDevice();
                foreach (var diskDrive in devices)
                {
                    // GetLogicalDisks fills in diskDrive itself, so its returned list is not
                    // needed here.
                    GetLogicalDisks(diskDrive);
                    if (systemVolumes.Count > 0 && diskDrive.LogicalDisks != null)
                    {
                        GetLogicalDisksFromSystemVolume(diskDrive, systemVolumes);
                    }

                    // Devices whose partitions could not be read, or that have none, are left out.
                    if (diskDrive.LogicalDisks != null && diskDrive.LogicalDisks.Count > 0)
                        list.Add(diskDrive);
                }
            }
            catch (Exception ex)
            {
                // An exception from the data layer ends the loop, but devices added before it are
                // still returned.
                ErrorHandler.getInstance().Handle(ex);
            }
            return list.ToList();
        }

        /// <summary>
        /// Sums FreeSpace over the partitions, stored as a string, and marks the device Primary if
        /// any partition caption equals the OS drive caption. Removable devices get no alerts. The
        /// device properties are set only after every partition is processed, so an exception
        /// leaves the device unchanged.
        /// </summary>
        private List<LogicalDiskInfo> GetLogicalDisks(StorageDeviceInfo diskDrive)
        {
            var listDisk = new List<LogicalDiskInfo>();
            long freeSpace = 0;
            bool primary = false;

            try
            {
                List<LogicalDiskInfo> logical = Data.GetLogicalDisk(diskDrive);
                foreach (var disk in logical)
                {
                    freeSpace += disk.FreeSpace;
                    if (!diskDrive.Removable)
                    {
                        disk.Alert = GetAlert(disk);
                    }
                    if (StringUtil.Equals(disk.Caption, OS_DEFAULT_CAPTION))
                        primary = true;
                    listDisk.Add(disk);
                }
                diskDrive.LogicalDisks = listDisk.ToList();
                diskDrive.Primary = primary;
                diskDrive.FreeSpace = freeSpace.ToString();
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
            }
            return listDisk.ToList();
        }

        /// <summary>
        /// Returns only volumes whose SystemVolume text equals True, each tagged with the OS drive
        /// caption in CaptionToCompareDisk. GetLogicalDisksFromSystemVolume uses that tag to attach
        /// them to the OS device. On an error, the volumes found so far are returned.
        /// </summary>
        private List<SystemVolumeInfo> GetSystemVolumes()
        {
            var listSystemVolumes = new List<SystemVolumeInfo>();
            var listVolumes = new List<SystemVolumeInfo>();

            try
            {
                foreach (var disk in Data.GetVolumes())
                {
                    listVolumes.Add(disk);
                    if (StringUtil.Equals(disk.SystemVolume, "True"))
                    {
                        listSystemVolumes.Add(disk);
                    }
                }

                if (listSystemVolumes.Count > 0)
                {
                    foreach (var volume in listSystemVolumes)
                    {
                        volume.CaptionToCompareDisk = (OS_DEFAULT_CAPTION);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
            }

            return listSystemVolumes;
        }

        public Alert GetAlert(LogicalDiskInfo logicalDisk)
        {
            Alert alert = null;
            if (logicalDisk != null && logicalDisk.VolumeName != null && !StringUtil.Equals(logicalDisk.VolumeName, EVRITRA_RECOVERY_PARTITION))
            {
                // Worked example: 15 GB free of 100 GB gives 15 percent, a NonCritical alert; 8 GB
                // gives 8 percent, Critical; 25 GB gives no alert. A size of zero makes the double
                // division infinity or NaN, both fail the comparisons, and no alert is raised.
                double percentage = 100.0 * Convert.ToDouble(logicalDisk.FreeSpace) / Convert.ToDouble(logicalDisk.Size);

                if (percentage < ALMOST_FULL)
                {
                    alert = new Alert();
                    // The Id depends only on device id and caption, so the same disk yields the
                    // same Id each time. GetMainAlert matches this Id against known alerts.
                    alert.Id = "HDFreeSpace" + logicalDisk.Dsk_DeviceID + logicalDisk.Caption;
                    alert.Title = "AlertHDSpaceTitle";
                    alert.Category = "HDFreeSpace";
                    alert.Module = "hardDriveScreen";
                    alert.Menu = "system";
                    alert.Img = null;
                    alert.ImgToken = "hardDriveAlert";

                    // Carries the device id and caption joined by a comma.
                    alert.TargetPipe = logicalDisk.Dsk_DeviceID + "," + logicalDisk.Caption;
                    alert.Ignored = false;
                    alert.Visible = true;

                    if (percentage < FULL)
                    {
                        alert.Description = ALERT_FULL_HD;
                        alert.Type = "Critical";
                    }
                    else
                    {
                        alert.Description = ALERT_ALMOST_FULL_HD;
                        alert.Type = "NonCritical";
                    }
                }
            }
            return alert;
        }

        /// <summary>
        /// Returns the caption of the first other volume on the same device with the same drive
        /// type, or the given caption when none matches.
        /// </summary>
        private string GetCaptionFromSameDeviceVolume(string caption, string deviceId, List<SystemVolumeInfo> lstVolumes, string driveType)
        {
            foreach (var volume in lstVolumes)
            {
                var volCaption = volume.Caption;
                if (volCaption != caption && IsSameDevice(volume.DeviceID, deviceId) && StringUtil.Equals(driveType, volume.DriveType))
                {
                    return volume.Caption;
                }
            }
            return caption;
        }

        /// <summary>
        /// A system volume is added when no existing partition caption occurs inside the volume's
        /// caption, and some partition caption occurs inside CaptionToCompareDisk. With OS drive
        /// C:, a device holding partition C: receives each system volume whose caption contains
        /// none of its partition captions.
        /// </summary>
        private void GetLogicalDisksFromSystemVolume(StorageDeviceInfo disk, List<SystemVolumeInfo> systemVolumes)
        {
            foreach (var volume in systemVolumes)
            {
                if (!disk.LogicalDisks.Any(p => volume.Caption.Contains(p.Caption)))
                {
                    if (disk.LogicalDisks.Any(p => volume.CaptionToCompareDisk.Contains(p.Caption)))
                    {
                        disk.LogicalDisks.Add(SystemVolumeToLogicalDisk(volume));
                    }
                }
            }
        }

        /// <summary>
        /// Copies only caption, file system and boot flag, so FreeSpace and Size keep their
        /// defaults and no alert is attached. The caption comes from the volume label. BootVolume
        /// text that bool.TryParse cannot read becomes false.
        /// </summary>
        private LogicalDiskInfo SystemVolumeToLogicalDisk(SystemVolumeInfo volume)
        {
            var logicalDisk = new LogicalDiskInfo();
            logicalDisk.Caption = volume.Label;
            logicalDisk.FileSystem = volume.FileSystem;
            bool isBootable = false;
            bool.TryParse(volume.BootVolume, out isBootable);
            logicalDisk.BootVolume = isBootable;
            return logicalDisk;
        }

        /// <summary>
        /// Compares the fifth '-'-separated segment of two device ids. Ids with fewer than five
        /// segments raise IndexOutOfRangeException, which is caught and treated as not the same
        /// device. The Split calls are outside the try, so null ids throw.
        /// </summary>
        private bool IsSameDevice(string deviceId1, string deviceId2)
        {
            string[] deviceIdArray1 = deviceId1.Split(new char[] { '-' });
            string[] deviceIdArray2 = deviceId2.Split(new char[] { '-' });
            try
            {
                return StringUtil.Equals(deviceIdArray1[4], deviceIdArray2[4]);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
