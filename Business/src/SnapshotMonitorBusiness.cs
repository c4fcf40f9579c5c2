/*
 * Keeps a JSON baseline of the machine's hardware and software and compares the live system
 * against it. When the baseline file in the new directory cannot be read, a legacy baseline is
 * moved over if there is one; otherwise every area is collected once as base values and written.
 * Later reads parse the stored baseline and collect the same areas again as current values on the
 * same entries. LoadSnapshotInfo runs nine loaders in a fixed order. Each loader matches live
 * devices to stored entries by an id key, adds entries for unmatched devices, and returns status
 * flags that are ORed into one ReturnCode on the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Entity;
using Entity.Snapshot;
using DataInterface;

namespace Business
{
    /// <summary>
    /// Every instance uses the same two static directory paths and hands the base class the same
    /// static lock object, so separate instances always work on the same baseline files.
    /// </summary>
    [Entity.Attribute.CanExecute]
    [Aspect.LogAspect]
    public class SnapshotMonitorBusiness : MonitorAPIBusiness<SnapshotInfo, ISnapshotData>
    {

        /// <summary>
        /// Legacy baseline location: this class only reads and deletes here and never writes to it.
        /// </summary>
        private static string SNAPSHOT_BASELINE_OLD_DIR = Path.Combine(Util.ProgramDataLSCPath, "Snapshot");
        /// <summary>
        /// Current baseline location. WriteBaselineFile creates this directory if it is missing
        /// before each write. Both paths are computed once, when the type is first used.
        /// </summary>
        private static string SNAPSHOT_BASELINE_NEW_DIR = Path.Combine(Util.AppDataPath, @"LSC\Local Store\Snapshot");

        // store object to lock
        private static object snapshotLock = new object();

        /// <summary>
        /// Data must be set here because every baseline read, write and delete in this class goes
        /// through it. The memory and storage loaders also pass this instance's DataFactory to the
        /// helpers they create.
        /// </summary>
        public SnapshotMonitorBusiness(IDataFactory dataFactory)
            : base(dataFactory)
        {
            this.Data = dataFactory.GetSnapshotData();
        }

        public override CustomFlagsEnum GetFlag()
        {
            return CustomFlagsEnum.Checkup_ShowSnapshot;
        }

        /// <summary>
        /// Returns a baseline for the new directory and prefers a migrated legacy one. A fresh
        /// baseline is taken only when no legacy baseline exists: it is stamped with the current
        /// date, collected in init mode so that every value lands as a base value, and then
        /// written. A legacy file that fails to parse throws out of this method, because
        /// GetBaselineFromOldLocation rethrows.
        /// </summary>
        public SnapshotInfo InitBaselineFile()
        {
            SnapshotInfo snapshotInfo = GetBaselineFromOldLocation();
            
            if (snapshotInfo == null)
            {
                snapshotInfo = new SnapshotInfo();
                // The date is formatted once at creation and saved with the file. LoadSnapshotInfo
                // never touches DateOfCreation, so on later loads it still marks when the baseline
                // was taken.
                snapshotInfo.DateOfCreation = Util.GetFormattedDate(DateTime.Now);
                // Init mode must run before the write so that the file holds base values. Any
                // collection still null on the new object is created inside LoadSnapshotInfo
                // before the loaders use it.
                LoadSnapshotInfo(snapshotInfo, true);
                // A write failure is handled inside WriteBaselineFile, so the fresh snapshot is
                // still returned even when nothing reached disk. The next read then finds no file
                // and takes a baseline again.
                WriteBaselineFile(snapshotInfo);
            }

            return snapshotInfo;
        }

        /// <summary>
        /// Moves the legacy baseline into the new directory and returns it. Returns null when the
        /// legacy file is absent or empty. The legacy file stays until the new directory holds the
        /// baseline; one that does not parse is deleted, as nothing can read it.
        /// </summary>
        private SnapshotInfo GetBaselineFromOldLocation()
        {
            SnapshotInfo snapshotInfo = null;
            string jsonString = Data.ReadBaselineFile(SNAPSHOT_BASELINE_OLD_DIR);
            // Both null and empty count as no legacy baseline here. GetInfo treats only null as
            // missing.
            if (!string.IsNullOrEmpty(jsonString))
            {
                try
                {
                    snapshotInfo = JsonUtil.FromJson<SnapshotInfo>(jsonString);
                }
                catch (Exception)
                {
                    // The rethrow passes the parse error on to InitBaselineFile and its caller.
                    // This call therefore returns no baseline, and no fresh one is taken in the
                    // same call.
                    Data.DeleteBaselineFile(SNAPSHOT_BASELINE_OLD_DIR);
                    throw;
                }
                // The legacy snapshot is written exactly as parsed, with no current values loaded,
                // so the new file holds the legacy contents unchanged.
                WriteBaselineFile(snapshotInfo);
                // The file is read back instead of trusting the write because WriteBaselineFile
                // swallows its own errors. A failed write therefore leaves the new directory
                // without a baseline, and the legacy file is kept for the next attempt.
                if (Data.ReadBaselineFile(SNAPSHOT_BASELINE_NEW_DIR) != null)
                {
                    Data.DeleteBaselineFile(SNAPSHOT_BASELINE_OLD_DIR);
                }
            }
            return snapshotInfo;
        }

        /// <summary>
        /// The lock object is static, so every instance of this class returns the same object.
        /// </summary>
        protected override object GetMyLock()
        {
            return snapshotLock;
        }

        /// <summary>
        /// The stored baseline is deleted first, so any later read of the new directory finds no
        /// file, and GetInfo or CheckBaseLineExists then builds a fresh baseline through
        /// InitBaselineFile.
        /// </summary>
        public SnapshotInfo GetInfoResetBaseline()
        {
            Data.DeleteBaselineFile(SNAPSHOT_BASELINE_NEW_DIR);
            return GetInformation(true);
        }

        /// <summary>
        /// Produces the snapshot. A null read leads to InitBaselineFile. Otherwise the stored
        /// baseline is parsed and loaded in compare mode: its base values stay as saved and the
        /// live values are filled in as current values. The file is not rewritten on this path, so
        /// current values exist only in the returned object.
        /// </summary>
        protected override SnapshotInfo GetInfo()
        {
            SnapshotInfo snapshotInfo = null;
            // The read runs through ErrorHandler's TryExecute wrapper. Only a null result leads to
            // building a baseline; any other string, even an empty one, goes to the parser below.
            string jsonString = ErrorHandler.getInstance().TryExecute<string>(() => Data.ReadBaselineFile(SNAPSHOT_BASELINE_NEW_DIR));

            if (jsonString == null)
            {
                snapshotInfo = InitBaselineFile();
            }
            else
            {
                // A parse failure is not caught in this method and passes to its caller.
                snapshotInfo = JsonUtil.FromJson<SnapshotInfo>(jsonString);
                LoadSnapshotInfo(snapshotInfo, false);
            }

            return snapshotInfo;
        }

        /// <summary>
        /// Makes sure a baseline file exists, without loading or returning it. When a file is
        /// already stored, the method only reads it. A baseline built here is discarded, because
        /// only its side effect of writing the file is needed.
        /// </summary>
        public void CheckBaseLineExists()
        {
            string jsonString = ErrorHandler.getInstance().TryExecute<string>(() => Data.ReadBaselineFile(SNAPSHOT_BASELINE_NEW_DIR));

            if (jsonString == null)
            {
                InitBaselineFile();
            }
        }

        /// <summary>
        /// Runs every loader against one snapshot. With isInitFile true, live values are written as
        /// base values; with false, they are written as current values beside the stored base
        /// values. Any area left null, by a new object or by the parsed JSON, is created first.
        /// Each loader iterates and appends to its area, so a null area would make it throw and
        /// report that area as unreadable.
        /// </summary>
        private void LoadSnapshotInfo(SnapshotInfo snapshotInfo, bool isInitFile)
        {
            if (snapshotInfo.HardDrives == null)
            {
                snapshotInfo.HardDrives = new List<SnapshotHardDriveInfo>();
            }
            if (snapshotInfo.Programs == null)
            {
                snapshotInfo.Programs = new List<SnapshotDeviceInfo>();
            }
            if (snapshotInfo.VideoCards == null)
            {
                snapshotInfo.VideoCards = new List<SnapshotDeviceInfo>();
            }
            if (snapshotInfo.Processors == null)
            {
                snapshotInfo.Processors = new List<SnapshotDeviceInfo>();
            }
            if (snapshotInfo.Memory == null)
            {
                snapshotInfo.Memory = new SnapshotMemoryInfo();
            }
            if (snapshotInfo.Motherboard == null)
            {
                snapshotInfo.Motherboard = new List<SnapshotDeviceInfo>();
            }
            if (snapshotInfo.Network == null)
            {
                snapshotInfo.Network = new List<SnapshotDeviceInfo>();
            }
            if (snapshotInfo.SoundCards == null)
            {
                snapshotInfo.SoundCards = new List<SnapshotDeviceInfo>();
            }
            if (snapshotInfo.StartupPrograms == null)
            {
                snapshotInfo.StartupPrograms = new List<SnapshotDeviceInfo>();
            }

            // Flags are combined with OR, so a flag already present in a stored ReturnCode is
            // never cleared by a later successful load. Only INVALID is removed below.
            snapshotInfo.ReturnCode |= LoadStorageInfo(snapshotInfo.HardDrives, isInitFile);
            // Each loader starts from a zero code and only adds bits for its own area. A failed
            // processor read, for example, adds UNABLE_TO_READ_PROCESSORS and leaves every other
            // area's bits unchanged, so the order of these calls does not change the combined
            // result.
            snapshotInfo.ReturnCode |= LoadInstalledProgramsInfo(snapshotInfo.Programs, isInitFile);
            snapshotInfo.ReturnCode |= LoadVideocardInfo(snapshotInfo.VideoCards, isInitFile);
            snapshotInfo.ReturnCode |= LoadProcessorInfo(snapshotInfo.Processors, isInitFile);
            snapshotInfo.ReturnCode |= LoadMemoryInfo(snapshotInfo.Memory, isInitFile);
            snapshotInfo.ReturnCode |= LoadMotherboardInfo(snapshotInfo.Motherboard, isInitFile);
            snapshotInfo.ReturnCode |= LoadNetworkInfo(snapshotInfo.Network, isInitFile);
            snapshotInfo.ReturnCode |= LoadSoundcardInfo(snapshotInfo.SoundCards, isInitFile);
            snapshotInfo.ReturnCode |= LoadStartupProgramsInfo(snapshotInfo.StartupPrograms, isInitFile);

            // DISABLED_BY_ADMINISTRATOR is added only after every loader has run, so the data is
            // still collected and returned when IsValid is false.
            if (!IsValid())
            {
                // The administrator flag is added beside any loader flags and does not replace
                // them.
                snapshotInfo.ReturnCode |= SnapshotInfo.SnapshotInfoReturnCode.DISABLED_BY_ADMINISTRATOR;
            }
            // This is done last, so the INVALID bit is always removed, whatever the stored
            // file or any loader set.
            snapshotInfo.ReturnCode &= ~SnapshotInfo.SnapshotInfoReturnCode.INVALID;
        }

        /// <summary>
        /// Serializes the whole snapshot and saves it to the new directory. Creating the directory
        /// happens outside the try, so a failure there propagates to the caller. Serialization and
        /// write failures are handled and swallowed, so a caller that needs the outcome must read
        /// the file back, as GetBaselineFromOldLocation does.
        /// </summary>
        private void WriteBaselineFile(SnapshotInfo snapshotInfo)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(SNAPSHOT_BASELINE_NEW_DIR);
            if (!dirInfo.Exists)
            {
                dirInfo.Create();
            }
            try
            {
                string jsonString = JsonUtil.ToJson(snapshotInfo);
                Data.WriteBaselineFile(jsonString, SNAPSHOT_BASELINE_NEW_DIR);
            }
            catch (Exception exception)
            {
                // Handled errors do not reach the caller, so InitBaselineFile still returns its
                // snapshot after a failed write.
                ErrorHandler.getInstance().Handle(exception);
            }
        }

        /// <summary>
        /// Matches live CPUs to stored entries by DeviceID alone. The UNABLE test counts the
        /// snapshot list, which still holds baseline entries. Example: with one stored CPU and a
        /// ProcessorBusiness call that throws, the count is 1, so the result is
        /// INVALID_PROCESSORS_DATA, not UNABLE_TO_READ_PROCESSORS.
        /// </summary>
        private SnapshotInfo.SnapshotInfoReturnCode LoadProcessorInfo(List<SnapshotDeviceInfo> snapshotDevicesInfo, bool isInitFile)
        {
            bool isAllSuccessful = true;
            SnapshotInfo.SnapshotInfoReturnCode returnCode = 0;
            try
            {
                 // The CPU list is fetched before the stored entries are cleared. If the fetch
                 // throws, the clear is skipped and the stored entries are left as parsed.
                 List<CPUInfo> processorsList = new ProcessorBusiness().GetInformation();
                 snapshotDevicesInfo.ForEach(p => p.ClearCurrentValues());

                 foreach (var cpu in processorsList )
                 {
                     try
                     {
                         // Two CPUs reporting the same DeviceID are both written to one entry, the
                         // later one last.
                         SnapshotDeviceInfo snapshotDeviceInfo = snapshotDevicesInfo.FirstOrDefault(d => StringUtil.Equals(d.DeviceId, cpu.DeviceID));
                         if (snapshotDeviceInfo == null)
                         {
                             snapshotDeviceInfo = new SnapshotDeviceInfo();
                             snapshotDeviceInfo.DeviceId = cpu.DeviceID;
                             // The type name is set only on new entries; the match above does not
                             // check it.
                             snapshotDeviceInfo.DeviceTypeName = "SystemInfoProcessors";
                             snapshotDevicesInfo.Add(snapshotDeviceInfo);
                         }
                         if (isInitFile)
                         {
                             snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Processor_Manufacturer", cpu.Manufacturer);
                             snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Processor_Cores", cpu.Core);
                             snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Processor_Name", cpu.Name);
                         }
                         else
                         {
                             snapshotDeviceInfo.SetPropertyValue("Snapshot_Processor_Manufacturer", cpu.Manufacturer);
                             snapshotDeviceInfo.SetPropertyValue("Snapshot_Processor_Cores", cpu.Core);
                             snapshotDeviceInfo.SetPropertyValue("Snapshot_Processor_Name", cpu.Name);
                         }
                     }
                     catch (Exception e)
                     {
                         ErrorHandler.getInstance().Handle(e);
                         isAllSuccessful = false;
                     }
                 }
               
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
                isAllSuccessful = false;
            }
            if (snapshotDevicesInfo == null || snapshotDevicesInfo.Count <= 0)
            {
                returnCode |= SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ_PROCESSORS;
            }
            else if (!isAllSuccessful)
            {
                returnCode |= SnapshotInfo.SnapshotInfoReturnCode.INVALID_PROCESSORS_DATA;
            }
            return returnCode;
        }

        /// <summary>
        /// Records total machine memory on the memory object itself and one entry per physical
        /// module in PhysicalMemories. Total memory is cleared and set before the module loop, so
        /// it is recorded even when a module fails.
        /// </summary>
        private SnapshotInfo.SnapshotInfoReturnCode LoadMemoryInfo(SnapshotMemoryInfo snapshotMemoryInfo, bool isInitFile)
        {
            bool isAllSuccessful = true;
            SnapshotInfo.SnapshotInfoReturnCode returnCode = 0;
            try
            {
                // A new MemoryMonitorBusiness is created on each call and given this instance's
                // DataFactory.
                MemoryInfo memoInfo = new MemoryMonitorBusiness(DataFactory).GetInformation();
                snapshotMemoryInfo.ClearCurrentValues();
                // The type name is reassigned on every load, so a stored memory object without one
                // gains it.
                snapshotMemoryInfo.DeviceTypeName = "SystemInfoMemory";
                if (isInitFile)
                {
                    // Byte counts are cast to decimal and passed through
                    // Util.ConvertBytesToAppropriateUnit, so the baseline stores converted values,
                    // not raw byte counts.
                    snapshotMemoryInfo.SetPropertyBaseValue("Snapshot_Memory_TotalMemory", Util.ConvertBytesToAppropriateUnit((decimal)memoInfo.totalMachineMemory));
                }
                else
                {
                    snapshotMemoryInfo.SetPropertyValue("Snapshot_Memory_TotalMemory", Util.ConvertBytesToAppropriateUnit((decimal)memoInfo.totalMachineMemory));
                }

                // PhysicalMemories may be null on a stored memory object, and stays null when no
                // module is read; it is checked here and at the count below.
                if (snapshotMemoryInfo.PhysicalMemories != null)
                {
                    snapshotMemoryInfo.PhysicalMemories.ForEach(m => m.ClearCurrentValues());
                }

                // If lstPhysicalMemories is null, this foreach throws into the outer catch after
                // total memory has already been set.
                foreach (PhysicalMemoryInfo physMem in memoInfo.lstPhysicalMemories)
                {
                    try
                    {
                        // The module key joins the locator and bank label with no separator: "A"
                        // and "B" give "AB". Two modules whose parts join to the same text share
                        // one entry.
                        string key = physMem.DeviceLocator + physMem.BankLabel;
                        SnapshotDeviceInfo snapshotDeviceInfo = snapshotMemoryInfo.GetPhysicalMemory(key);

                        if (snapshotDeviceInfo == null)
                        {
                            snapshotDeviceInfo = new SnapshotDeviceInfo();
                            snapshotDeviceInfo.DeviceId = key;
                            snapshotDeviceInfo.DeviceTypeName = "MemoryHeader";
                            snapshotMemoryInfo.PhysicalMemories.Add(snapshotDeviceInfo);
                        }
                        if (isInitFile)
                        {
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Memory_Manufacturer", physMem.Manufacturer);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Memory_SerialNumber", physMem.SerialNumber);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Memory_SlotSize", Util.ConvertBytesToAppropriateUnit((decimal)physMem.Capacity));
                        }
                        else
                        {
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Memory_Manufacturer", physMem.Manufacturer);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Memory_SerialNumber", physMem.SerialNumber);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Memory_SlotSize", Util.ConvertBytesToAppropriateUnit((decimal)physMem.Capacity));
                        }
                    }
                    catch(Exception e)
                    {
                        ErrorHandler.getInstance().Handle(e);
                        isAllSuccessful = false;
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
                isAllSuccessful = false;
            }

            // Only modules count toward UNABLE_TO_READ_MEMORY. A total memory value alone still
            // reports the area as empty.
            if (snapshotMemoryInfo == null || snapshotMemoryInfo.PhysicalMemories == null || snapshotMemoryInfo.PhysicalMemories.Count <= 0)
            {
                returnCode |= SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ_MEMORY;
            }
            else if (!isAllSuccessful)
            {
                returnCode |= SnapshotInfo.SnapshotInfoReturnCode.INVALID_MEMORY_DATA;
            }
            return returnCode;
        }

        /// <summary>
        /// Unlike the other loaders, this one keeps no success flag. Failures for a single drive or
        /// partition are handled and leave no status bit. INVALID_HARDDRIVES_DATA comes only from
        /// the ReturnCode on the devices that the storage helper reports.
        /// </summary>
        private SnapshotInfo.SnapshotInfoReturnCode LoadStorageInfo(List<SnapshotHardDriveInfo> storageInfoList, bool isInitFile)
        {
            SnapshotInfo.SnapshotInfoReturnCode returnCode = 0;
            List<StorageDeviceInfo> availableDeviceInfoList = null;
            try
            {
                // Stored drives are cleared before the fetch. If the fetch then throws, they stay
                // cleared, and because availableDeviceInfoList is still null the result is
                // UNABLE_TO_READ_HARDDRIVES.
                storageInfoList.ForEach(s => s.ClearCurrentValues());
                StorageDeviceMonitorBusiness storageDeviceBusiness = new StorageDeviceMonitorBusiness(DataFactory);
                // The result is held in a variable declared outside the try, so the final test can
                // tell a failed fetch, still null, from a fetch that returned no devices.
                availableDeviceInfoList = storageDeviceBusiness.GetInformation();
                // Removable devices are skipped, so they never enter the baseline as drives.
                foreach (StorageDeviceInfo storageDeviceInfo in availableDeviceInfoList.Where(s => !s.Removable))
                {
                    try
                    {
                        // A drive matches only when it has the SystemInfoHD type name and the same
                        // DeviceID.
                        SnapshotHardDriveInfo snapshotDeviceInfo = storageInfoList.FirstOrDefault(d => StringUtil.Equals(d.DeviceTypeName, "SystemInfoHD") && StringUtil.Equals(d.DeviceId, storageDeviceInfo.DeviceID));
                        if (snapshotDeviceInfo == null)
                        {
                            snapshotDeviceInfo = new SnapshotHardDriveInfo();
                            snapshotDeviceInfo.DeviceId = storageDeviceInfo.DeviceID;
                            snapshotDeviceInfo.DeviceTypeName = "SystemInfoHD";
                            storageInfoList.Add(snapshotDeviceInfo);
                        }
                        // Partitions can be null on a drive parsed from JSON or just created, and
                        // the partition loop below appends to this list.
                        if (snapshotDeviceInfo.Partitions == null)
                        {
                            snapshotDeviceInfo.Partitions = new List<SnapshotDeviceInfo>();
                        }
                        if (isInitFile)
                        {
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_HardDrive_Name", storageDeviceInfo.Caption);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_HardDrive_Capacity", Util.ConvertBytesToAppropriateUnit(storageDeviceInfo.Size));
                        }
                        else
                        {
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_HardDrive_Name", storageDeviceInfo.Caption);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_HardDrive_Capacity", Util.ConvertBytesToAppropriateUnit(storageDeviceInfo.Size));
                        }
                        // Partitions are cleared after the drive values are set and before the
                        // logical disks are walked. A partition missing from this read therefore
                        // gets no fresh current values.
                        snapshotDeviceInfo.Partitions.ForEach(p => p.ClearCurrentValues());

                        SnapshotDeviceInfo snapshotPartitionInfo = null;
                        foreach (LogicalDiskInfo logicalDisk in storageDeviceInfo.LogicalDisks)
                        {
                            try
                            {
                                // A partition matches only with the PARTITION type name and the
                                // logical disk's DeviceID, searched within its own drive.
                                snapshotPartitionInfo = snapshotDeviceInfo.Partitions.FirstOrDefault(p => StringUtil.Equals(p.DeviceTypeName, "PARTITION") && StringUtil.Equals(p.DeviceId, logicalDisk.DeviceID));
                                if (snapshotPartitionInfo == null)
                                {
                                    snapshotPartitionInfo = new SnapshotDeviceInfo();
                                    snapshotPartitionInfo.DeviceId = logicalDisk.DeviceID;
                                    snapshotPartitionInfo.DeviceTypeName = "PARTITION";
                                    snapshotDeviceInfo.Partitions.Add(snapshotPartitionInfo);
                                }
                                if (isInitFile)
                                {
                                    snapshotPartitionInfo.SetPropertyBaseValue("Snapshot_HardDrive_Name", logicalDisk.Caption);
                                    snapshotPartitionInfo.SetPropertyBaseValue("Snapshot_HardDrive_Capacity", Util.ConvertBytesToAppropriateUnit((decimal)logicalDisk.Size));
                                    // Free space is skipped for RAW file systems, so such a
                                    // partition has no free-space value in this mode; its name and
                                    // capacity are still set.
                                    if (!StringUtil.Equals(logicalDisk.FileSystem, "RAW"))
                                    {
                                        snapshotPartitionInfo.SetPropertyBaseValue("Snapshot_HardDrive_VolumeFreeSpace", Util.ConvertBytesToAppropriateUnit((decimal)logicalDisk.FreeSpace));
                                    }
                                }
                                else
                                {
                                    snapshotPartitionInfo.SetPropertyValue("Snapshot_HardDrive_Name", logicalDisk.Caption);
                                    snapshotPartitionInfo.SetPropertyValue("Snapshot_HardDrive_Capacity", Util.ConvertBytesToAppropriateUnit((decimal)logicalDisk.Size));
                                    if (!StringUtil.Equals(logicalDisk.FileSystem, "RAW"))
                                    {
                                        snapshotPartitionInfo.SetPropertyValue("Snapshot_HardDrive_VolumeFreeSpace", Util.ConvertBytesToAppropriateUnit((decimal)logicalDisk.FreeSpace));
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // A failure on one partition is handled here, and the loop moves
                                // on to the next logical disk.
                                ErrorHandler.getInstance().Handle(e);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.getInstance().Handle(e);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
            }
            // Empty is judged on the devices reported this time, including removable ones, and not
            // on the baseline list. An empty report flags UNABLE_TO_READ_HARDDRIVES even when the
            // baseline holds drives.
            if (availableDeviceInfoList == null || availableDeviceInfoList.Count <= 0)
            {
                returnCode |= SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ_HARDDRIVES;
            }
            else if (availableDeviceInfoList.Any(d => ((int)d.ReturnCode & int.MinValue) == int.MinValue))
            {
                returnCode |= SnapshotInfo.SnapshotInfoReturnCode.INVALID_HARDDRIVES_DATA;
            }
            return returnCode;
        }

        /// <summary>
        /// Keys boards on SerialNumber and also requires the type name to match. Every field comes
        /// from the dictionary indexer, so a board missing a key throws KeyNotFoundException inside
        /// the per-board try. That board's values stop at the failing key, and the area reports
        /// INVALID_MOTHERBOARD_DATA when the list is not empty.
        /// </summary>
        private SnapshotInfo.SnapshotInfoReturnCode LoadMotherboardInfo(List<SnapshotDeviceInfo> motherboards, bool isInitFile)
        {
            bool isAllSuccessful = true;
            SnapshotInfo.SnapshotInfoReturnCode returnCode = 0;
            try
            {
                motherboards.ForEach(m => m.ClearCurrentValues());
                List<Dictionary<string, string>> motherboardLists = SystemInfo.Motherboard.GetMotherboard();

                foreach (Dictionary<string, string> motherboard in motherboardLists)
                {
                    try
                    {
                        // Two boards with the same serial number resolve to one entry, either
                        // found in the baseline or created earlier in this loop, and both write to
                        // it.
                        SnapshotDeviceInfo snapshotDeviceInfo = motherboards.FirstOrDefault(d => StringUtil.Equals("SystemInfoMotherboard", d.DeviceTypeName) && StringUtil.Equals(d.DeviceId, motherboard["SerialNumber"]));

                        if (snapshotDeviceInfo == null)
                        {
                            snapshotDeviceInfo = new SnapshotDeviceInfo();
                            snapshotDeviceInfo.DeviceId = motherboard["SerialNumber"];
                            snapshotDeviceInfo.DeviceTypeName = "SystemInfoMotherboard";
                            motherboards.Add(snapshotDeviceInfo);
                        }

                        if (isInitFile)
                        {
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Motherboard_Manufacturer", motherboard["Manufacturer"]);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Motherboard_Version", motherboard["SMVersion"]);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Motherboard_Product", motherboard["Product"]);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Motherboard_SerialNumber", motherboard["SerialNumber"]);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Motherboard_BIOSVersion", motherboard["BIOSVersion"]);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Motherboard_BIOSReleaseDate", motherboard["ReleaseDate"]);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Motherboard_BIOSVendor", motherboard["Vendor"]);
                        }
                        else
                        {
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Motherboard_Manufacturer", motherboard["Manufacturer"]);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Motherboard_Version", motherboard["SMVersion"]);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Motherboard_Product", motherboard["Product"]);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Motherboard_SerialNumber", motherboard["SerialNumber"]);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Motherboard_BIOSVersion", motherboard["BIOSVersion"]);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Motherboard_BIOSReleaseDate", motherboard["ReleaseDate"]);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Motherboard_BIOSVendor", motherboard["Vendor"]);
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.getInstance().Handle(e);
                        isAllSuccessful=false;
                    }
                }

            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
                isAllSuccessful = false;
            }
            if (motherboards == null || motherboards.Count <= 0)
            {
                returnCode |= SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ_MOTHERBOARD;
            }
            else if (!isAllSuccessful)
            {
                returnCode |= SnapshotInfo.SnapshotInfoReturnCode.INVALID_MOTHERBOARD_DATA;
            }
            return returnCode;
        }

        /// <summary>
        /// A card's key joins its Name and PNPDeviceID with a bar: "A" and "B" give "A|B". If
        /// either part changes, the card no longer matches its stored entry and is added as a new
        /// one. The old entry is left with its current values cleared.
        /// </summary>
        private SnapshotInfo.SnapshotInfoReturnCode LoadVideocardInfo(List<SnapshotDeviceInfo>videoCardList,  bool isInitFile)
        {
            bool isAllSuccessful = true;
            SnapshotInfo.SnapshotInfoReturnCode returnCode = 0;
            try
            {
                // Stored cards are cleared before the fetch, so a failing fetch leaves every
                // stored card cleared and adds INVALID or UNABLE by the count of stored entries.
                videoCardList.ForEach(v => v.ClearCurrentValues());
                List<Dictionary<string, string>> videoCards = SystemInfo.VideoCard.GetVideoCard();

                foreach (Dictionary<string, string> videocard in videoCards)
                {
                    try
                    {
                        SnapshotDeviceInfo snapshotDeviceInfo = videoCardList.FirstOrDefault(d => StringUtil.Equals(d.DeviceTypeName, "SystemInfoVideoCard") && StringUtil.Equals(d.DeviceId, videocard["Name"] + "|" + videocard["PNPDeviceID"]));
                        if (snapshotDeviceInfo == null)
                        {
                            snapshotDeviceInfo = new SnapshotDeviceInfo();
                            snapshotDeviceInfo.DeviceId = videocard["Name"] + "|" + videocard["PNPDeviceID"];
                            snapshotDeviceInfo.DeviceTypeName = "SystemInfoVideoCard";
                            videoCardList.Add(snapshotDeviceInfo);
                        }
                        else
                        {
                            snapshotDeviceInfo.ClearCurrentValues();
                        }
                        if (isInitFile)
                        {
                            // The displayed name comes from VideoCardName, not from the Name used
                            // in the key.
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Videocard_Name", videocard["VideoCardName"]);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Videocard_CardMemory", videocard["VideoCardMemory"]);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Videocard_DriverVersion", videocard["DriverVersionOnly"]);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Videocard_Provider", videocard["DriverProvider"]);
                        }
                        else
                        {
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Videocard_Name", videocard["VideoCardName"]);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Videocard_CardMemory", videocard["VideoCardMemory"]);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Videocard_DriverVersion", videocard["DriverVersionOnly"]);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Videocard_Provider", videocard["DriverProvider"]);
                        } 
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.getInstance().Handle(e);
                        isAllSuccessful = false;
                    }
                }

            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
                isAllSuccessful = false;
            }
            if (videoCardList == null || videoCardList.Count <= 0)
            {
                returnCode |= SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ_VIDEO_CARDS;
            }
            else if(!isAllSuccessful)
            {
                returnCode |= SnapshotInfo.SnapshotInfoReturnCode.INVALID_VIDEO_CARDS_DATA;
            }
            return returnCode;
        }

        /// <summary>
        /// Keys sound cards on DeviceID, with a check on the SystemInfoSoundCard type name. The
        /// final test looks only for a null list, so an empty list, as when no card is read and the
        /// baseline holds none, adds no UNABLE bit.
        /// </summary>
        private SnapshotInfo.SnapshotInfoReturnCode LoadSoundcardInfo(List<SnapshotDeviceInfo> snapshotDevicesInfo, bool isInitFile)
        {
            bool isAllSuccessful = true;
            SnapshotInfo.SnapshotInfoReturnCode returnCode = 0;
            try
            {
                // The fetch comes before the clear. If the fetch throws, the stored entries keep
                // their values and only INVALID_SOUND_CARDS_DATA is added.
                List<Dictionary<string, string>> soundCardList = SystemInfo.SoundCard.GetSoundCard();
                snapshotDevicesInfo.ForEach(s => s.ClearCurrentValues());
                
                foreach (Dictionary<string, string> soudcard in soundCardList)
                {
                    try
                    {
                        SnapshotDeviceInfo snapshotDeviceInfo = snapshotDevicesInfo.FirstOrDefault(d => StringUtil.Equals(d.DeviceTypeName, "SystemInfoSoundCard") && StringUtil.Equals(d.DeviceId, soudcard["DeviceID"]));
                        if (snapshotDeviceInfo == null)
                        {
                            snapshotDeviceInfo = new SnapshotDeviceInfo();
                            snapshotDeviceInfo.DeviceId = soudcard["DeviceID"];
                            snapshotDeviceInfo.DeviceTypeName = "SystemInfoSoundCard";
                            snapshotDevicesInfo.Add(snapshotDeviceInfo);
                        }
                        else
                        {
                            snapshotDeviceInfo.ClearCurrentValues();
                        }
                        if (isInitFile)
                        {
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Soundcard_Name", soudcard["Name"]);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Soundcard_DriverProvider", soudcard["DriverProvider"]);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Soundcard_DriverVersion", soudcard["DriverVersion"]);
                        }
                        else
                        {
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Soundcard_Name", soudcard["Name"]);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Soundcard_DriverProvider", soudcard["DriverProvider"]);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Soundcard_DriverVersion", soudcard["DriverVersion"]);
                        }
                    }
                    catch(Exception e)
                    {
                        ErrorHandler.getInstance().Handle(e);
                        isAllSuccessful = false;
                    }
                }

            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
                isAllSuccessful = false;
            }
            if (snapshotDevicesInfo == null)
            {
                returnCode |= SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ_SOUND_CARDS;
            }
            else if (!isAllSuccessful)
            {
                returnCode |= SnapshotInfo.SnapshotInfoReturnCode.INVALID_SOUND_CARDS_DATA;
            }

            return returnCode;
        }

        /// <summary>
        /// Keys adapters on DeviceName and matches on that id alone, without checking the type
        /// name. Two adapters with the same name therefore share one entry.
        /// </summary>
        private SnapshotInfo.SnapshotInfoReturnCode LoadNetworkInfo(List<SnapshotDeviceInfo> snapshotDevicesInfo, bool isInitFile)
        {
            List<InternetConnection> connections = null;
            bool isAllSuccessful = true;
            SnapshotInfo.SnapshotInfoReturnCode returnCode = 0;
            try
            {
                // If the helper returns null, the Where below throws inside the try. No adapter is
                // then read, and the area reports INVALID or UNABLE by the count of stored
                // entries.
                connections = new InternetConnectionBusiness().GetInternetConnections();
                //remove empty connection element
                connections = connections.Where(d => !string.IsNullOrEmpty(d.DeviceName) && !string.IsNullOrEmpty(d.DriverProvider)
                    && !string.IsNullOrEmpty(d.DriverVersion)).ToList();
                
                // Clearing happens after filtering. An adapter dropped by the filter, such as one
                // with no driver version, keeps its stored entry with current values cleared, just
                // like a device absent from the read.
                snapshotDevicesInfo.ForEach(n => n.ClearCurrentValues());

                foreach (var adapter in connections)
                {
                    try
                    {
                        SnapshotDeviceInfo snapshotDeviceInfo = snapshotDevicesInfo.FirstOrDefault(d => StringUtil.Equals(d.DeviceId, adapter.DeviceName));
                        if (snapshotDeviceInfo == null)
                        {
                            snapshotDeviceInfo = new SnapshotDeviceInfo();
                            snapshotDeviceInfo.DeviceId = adapter.DeviceName;
                            snapshotDeviceInfo.DeviceTypeName = "SystemInfoNetworkCard";
                            snapshotDevicesInfo.Add(snapshotDeviceInfo);
                        }
                        else
                        {
                            snapshotDeviceInfo.ClearCurrentValues();
                        }
                        if (isInitFile)
                        {
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Networkcard_Name", adapter.DeviceName);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Networkcard_DriverProvider", adapter.DriverProvider);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_Networkcard_DriverVersion", adapter.DriverVersion);
                        }
                        else
                        {
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Networkcard_Name", adapter.DeviceName);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Networkcard_DriverProvider", adapter.DriverProvider);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_Networkcard_DriverVersion", adapter.DriverVersion);
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.getInstance().Handle(e);
                        isAllSuccessful = false;
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
                isAllSuccessful = false;
            }
            if (snapshotDevicesInfo == null || snapshotDevicesInfo.Count <= 0)
            {
                returnCode |= SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ_NETWORK;
            }
            else if (!isAllSuccessful)
            {
                returnCode |= SnapshotInfo.SnapshotInfoReturnCode.INVALID_NETWORK_DATA;
            }
            return returnCode;
        }

        /// <summary>
        /// Reads installed software from the registry through a static helper, sorts it by name,
        /// and keys entries on the name with a type check. The sort fixes the order in which new
        /// entries are appended, so programs missing from the baseline land at the end in name
        /// order. Programs sharing one name collapse into a single entry, written once per match.
        /// </summary>
        private SnapshotInfo.SnapshotInfoReturnCode LoadInstalledProgramsInfo(List<SnapshotDeviceInfo> programsList, bool isInitFile)
        {
            bool isAllSuccessful = true;
            SnapshotInfo.SnapshotInfoReturnCode returnCode = 0;
            try
            {
                programsList.ForEach(p => p.ClearCurrentValues());                 
                // The sort is deferred until the foreach starts. That is still inside the outer
                // try, so a failure there is handled with the rest and adds INVALID or UNABLE by
                // the stored count.
                IEnumerable<SoftwareChange> softwares = ConfHistorySoftwareChangeBusiness.GetCurrentSoftwareFromRegistry().OrderBy(s => s.Name);
                foreach (SoftwareChange softwareInfo in softwares)
                {
                    try
                    {         
                        SnapshotDeviceInfo snapshotDeviceInfo = programsList.FirstOrDefault(d => StringUtil.Equals("SystemInfoInstalledPrograms", d.DeviceTypeName) && StringUtil.Equals(d.DeviceId, softwareInfo.Name));
                        if (snapshotDeviceInfo == null)
                        {
                            snapshotDeviceInfo = new SnapshotDeviceInfo();
                            snapshotDeviceInfo.DeviceTypeName = "SystemInfoInstalledPrograms";
                            snapshotDeviceInfo.DeviceId = softwareInfo.Name;
                            programsList.Add(snapshotDeviceInfo);
                        }
                        if (isInitFile)
                        {
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_InstalledPrograms_Name", softwareInfo.Name);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_InstalledPrograms_Publisher", softwareInfo.Publisher);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_InstalledPrograms_Version", softwareInfo.Version);
                        }
                        else
                        {
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_InstalledPrograms_Name", softwareInfo.Name);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_InstalledPrograms_Publisher", softwareInfo.Publisher);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_InstalledPrograms_Version", softwareInfo.Version);
                        }
                    }
                    catch(Exception e)
                    {
                        ErrorHandler.getInstance().Handle(e);
                        isAllSuccessful=false;
                    }
                }

            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
                isAllSuccessful = false;
            }

            if (programsList == null || programsList.Count <= 0)
            {
                returnCode |= SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ_PROGRAMS;
            }
            else if (!isAllSuccessful)
            {
                returnCode |= SnapshotInfo.SnapshotInfoReturnCode.INVALID_PROGRAMS_DATA;
            }
            return returnCode;
        }

        /// <summary>
        /// Keys startup entries on the Command text, matching by id alone, and records the caption
        /// as the name. ToList forces the caption sort at once inside the try. Any entry without a
        /// Caption key throws there, so the clear is skipped, no entry is read, and with stored
        /// entries present the area reports INVALID_STARTUP_PROGRAMS_DATA.
        /// </summary>
        private SnapshotInfo.SnapshotInfoReturnCode LoadStartupProgramsInfo(List<SnapshotDeviceInfo> snapshotDevicesInfo, bool isInitFile)
        {
            bool isAllSuccessful = true;
            SnapshotInfo.SnapshotInfoReturnCode returnCode = 0;
            try
            {
                List<Dictionary<string, string>> startupPrograms = SystemInfo.StartupPrograms.GetStartupProgramsFromRegistry().OrderBy(s => s["Caption"]).ToList<Dictionary<string, string>>();

                snapshotDevicesInfo.ForEach(p => p.ClearCurrentValues());

                foreach (Dictionary<string, string> program in startupPrograms)
                {
                    try
                    {
                        // Two startup entries with the same command share one stored entry even
                        // when their captions differ; the caption that comes later in sort order
                        // is written last.
                        SnapshotDeviceInfo snapshotDeviceInfo = snapshotDevicesInfo.FirstOrDefault(d => StringUtil.Equals(d.DeviceId, program["Command"]));
                        if (snapshotDeviceInfo == null)
                        {
                            snapshotDeviceInfo = new SnapshotDeviceInfo();
                            snapshotDeviceInfo.DeviceId = program["Command"];
                            snapshotDeviceInfo.DeviceTypeName = "SystemInfoStartupPrograms";
                            snapshotDevicesInfo.Add(snapshotDeviceInfo);
                        }
                        else
                        {
                            snapshotDeviceInfo.ClearCurrentValues();
                        }
                        if (isInitFile)
                        {
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_StartupPrograms_Name", program["Caption"]);
                            snapshotDeviceInfo.SetPropertyBaseValue("Snapshot_StartupPrograms_Path", program["Command"]);
                        }
                        else
                        {
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_StartupPrograms_Name", program["Caption"]);
                            snapshotDeviceInfo.SetPropertyValue("Snapshot_StartupPrograms_Path", program["Command"]);
                        }
                    }
                    catch(Exception e)
                    {
                        ErrorHandler.getInstance().Handle(e);
                        isAllSuccessful = false;
                    }
                }

            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
                isAllSuccessful = false;
            }
            // As with sound cards, only null raises UNABLE_TO_READ_STARTUP_PROGRAMS. An empty list does
            // not.
            if (snapshotDevicesInfo == null)
            {
                returnCode |= SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ_STARTUP_PROGRAMS;
            }
            else if (!isAllSuccessful)
            {
                returnCode |= SnapshotInfo.SnapshotInfoReturnCode.INVALID_STARTUP_PROGRAMS_DATA;
            }
            return returnCode;
        }
        
    }
}
