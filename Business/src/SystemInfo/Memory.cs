using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Data;

namespace Business.SystemInfo {
    /// <summary>
    /// Class used to get the information of the Memory physic
    /// </summary>
    public class Memory {
        //memoryFormater
        private enum FormFactor {
            Unknown = 0,
            Other = 1,
            SIP = 2,
            DIP = 3,
            ZIP = 4,
            SOJ = 5,
            Proprietary = 6,
            SIMM = 7,
            DIMM = 8,
            TSOP = 9,
            PGA = 10,
            RIMM = 11,
            SODIMM = 12,
            SRIMM = 13,
            SMD = 14,
            SSMP = 15,
            QFP = 16,
            TQFP = 17,
            SOIC = 18,
            LCC = 19,
            PLCC = 20,
            BGA = 21,
            FPBGA = 22,
            LGA = 23
        }

        //memoryType
        private enum TypeMemory {
            Unknown = 0,
            Other = 1,
            DRAM = 2,
            Synchronous_DRAM = 3,
            Cache_DRAM = 4,
            EDO = 5,
            EDRAM = 6,
            VRAM = 7,
            SRAM = 8,
            RAM = 9,
            ROM = 10,
            Flash = 11,
            EEPROM = 12,
            FEPROM = 13,
            EPROM = 14,
            CDRAM = 15,
            _3DRAM = 16,
            SDRAM = 17,
            SGRAM = 18,
            RDRAM = 19,
            DDR = 20,
            DDR_2 = 21,
        }
        /// <summary>
        /// Get the personal physical memory
        /// </summary>
        /// <returns>list of datas</returns>
        public static List<Dictionary<string, string>> GetMemory(){
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            // Reported maximum in bytes. It is overridden below on non-64-bit systems.
            decimal maximumSupportedMemory = new MemoryMonitorBusiness(new DataFactory()).GetInformation().maxMemory;
            //Sometimes the information reported is not correct according to the operative system
            if (!new MachineMonitorBusiness(new DataFactory()).Is64Bits())
            {
                // 4 * 1024^3 = 4294967296 bytes. The long literals avoid int overflow during the
                // multiplication.
                maximumSupportedMemory = 4L * 1024L * 1024L * 1024L;
            }
            string maxMemory = Util.ConvertBytesToAppropriateUnit(maximumSupportedMemory);

            string query = "SELECT * FROM Win32_PhysicalMemory ";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            decimal totalMemory = 0;
            //First: Get physical capacity total
            ManagementObjectCollection searchCollection = searcher.Get();
            foreach (ManagementObject report in searchCollection)
            {
                // Capacity is in bytes; for example, two 8589934592-byte modules give a total of
                // 17179869184.
                totalMemory += decimal.Parse(report["Capacity"].ToString());
            }

            //Get each memory physical but the number is the total physical memory
            foreach (ManagementObject report in searchCollection)
            {
                Dictionary<string, string> outResult = new Dictionary<string, string>();
                // For example, FormFactor 8 with MemoryType 21 gives "DIMM - DDR 2". A code
                // outside either enum prints as its number, such as "24".
                string name = ((FormFactor)(int.Parse(Util.GetValue(report["FormFactor"])))).ToString()+ " - " + ((TypeMemory)(int.Parse(Util.GetValue(report["MemoryType"])))).ToString().Replace("_", " ");
                // Each row shows the machine total, not this module's own size; the module size is
                // in MemorySize.
                outResult["Name"] = Util.ConvertBytesToAppropriateUnit(totalMemory) + " " + name;

                outResult["TotalPhysicalMemory"] = Util.ConvertBytesToAppropriateUnit(totalMemory);
                outResult["MaximumSupportedMemory"] = maxMemory;
                // Runs the page-file query again for every module row; each row gets the same
                // values.
                GetPageFile(outResult);
                outResult["Source"] = Util.GetValue(report["DeviceLocator"]);
                // Raw capacity in bytes, not converted to a unit like the totals.
                outResult["MemorySize"] = Util.GetValue(report["Capacity"]);
                //Formater memory
                outResult["MemoryType"] = name;
                outResult["MemoryManufacturer"] = Util.GetValue(report["Manufacturer"]);
                outResult["MemoryManufacturerDate"] = Util.GetValue(report["InstallDate"]);
                outResult["MemoryPartNumber"] = Util.GetValue(report["PartNumber"]);
                outResult["MemorySerialNumber"] = Util.GetValue(report["SerialNumber"]);
                outResult["DIV"] = "DIV";
                list.Add(outResult);
            }
            searchCollection.Dispose();
            searcher.Dispose();
            
            return list;
        }
        /// <summary>
        /// Get info page files
        /// </summary>
        /// <param name="properties"></param>
        private static void GetPageFile(Dictionary<string, string> properties)
        {
            string query = "SELECT * FROM Win32_PageFileUsage ";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            ManagementObjectCollection searchCollection = searcher.Get();
            foreach (ManagementObject report in searchCollection)
            {
                decimal totalSize = Util.GetValueDecimal(report["AllocatedBaseSize"]);
                // AllocatedBaseSize is in megabytes; for example, 4096 * 1048576 = 4294967296
                // bytes.
                totalSize = totalSize * (1024 * 1024);
                properties["TotalSize"] = Util.ConvertBytesToAppropriateUnit(totalSize);
                decimal usedSize = Util.GetValueDecimal(report["PeakUsage"]);
                usedSize = usedSize * (1024 * 1024);
                // PageFile and Location both hold the page file's Caption.
                properties["PageFile"] = Util.GetValue(report["Caption"]);
                properties["Location"] = Util.GetValue(report["Caption"]);
                properties["SizePageFiles"] = Util.ConvertBytesToAppropriateUnit(totalSize);
                // Only the first page file is used. With none, the page-file keys are not added to
                // the dictionary at all.
                break;
            }
            searchCollection.Dispose();
            searcher.Dispose();
        }
        /// <summary>
        /// Get maximum supported memory.
        /// Get information from the wmi
        /// </summary>
        /// <returns>return the memory Max</returns>
        private static string GetMaximumSupportedMemory()
        {
            if (new MachineMonitorBusiness(new DataFactory()).Is64Bits())
            {//Get the info from machine
                //For x64 systems the maximum memory possible that can be used by software is 16TB
                int maximumSupportedMemory = (16 * 1024 * 1024); //maximum supported memory (in Megabytes).
                // 16 * 1024 * 1024 = 16777216 megabytes, returned as a bare number string with no
                // unit.
                return maximumSupportedMemory.ToString();
            }
            else
            { //For Windows 7, X64 editions, the maximum is 192GB. For Windows 7, x86 editions, the maximum is 4GB.
                int maximumSupportedMemory = (4 * 1024 * 1024); //maximum supported memory (in Megabytes).
                return maximumSupportedMemory.ToString();
            }
        }
    }
}
