/*
 * Builds one row per processor cache by joining three WMI queries: cache records from
 * Win32_CacheMemory, processor records from Win32_Processor, and the links between them from
 * Win32_AssociatedProcessorMemory. Numeric cache codes are turned into readable names through the
 * private enums, and sizes are converted to bytes before formatting. GetProcessors runs all three
 * queries on each call and merges the matching pairs. Temperature is read separately from the
 * root\WMI thermal-zone class for each processor.
 */
using System.Collections.Generic;
using System;
using System.Management;
using System.Linq;

namespace Business.SystemInfo
{
    public class Processors
    {
        /// <summary>
        /// Numbering starts at 3 to line up with the WMI Level codes (3 primary, 4 secondary,
        /// 5 tertiary). A WMI Level outside the defined members prints as its number, because
        /// Enum.ToString falls back to the numeric value.
        /// </summary>
        private enum ECacheLevel
        {
            L1 = 3,
            L2,
            L3
        }

        /// <summary>
        /// Numbering starts at 1, so a CacheType of 5 prints as "Unified". A code outside 1 to 5
        /// prints as its number.
        /// </summary>
        private enum ECacheType
        {
	        Other = 1,
	        Unknown,
	        Instruction,
	        Data,
	        Unified
        }

        /// <summary>
        /// Members start at 1 in the WMI Associativity code order. Underscores become spaces when
        /// printed, so a code of 5 (_4_way_Set_Associative) prints as " 4 way Set Associative" with
        /// a leading space.
        /// </summary>
        private enum EAssociative
        {
	        Other = 1,
	        Unknown,
	        Direct_Mapped,
	        _2_way_Set_Associative,
	        _4_way_Set_Associative,
	        Fully_Associative,
	        _8_way_Set_Associative,
	        _16_way_Set_Associative,
	        _12_way_Set_Associative,
	        _24_way_Set_Associative,
	        _32_way_Set_Associative,
	        _48_way_Set_Associative,
	        _64_way_Set_Associative,
	        _20_way_Set_Associative
        }

        /// <summary>
        /// Produces one row per cache, merged with the processor the cache is associated with,
        /// ordered by ProcessorID. ToDictionary throws on a repeated key, so processor and cache
        /// records must keep distinct key names. A cache with no association, or whose processor
        /// is not listed, gets no row.
        /// </summary>
        public static List<Dictionary<string, string>> GetProcessors()
        {
            List<Dictionary<string, string>> memoryProcessorRelation = GetMemoryProcessorRelation();
            List<Dictionary<string, string>> memories = GetMemoriesInformation();
            List<Dictionary<string, string>> processors = GetProcessorsInformation();
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            foreach (Dictionary<string, string> memory in memories)
            {
                // Antecedent holds a WMI reference path to the cache object, so the match tests
                // whether that path contains the cache's DeviceID, and it uses the first relation
                // that matches.
                Dictionary<string, string> relation = memoryProcessorRelation.Where(x => x["Memory"].Contains(memory["MemoryID"])).FirstOrDefault();
                // The null check on relation sits inside the predicate, so a cache with no
                // relation makes every processor fail the test and yields null instead of
                // throwing.
                Dictionary<string, string> processor = processors.Where(x => relation != null && relation["Processor"].Contains(x["ProcessorID"])).FirstOrDefault();
                if (processor != null)
                {
                    list.Add(processor.Concat(memory).ToDictionary(k => k.Key, v => v.Value));
                }
            }

            return list.OrderBy(x => x["ProcessorID"]).ToList();
        }

        /// <summary>
        /// Returns Antecedent and Dependent as strings: the cache side is stored as Memory and the
        /// processor side as Processor, for substring matching in GetProcessors.
        /// </summary>
        private static List<Dictionary<string, string>> GetMemoryProcessorRelation()
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            string query = "SELECT Antecedent, Dependent FROM Win32_AssociatedProcessorMemory ";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query);
            ManagementObjectCollection collection = searcher.Get();
            foreach (ManagementObject objeto in collection)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties["Memory"] = Util.GetValue(objeto["Antecedent"]);
                properties["Processor"] = Util.GetValue(objeto["Dependent"]);
                list.Add(properties);
            }
            return list;
        }

        private static List<Dictionary<string, string>> GetMemoriesInformation()
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            string query = "SELECT * FROM Win32_CacheMemory ";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query);
            ManagementObjectCollection collection = searcher.Get();
            foreach (ManagementObject objeto in collection)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties["MemoryID"] = Util.GetValue(objeto["DeviceID"]);
                properties["Name"] = Util.GetValue(objeto["Purpose"]);
                properties["Level"] = ((ECacheLevel)Util.GetValueInt(objeto["Level"])).ToString();
                properties["Type"] = ((ECacheType)Util.GetValueInt(objeto["CacheType"])).ToString();
                // MaxCacheSize is reported in kilobytes, so it is multiplied by 1024 before
                // conversion. For example, 256 becomes 262144 bytes.
                properties["Size"] = Util.ConvertBytesToAppropriateUnit(Util.GetValueDecimal(objeto["MaxCacheSize"]) * 1024);
                properties["Associativity"] = ((EAssociative)Util.GetValueInt(objeto["Associativity"])).ToString().Replace("_", " ");
                // The cache keys (MemoryID, Name, Level and so on) must not clash with processor
                // keys; Name is used here and NameProcessor on the processor side for that reason.
                properties["LineSize"] = Util.GetValue(objeto["LineSize"]);                
                properties["DIV"] = "DIV";
                list.Add(properties);
            }
            return list;
        }

        private static List<Dictionary<string, string>> GetProcessorsInformation()
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            string query = "SELECT * FROM Win32_Processor ";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query);
            ManagementObjectCollection collection = searcher.Get();
            foreach (ManagementObject objeto in collection)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                // DeviceID, for example "CPU0", is the value matched against the relation path and
                // the sort key of the final list.
                properties["ProcessorID"] = Util.GetValue(objeto["DeviceID"]);
                properties["NameProcessor"] = Util.GetValue(objeto["Name"]);
                properties["Cores"] = Util.GetValue(objeto["NumberOfCores"]);
                properties["Quantity"] = Util.GetValue(objeto["NumberOfCores"]);
                properties["Threads"] = Util.GetValue(objeto["NumberOfLogicalProcessors"]);
                // The keys from here down carry no WMI data: each holds an empty string or
                // whatever Util.GetValue returns for one, so every processor record has the same
                // key set.
                properties["Signature"] = string.Empty;                
                properties["Family"] = Util.GetValue(objeto["Family"]);
                properties["Model"] = string.Empty;
                properties["Revision"] = Util.GetValue(objeto["Revision"]);
                // Called once per processor, and each call runs a new thermal-zone query, so all
                // processors get the same first-zone reading.
                properties["Temperature"] = GetTemperatute();
                properties["Technology"] = string.Empty;
                properties["Features"] = string.Empty;
                properties["MaxQualifiedSpeed"] = Util.GetValue(string.Empty);
                properties["CurrentSpeed"] = Util.GetValue(string.Empty);
                properties["Multiplier"] = Util.GetValue(string.Empty);
                properties["BusSpeed"] = Util.GetValue(string.Empty);
                properties["MaxTurboBoostSpeed"] = string.Empty;
                properties["MaxTurboBoostRatio"] = string.Empty;
                properties["ThreadsCore0"] = Util.GetValue(string.Empty);
                properties["TemperatureCore0"] = Util.GetValue(string.Empty);
                properties["ThreadsCore1"] = Util.GetValue(string.Empty);
                properties["TemperatureCore1"] = Util.GetValue(string.Empty);
                list.Add(properties);
            }
            return list;
        }

        /// <summary>
        /// Uses only the first MSAcpi_ThermalZoneTemperature instance. No instance, or any failure
        /// such as the class being unavailable, gives an empty string, and failures are also passed
        /// to ErrorHandler.
        /// </summary>
        private static string GetTemperatute()
        {
            try
            {
                string query = @"SELECT * FROM MSAcpi_ThermalZoneTemperature";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\WMI", query);
                ManagementObjectCollection collection = searcher.Get();
                foreach (ManagementObject objeto in collection)
                {
                    long temp = Util.GetValueFloat(objeto["CurrentTemperature"]);
                    // CurrentTemperature is in tenths of a kelvin. Subtracting 2732 and dividing
                    // by 10 with integer division gives whole degrees Celsius, for example 3082
                    // becomes 35.
                    temp = (temp - 2732) / 10;
                    return temp.ToString();
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
                return string.Empty;
            }
        }

    }
}
