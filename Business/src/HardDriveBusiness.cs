/*
 * Builds row lists of string dictionaries with three kinds of data: every logical disk with its
 * partition and disk indexes, the bytes used on local fixed disks, and the local disk with the
 * most free space. GetLogicalDisks reads the logical-disk-to-partition links and the partitions
 * once. It then joins each logical disk to them in memory by finding quoted DeviceIDs inside WMI
 * object paths. The two space methods share GetLocalDisks, which filters Win32_LogicalDisk on
 * DriveType. Every public method catches its own exceptions, passes them to ErrorHandler and
 * returns an ERRO row instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Aspect;

namespace Business
{
    /// <summary>
    /// Reads the logical disks and the partitions they sit on. Each method returns rows ending
    /// with a "DIV" entry, or one row holding "ERRO" when WMI fails.
    /// </summary>
    [LogAspect]
    public static class HardDriveBusiness
    {
        private const string WMI_ROOT_PATH = "root\\CIMV2";
        /// <summary>
        /// The value compared against DriveType in the WQL filter of GetLocalDisks; only logical
        /// disks of this type count in the two space methods.
        /// </summary>
        private const string LOCAL_DISK = "3";
        private const string ERRO = "ERRO";
        /// <summary>
        /// Used as both key and value of the entry added after the other fields of each successful
        /// row.
        /// </summary>
        private const string DIV = "DIV";

        /// <summary>
        /// One row per logical disk with the index of its partition and of the disk holding that
        /// partition. Size and FreeSpace are raw bytes. A logical disk on no partition (network or
        /// optical drive) gets empty indexes.
        /// </summary>
        public static List<Dictionary<string, string>> GetLogicalDisks()
        {
            var list = new List<Dictionary<string, string>>();
            // Declared outside the try so the catch blocks have a dictionary to work with.
            var properties = new Dictionary<string, string>();
            try
            {
                // Both helper lists are built once before the loop, so each logical disk is joined
                // in memory rather than through another WMI query; a failure in either one lands
                // in the catch below.
                List<Dictionary<string, string>> relations = GetLogicalDiskPartitionRelation();
                List<Dictionary<string, string>> partitions = GetPartitions();

                var searcher = new ManagementObjectSearcher(WMI_ROOT_PATH, "SELECT * FROM Win32_LogicalDisk");
                foreach (ManagementObject logicalDisk in searcher.Get())
                {
                    // A new dictionary for each logical disk, so rows never share fields.
                    properties = new Dictionary<string, string>();
                    string deviceId = Util.GetValue(logicalDisk["DeviceID"]);

                    // The association holds WMI object paths, so the quoted IDs are matched as
                    // substrings of those paths.
                    Dictionary<string, string> relation = relations.FirstOrDefault(r => r["LogicalDisk"].Contains("\"" + deviceId + "\""));
                    // The join runs in two steps: first the link whose LogicalDisk path holds the
                    // quoted ID, then the first partition whose quoted DeviceID appears in that
                    // link's Partition path; a missing link skips the partition search.
                    Dictionary<string, string> partition = relation == null ? null : partitions.FirstOrDefault(p => relation["Partition"].Contains("\"" + p["DeviceID"] + "\""));

                    // With no link or no matching partition, both indexes are empty strings rather
                    // than missing keys.
                    properties["Part_Index"] = partition == null ? "" : partition["Index"];
                    properties["Dsk_Index"] = partition == null ? "" : partition["DiskIndex"];
                    properties["Size"] = Util.GetValue(logicalDisk["Size"]);
                    properties["FreeSpace"] = Util.GetValue(logicalDisk["FreeSpace"]);
                    properties["Caption"] = Util.GetValue(logicalDisk["Caption"]);
                    properties["VolumeSerialNumber"] = Util.GetValue(logicalDisk["VolumeSerialNumber"]);
                    properties["FileSystem"] = Util.GetValue(logicalDisk["FileSystem"]);
                    properties[DIV] = DIV;
                    list.Add(properties);
                }
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                // A fresh dictionary, so the error row holds only ERRO and none of the fields of
                // the disk that was being read; rows already added stay in the list ahead of it.
                properties = new Dictionary<string, string>();
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// One row: the bytes used on all local fixed disks together (Size minus FreeSpace).
        /// </summary>
        public static List<Dictionary<string, string>> GetTotalUsedSpace()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                // The sum is kept in a long. For example, a disk of 500,000,000,000 bytes with
                // 200,000,000,000 free and another of 100,000,000,000 with 40,000,000,000 free
                // give 360,000,000,000.
                long usedSpace = 0;
                foreach (ManagementObject logicalDisk in GetLocalDisks())
                {
                    // Convert.ToInt64 turns a null property into 0; a value it cannot convert
                    // throws and ends in the catch.
                    usedSpace += Convert.ToInt64(logicalDisk["Size"]) - Convert.ToInt64(logicalDisk["FreeSpace"]);
                }
                // With no local disk the row still exists and holds "0".
                properties.Add("TotalUsedSpace", usedSpace.ToString());
                properties.Add(DIV, DIV);
                list.Add(properties);
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                // A failure in the query or in the loop happens before any entry is added, so this
                // reused dictionary holds only ERRO.
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// One row for the local fixed disk with the most free bytes; on a tie the first listed
        /// wins. No row when there is no local fixed disk.
        /// </summary>
        public static List<Dictionary<string, string>> GetLogicalMoreFreeSpace()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                // Stays null until the first disk, which is always taken; after that a disk
                // replaces it only when it has strictly more free bytes.
                ManagementObject moreFreeSpace = null;
                foreach (ManagementObject logicalDisk in GetLocalDisks())
                {
                    if (moreFreeSpace == null || Convert.ToInt64(logicalDisk["FreeSpace"]) > Convert.ToInt64(moreFreeSpace["FreeSpace"]))
                    {
                        moreFreeSpace = logicalDisk;
                    }
                }
                if (moreFreeSpace != null)
                {
                    properties.Add("Caption", Util.GetValue(moreFreeSpace["Caption"]));
                    properties.Add("FreeSpace", Util.GetValue(moreFreeSpace["FreeSpace"]));
                    properties.Add("Size", Util.GetValue(moreFreeSpace["Size"]));
                    properties.Add(DIV, DIV);
                    list.Add(properties);
                }
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Runs a new WQL query on each call and returns the collection; each of the two space
        /// methods calls it once.
        /// </summary>
        private static ManagementObjectCollection GetLocalDisks()
        {
            var searcher = new ManagementObjectSearcher(WMI_ROOT_PATH, "SELECT * FROM Win32_LogicalDisk WHERE DriveType = " + LOCAL_DISK);
            return searcher.Get();
        }

        /// <summary>
        /// Rows keep the raw object paths, Partition from Antecedent and LogicalDisk from
        /// Dependent, which GetLogicalDisks later searches by substring.
        /// </summary>
        private static List<Dictionary<string, string>> GetLogicalDiskPartitionRelation()
        {
            var list = new List<Dictionary<string, string>>();
            var searcher = new ManagementObjectSearcher(WMI_ROOT_PATH, "SELECT Antecedent, Dependent FROM Win32_LogicalDiskToPartition");
            foreach (ManagementObject objeto in searcher.Get())
            {
                var properties = new Dictionary<string, string>();
                properties["Partition"] = Util.GetValue(objeto["Antecedent"]);
                properties["LogicalDisk"] = Util.GetValue(objeto["Dependent"]);
                list.Add(properties);
            }
            return list;
        }

        /// <summary>
        /// Keeps only DeviceID, Index and DiskIndex, the fields GetLogicalDisks needs for its join
        /// and its output.
        /// </summary>
        private static List<Dictionary<string, string>> GetPartitions()
        {
            var list = new List<Dictionary<string, string>>();
            var searcher = new ManagementObjectSearcher(WMI_ROOT_PATH, "SELECT * FROM Win32_DiskPartition");
            foreach (ManagementObject objeto in searcher.Get())
            {
                var properties = new Dictionary<string, string>();
                properties["DeviceID"] = Util.GetValue(objeto["DeviceID"]);
                properties["Index"] = Util.GetValue(objeto["Index"]);
                properties["DiskIndex"] = Util.GetValue(objeto["DiskIndex"]);
                list.Add(properties);
            }
            return list;
        }
    }
}
