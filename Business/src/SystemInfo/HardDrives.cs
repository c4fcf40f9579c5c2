/*
 * Builds one string dictionary for each non-boot partition from Win32_DiskPartition, each closed
 * by a "DIV" entry. When a partition's DiskIndex differs from the previous row's, that row also
 * gets the physical disk fields from Win32_DiskDrive, including SMART counters from
 * MSStorageDriver_ATAPISmartData. Later consecutive partitions of the same disk get only volume
 * fields. Drive letter, file system and space figures come from matching the partition and disk
 * indexes against HardDriveBusiness.GetLogicalDisks. Exceptions go to ErrorHandler, and
 * GetHardDrive then returns the rows finished so far.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Linq;

namespace Business.SystemInfo
{
    /// <summary>
    /// Classe HardDrivesBusiness
    /// </summary>
    public class HardDrives
    {

        /// <summary>
        /// Obtém informações do HD
        /// </summary>
        /// <returns></returns>
        public static List<Dictionary<String, String>> GetHardDrive()
        {
            List<Dictionary<String, String>> list = new List<Dictionary<string, string>>();
            long sizeHardDrive = 0L;
            // Partitions flagged as boot partitions are excluded, so their volumes never appear in
            // the result.
            String requestWMI = "SELECT * FROM Win32_DiskPartition WHERE BootPartition = 'False' ";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", requestWMI);
            // Holds the DiskIndex of the previous row. It starts as "", so the first partition
            // always triggers the disk lookup.
            String diskIndex = "";

            try
            {
                ManagementObjectCollection collection = searcher.Get();
                foreach (ManagementObject info in collection)
                {
                    Dictionary<String, String> properties = new Dictionary<string, string>();
                    // Compares only with the previous row, so disk fields are attached once per
                    // run of consecutive partitions with the same DiskIndex. If rows of different
                    // disks alternate, the fields are added again at each switch.
                    if (!StringUtil.Equals(diskIndex, Util.GetValue(info["DiskIndex"])))
                    {
                        diskIndex = Util.GetValue(info["DiskIndex"]);
                        GetInformationHD(sizeHardDrive, properties, diskIndex);
                    }
                    String partitionIndex = Util.GetValue(info["Index"]);

                    // Both indexes are parsed as integers. A non-numeric value throws and jumps to
                    // the catch, dropping the current row and every later one.
                    GetInformationPartitions(list, sizeHardDrive, properties, int.Parse(partitionIndex), int.Parse(diskIndex));



                    properties["DIV"] = "DIV";
                    // The row is added only after both lookups finish, so an exception between
                    // them leaves it out.
                    list.Add(properties);
                    info.Dispose();


                }
                collection.Dispose();
                searcher.Dispose();
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
            }
            return list;
        }

        private static void GetInformationPartitions(List<Dictionary<String, String>> list, double sizeHardDrive, Dictionary<String, String> properties, int index, int disk_index)
        {

            // The logical disk list is fetched again for every partition row.
            List<Dictionary<String, String>> logicalDisks = HardDriveBusiness.GetLogicalDisks();
            foreach (Dictionary<String, String> item in logicalDisks)
            {
                // Both indexes must match, because a partition index alone repeats across disks.
                // They are compared as decimal text.
                if (StringUtil.Equals(item["Part_Index"], index.ToString()) && StringUtil.Equals(item["Dsk_Index"], disk_index.ToString()))
                {
                    // Size and FreeSpace must parse as decimals, or the exception reaches
                    // GetHardDrive's catch.
                    decimal sizePartition = decimal.Parse(item["Size"]);
                    decimal freeSpacePartition = decimal.Parse(item["FreeSpace"]);
                    decimal spaceUsed = sizePartition - freeSpacePartition;
                    // A zero-size volume adds no fields. A partition with no matching logical disk
                    // also gets none, so its row can hold only disk fields and "DIV". A 100 GB
                    // volume with 40 GB free reports 60 GB used, after unit conversion.
                    if (sizePartition > 0)
                    {

                        properties["DriveLetter"] = Util.GetValue(item["Caption"]);
                        properties["VolumeSerialNumber"] = Util.GetValue(item["VolumeSerialNumber"]);
                        properties["FileSystem"] = Util.GetValue(item["FileSystem"]);
                        properties["VolumeCapacity"] = Util.ConvertBytesToAppropriateUnit(sizePartition);
                        properties["VolumeFreeSpace"] = Util.ConvertBytesToAppropriateUnit(freeSpacePartition);
                        properties["VolumeUsedSpace"] = Util.ConvertBytesToAppropriateUnit(spaceUsed);
                        // If several logical disks match, the last one with a positive size
                        // overwrites the others.
                        properties["FirstDisk"] = "OK";
                    }

                }
            }




        }

        private static void GetInformationHD(long sizeHardDrive, Dictionary<String, String> properties, String diskIndex)
        {

            // Only drives whose InterfaceType is IDE match, so a disk reporting any other
            // interface adds no disk fields to its row. The index is inserted as quoted text.
            String query = "SELECT * FROM Win32_DiskDrive WHERE InterfaceType='IDE' and Index = '" + diskIndex + "'";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query);
            try
            {


                ManagementObjectCollection collection = searcher.Get();

                foreach (ManagementObject info in collection)
                {
                    properties["Identification"] = Util.GetValue(info["Caption"]);
                    properties["Type"] = Util.GetValue(info["InterfaceType"]);
                    properties["Vendor"] = Util.GetValue(info["Manufacturer"]);
                    properties["ModelNumber"] = Util.GetValue(info["Model"]);
                    properties["SerialNumber"] = Util.GetValue(info["SerialNumber"]);
                    properties["FirmwareRevision"] = Util.GetValue(info["FirmwareRevision"]);
                    // Size is shown twice: once through Util's unit conversion, and below as a
                    // whole number of decimal gigabytes.
                    properties["Size"] = Util.ConvertBytesToAppropriateUnit((decimal)Util.GetValueFloat(info["Size"]));
                    decimal sizeBytes = decimal.Parse(Util.GetValue(info["Size"]));
                    // Divides by 1000 three times, so 500107862016 bytes gives 500.107862016. The
                    // "n0" format rounds that to "500", so MarketedSize is "500GB". For 1000 GB or
                    // more, "n0" adds the current culture's group separator.
                    decimal GB = sizeBytes / 1000 / 1000 / 1000;
                    string GBS = GB.ToString("n0");
                    properties["MarketedSize"] = GBS + "GB";
                    properties["CacheSize"] = Util.GetValue(string.Empty);
                    properties["PhysicalSectorSize"] = Util.GetValue(string.Empty);
                    properties["LogicalSectorSize"] = Util.GetValue(string.Empty);
                    properties["LogicalSectorCount"] = Util.GetValue(string.Empty);
                    properties["SupportedStandards"] = Util.GetValue(string.Empty);
                    properties["SupportedTransports"] = Util.GetValue(string.Empty);
                    properties["NegotiatedSignalingSpeed"] = Util.GetValue(string.Empty);
                    properties["FormFactor"] = Util.GetValue(string.Empty);
                    properties["RotationRate"] = Util.GetValue(string.Empty);
                    // Reads the SMART record of this drive.
                    GetTemperatureInformation(properties, Util.GetValue(info["PNPDeviceID"]));
                    // These fields are set only after the SMART read returns. An exception in that
                    // read that is not a ManagementException skips them and lands in this method's
                    // catch.
                    properties["Status"] = Util.GetValue(string.Empty);
                    properties["MasterPasswordCapability"] = Util.GetValue(string.Empty);
                    properties["EraseTime"] = Util.GetValue(string.Empty);
                    properties["ExcessivePasswordAttempts"] = Util.GetValue(string.Empty);
                    info.Dispose();
                }
                collection.Dispose();
                searcher.Dispose();
            }
            catch (Exception e)
            {
                // Errors go to ErrorHandler and are not rethrown, so GetHardDrive still keeps the
                // row with the fields set before the failure.
                ErrorHandler.getInstance().Handle(e);
            }
        }

        /// <summary>
        /// Fills temperature and SMART counters from the drive's ATAPI SMART record, whose instance
        /// name is the drive's PNP device id followed by "_0". A "NOT
        /// SUPPORTED" WMI error blanks every field, while other WMI errors are stored under "ERRO".
        /// </summary>
        private static void GetTemperatureInformation(Dictionary<String, String> properties, String pnpDeviceId)
        {
            try
            {
                // The id plus "_0" goes through Util.WqlString before being placed inside single
                // quotes.
                String query = " SELECT * FROM MSStorageDriver_ATAPISmartData WHERE InstanceName = '" + Util.WqlString(pnpDeviceId + "_0") + "'";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\WMI", query);

                ManagementObjectCollection collection = searcher.Get();

                // Only the first matching record is read, because the loop ends with a break. With
                // no match, none of the temperature or SMART keys are set.
                foreach (ManagementObject info in collection)
                {

                    // Fixed offsets 199 and 202 are read from this array, so a shorter array
                    // throws IndexOutOfRangeException. That exception is not caught here and
                    // reaches GetInformationHD's catch.
                    byte[] vendor_specific = (byte[])info["VendorSpecific"];
                    String temp = vendor_specific[199].ToString();
                    String maximumTemp = vendor_specific[202].ToString();

                    // Parses the same bytes; its Attributes list is searched below by
                    // SmartAttributeType.
                    var smartdata = new SmartData(vendor_specific);

                    properties["Temperature"] = temp;
                    properties["MaximumTemperaturePowerCycle"] = maximumTemp;
                    // These keys are always blank on this path, so the success path and the "NOT
                    // SUPPORTED" path produce the same 19 keys.
                    properties["MaximumTemperatureLifetime"] = "";
                    properties["MinimumTemperaturePowerCycle"] = "";
                    properties["MinimumTemperatureLifetime"] = "";
                    properties["MaximumRecommended"] = "";
                    properties["MaximumTemperatureLimit"] = "";
                    properties["MinimumRecommended"] = "";
                    properties["MinimumTemperatureLimit"] = "";
                    // Every counter below follows this pattern: a type that is present writes its
                    // Value byte as decimal text, and an absent type writes "". Single throws
                    // InvalidOperationException if the list holds the same type twice, which also
                    // leaves this method.
                    if (smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.PowerCycleCount).Count() > 0)
                    {
                        properties["PowerCycles"] = smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.PowerCycleCount).Single().Value.ToString();
                    }
                    else
                    {

                        properties["PowerCycles"] = string.Empty;
                    }
                    if (smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.PowerOnHoursPOH).Count() > 0)
                    {
                        properties["PowerOnHours"] = smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.PowerOnHoursPOH).Single().Value.ToString();
                    }
                    else
                        properties["PowerOnHours"] = string.Empty;

                    if (smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.LoadCycleCount).Count() > 0)
                    {
                        properties["LoadCycleCount"] = smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.LoadCycleCount).Single().Value.ToString();
                    }
                    else
                        properties["LoadCycleCount"] = string.Empty;

                    if (smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.ReallocationEventCount).Count() > 0)
                    {
                        properties["Reallocations"] = smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.ReallocationEventCount).Single().Value.ToString();
                    }
                    else
                        properties["Reallocations"] = string.Empty;

                    if (smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.ReallocatedSectorsCount).Count() > 0)
                    {
                        // The ReallocatedSectorsCount attribute fills the PendingReallocationCount
                        // key.
                        properties["PendingReallocationCount"] = smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.ReallocatedSectorsCount).Single().Value.ToString();
                    }
                    else
                        properties["PendingReallocationCount"] = string.Empty;

                    if (smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.UncorrectableSectorCount).Count() > 0)
                    {
                        properties["OfflineScanUncorrectableErrors"] = smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.UncorrectableSectorCount).Single().Value.ToString();
                    }
                    else
                        properties["OfflineScanUncorrectableErrors"] = string.Empty;

                    if (smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.UltraDMACRCErrorCount).Count() > 0)
                    {
                        properties["UltraDMACRCErrors"] = smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.UltraDMACRCErrorCount).Single().Value.ToString();
                    }
                    else
                        properties["UltraDMACRCErrors"] = string.Empty;
                    if (smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.AirflowTemperatureWDC).Count() > 0)
                    {
                        // The raw bytes follow the worst value in VendorData: raw byte 0 is the
                        // current temperature, 2 the lowest and 3 the highest, as at offsets 199
                        // and 202 above.
                        properties["SMARTMaximumTemperatureLifetime"] = smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.AirflowTemperatureWDC).Single().VendorData[4].ToString();
                    }
                    else
                        properties["SMARTMaximumTemperatureLifetime"] = string.Empty;

                    // The same AirflowTemperatureWDC attribute supplies both lifetime extremes,
                    // from VendorData[4] above and VendorData[3] here.
                    if (smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.AirflowTemperatureWDC).Count() > 0)
                    {
                        properties["SMARTMinimumTemperatureLifetime"] = smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.AirflowTemperatureWDC).Single().VendorData[3].ToString();
                    }
                    else
                        properties["SMARTMinimumTemperatureLifetime"] = string.Empty;

                    if (smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.StartStopCount).Count() > 0)
                    {
                        properties["StartStopCount"] = smartdata.Attributes.Where(a => a.AttributeType == SmartAttributeType.StartStopCount).Single().Value.ToString();
                    }
                    else
                        properties["StartStopCount"] = string.Empty;

                    info.Dispose();
                    break;
                }
                collection.Dispose();
                searcher.Dispose();
            }
            catch (ManagementException ex)
            {
                // The message is trimmed before the comparison, so surrounding whitespace in the
                // WMI message does not matter.
                if (StringUtil.Equals(ex.Message.Trim(), "NOT SUPPORTED"))
                {
                    properties["Temperature"] = "";
                    properties["MaximumTemperaturePowerCycle"] = "";
                    properties["MaximumTemperatureLifetime"] = "";
                    properties["MinimumTemperaturePowerCycle"] = "";
                    properties["MinimumTemperatureLifetime"] = "";
                    properties["MaximumRecommended"] = "";
                    properties["MaximumTemperatureLimit"] = "";
                    properties["MinimumRecommended"] = "";
                    properties["MinimumTemperatureLimit"] = "";
                    properties["PowerCycles"] = "";
                    properties["PowerOnHours"] = "";
                    properties["LoadCycleCount"] = "";
                    properties["Reallocations"] = "";
                    properties["PendingReallocationCount"] = "";
                    properties["OfflineScanUncorrectableErrors"] = "";
                    properties["UltraDMACRCErrors"] = "";
                    properties["SMARTMaximumTemperatureLifetime"] = "";
                    properties["SMARTMinimumTemperatureLifetime"] = "";
                    properties["StartStopCount"] = "";
                }
                else
                {
                    // Other WMI errors keep any keys already written and add "ERRO" with the
                    // message and stack trace. Exceptions of other types are not caught here.
                    properties["ERRO"] = ex.Message + " - " + ex.StackTrace;
                }
            }
        }



    }
}
