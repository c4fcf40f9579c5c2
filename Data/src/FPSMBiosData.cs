/*
 * Writes lines in a fixed order: MTM, the first chassis type, Manufacturer, the machine type
 * lines, SN and MaxMemoryCapacity, then one block per Win32_PhysicalMemory row opened by a bare
 * "MemoryDevice" line. The manufacturer and product family are read before they are written,
 * because AddMachineType needs both. Every keyed line goes through AddLine, which trims the value
 * and drops empty ones. A code lookup that finds nothing therefore returns "" and removes its
 * line, while chassis codes fall back to "Unknown".
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using DataInterface;

namespace Data
{
    /// <summary>
    /// Builds the firmware-table text the FPSMBios monitor parses, one "key:::value" per line, from
    /// the SMBIOS data WMI exposes: system product and enclosure, BIOS, memory arrays and memory
    /// devices. A value the machine does not report leaves its line out.
    /// </summary>
    public class FPSMBiosData : IFPSMBiosData
    {
        private const string SEPARATOR = ":::";

        /// <summary>
        /// SMBIOS chassis types that are carried around (portable, laptop, notebook, hand held, sub
        /// notebook, tablet, convertible, detachable) all read "Portable".
        /// </summary>
        private static readonly int[] PORTABLE_CHASSIS_TYPES = { 8, 9, 10, 11, 14, 30, 31, 32 };

        /// <summary>
        /// Codes that are neither portable nor listed here, such as 0 or 20, read "Unknown" in
        /// GetChassisTypeName.
        /// </summary>
        private static readonly Dictionary<int, string> CHASSIS_TYPE_NAMES = new Dictionary<int, string>
        {
            { 1, "Other" }, { 2, "Unknown" }, { 3, "Desktop" }, { 4, "Low Profile Desktop" }, { 5, "Pizza Box" },
            { 6, "Mini Tower" }, { 7, "Tower" }, { 12, "Docking Station" }, { 13, "All in One" }, { 15, "Space-Saving" },
            { 16, "Lunch Box" }, { 17, "Main System Chassis" }, { 23, "Rack Mount Chassis" }, { 24, "Sealed-Case PC" },
            { 35, "Mini PC" }, { 36, "Stick PC" }
        };

        /// <summary>
        /// Win32_PhysicalMemory.FormFactor values.
        /// </summary>
        private static readonly string[] FORM_FACTOR_NAMES =
        {
            "Unknown", "Other", "SIP", "DIP", "ZIP", "SOJ", "Proprietary", "SIMM", "DIMM", "TSOP", "PGA", "RIMM",
            "SODIMM", "SRIMM", "SMD", "SSMP", "QFP", "TQFP", "SOIC", "LCC", "PLCC", "BGA", "FPBGA", "LGA"
        };

        /// <summary>
        /// SMBIOS memory types (Win32_PhysicalMemory.SMBIOSMemoryType).
        /// </summary>
        private static readonly Dictionary<int, string> SMBIOS_MEMORY_TYPE_NAMES = new Dictionary<int, string>
        {
            { 1, "Other" }, { 2, "Unknown" }, { 3, "DRAM" }, { 4, "EDRAM" }, { 5, "VRAM" }, { 6, "SRAM" }, { 7, "RAM" },
            { 8, "ROM" }, { 9, "FLASH" }, { 10, "EEPROM" }, { 11, "FEPROM" }, { 12, "EPROM" }, { 13, "CDRAM" },
            { 14, "3DRAM" }, { 15, "SDRAM" }, { 16, "SGRAM" }, { 17, "RDRAM" }, { 18, "DDR" }, { 19, "DDR2" },
            { 20, "DDR2 FB-DIMM" }, { 24, "DDR3" }, { 25, "FBD2" }, { 26, "DDR4" }, { 27, "LPDDR" }, { 28, "LPDDR2" },
            { 29, "LPDDR3" }, { 30, "LPDDR4" }, { 31, "Logical non-volatile device" }, { 32, "HBM" }, { 33, "HBM2" },
            { 34, "DDR5" }, { 35, "LPDDR5" }
        };

        /// <summary>
        /// Win32_PhysicalMemory.MemoryType values, read when the SMBIOS type is not given.
        /// </summary>
        private static readonly Dictionary<int, string> MEMORY_TYPE_NAMES = new Dictionary<int, string>
        {
            { 1, "Other" }, { 2, "DRAM" }, { 3, "Synchronous DRAM" }, { 4, "Cache DRAM" }, { 5, "EDO" }, { 6, "EDRAM" },
            { 7, "VRAM" }, { 8, "SRAM" }, { 9, "RAM" }, { 10, "ROM" }, { 11, "FLASH" }, { 12, "EEPROM" }, { 13, "FEPROM" },
            { 14, "EPROM" }, { 15, "CDRAM" }, { 16, "3DRAM" }, { 17, "SDRAM" }, { 18, "SGRAM" }, { 19, "RDRAM" },
            { 20, "DDR" }, { 21, "DDR2" }, { 22, "DDR2 FB-DIMM" }, { 24, "DDR3" }, { 25, "FBD2" }, { 26, "DDR4" }
        };

        public string GetFPSMBiosInfo()
        {
            StringBuilder text = new StringBuilder();

            string manufacturer = "";
            // If several rows come back, the last one wins; the value is held until after the
            // chassis line and also feeds AddMachineType.
            foreach (ManagementBaseObject mo in WmiQuery.Select("SELECT * FROM Win32_ComputerSystem"))
            {
                manufacturer = WmiQuery.Value(mo, "Manufacturer");
            }

            string family = "";
            foreach (ManagementBaseObject mo in WmiQuery.Select("SELECT * FROM Win32_ComputerSystemProduct"))
            {
                // MTM takes the product Name, and the family for AddMachineType comes from its
                // Version.
                AddLine(text, "MTM", WmiQuery.Value(mo, "Name"));
                family = WmiQuery.Value(mo, "Version");
            }

            foreach (ManagementBaseObject mo in WmiQuery.Select("SELECT * FROM Win32_SystemEnclosure"))
            {
                // Raw hands back the property object; only its first element is written, and a
                // missing or empty array writes no chassis line.
                Array chassisTypes = WmiQuery.Raw(mo, "ChassisTypes") as Array;
                if (chassisTypes != null && chassisTypes.Length > 0)
                {
                    AddLine(text, "ChassisTypes", GetChassisTypeName(Convert.ToInt32(chassisTypes.GetValue(0))));
                }
            }

            AddLine(text, "Manufacturer", manufacturer);
            AddMachineType(text, family, manufacturer);

            foreach (ManagementBaseObject mo in WmiQuery.Select("SELECT * FROM Win32_BIOS"))
            {
                AddLine(text, "SN", WmiQuery.Value(mo, "SerialNumber"));
            }

            long maxMemoryCapacity = 0;
            bool hasMaxMemoryCapacity = false;
            // MaxCapacity of all arrays is summed in the units WMI reports, e.g. two arrays of
            // 16777216 give 33554432; the line is written only when at least one value parsed.
            foreach (ManagementBaseObject mo in WmiQuery.Select("SELECT * FROM Win32_PhysicalMemoryArray"))
            {
                long capacity;
                if (long.TryParse(WmiQuery.Value(mo, "MaxCapacity"), out capacity))
                {
                    maxMemoryCapacity += capacity;
                    hasMaxMemoryCapacity = true;
                }
            }
            if (hasMaxMemoryCapacity)
            {
                AddLine(text, "MaxMemoryCapacity", maxMemoryCapacity.ToString());
            }

            foreach (ManagementBaseObject mo in WmiQuery.Select("SELECT * FROM Win32_PhysicalMemory"))
            {
                // Appended directly rather than through AddLine, so it has no separator and is
                // written even when every field below is empty.
                text.Append("MemoryDevice").Append(Environment.NewLine);
                AddLine(text, "BankLocator", WmiQuery.Value(mo, "BankLabel"));
                // FormFactor indexes the name array, e.g. 8 gives "DIMM" and 12 gives "SODIMM"; an
                // out-of-range code gives "" and no line.
                AddLine(text, "FormFactor", GetName(FORM_FACTOR_NAMES, WmiQuery.Value(mo, "FormFactor")));
                AddLine(text, "DeviceLocator", WmiQuery.Value(mo, "DeviceLocator"));
                // The SMBIOS type is preferred; MemoryType is consulted only when that type is 0,
                // unparsable or unlisted.
                AddLine(text, "MemoryType", GetMemoryTypeName(WmiQuery.Value(mo, "SMBIOSMemoryType"), WmiQuery.Value(mo, "MemoryType")));
                AddLine(text, "MemorySpeed", WmiQuery.Value(mo, "Speed"));
                AddLine(text, "MemoryManufacturer", WmiQuery.Value(mo, "Manufacturer"));
                AddLine(text, "MemorySerialNumber", WmiQuery.Value(mo, "SerialNumber"));

                ulong capacity;
                // Capacity is in bytes: 8589934592 is an exact 8192 MiB and writes "8192MB", while
                // 3146752 is not and writes "3073KB"; 0 or unparsable text writes nothing.
                if (ulong.TryParse(WmiQuery.Value(mo, "Capacity"), out capacity) && capacity > 0)
                {
                    // Whole megabytes are written as "<n>MB", anything else as "<n>KB".
                    AddLine(text, "MemorySize", capacity % (1UL << 20) == 0 ? (capacity >> 20) + "MB" : (capacity >> 10) + "KB");
                }
            }

            return text.ToString();
        }

        /// <summary>
        /// The product family decides the machine type: "ThinkPad …" is THINKPAD (with the
        /// THINKPADEDGE extension for an Edge), other "Think…" families THINK, "IdeaPad …" IDEAPAD
        /// (extension IDEAPAD), and any other family of the vendor's own LENOVOCONSUMER.
        /// </summary>
        private static void AddMachineType(StringBuilder text, string family, string manufacturer)
        {
            // THINKPAD is tested before THINK because a ThinkPad family also starts with THINK: a
            // family "ThinkPad Edge X" gives THINKPAD plus THINKPADEDGE, and "ThinkX" gives THINK.
            string upperFamily = family.ToUpperInvariant();
            if (upperFamily.StartsWith("THINKPAD"))
            {
                AddLine(text, "MachineType", "THINKPAD");
                if (upperFamily.Contains("EDGE"))
                {
                    AddLine(text, "MachineTypeExtension", "THINKPADEDGE");
                }
            }
            else if (upperFamily.StartsWith("THINK"))
            {
                AddLine(text, "MachineType", "THINK");
            }
            else if (upperFamily.StartsWith("IDEAPAD"))
            {
                AddLine(text, "MachineType", "IDEAPAD");
                AddLine(text, "MachineTypeExtension", "IDEAPAD");
            }
            else if (StringUtil.Equals(manufacturer.ToUpperInvariant(), "EVRITRA"))
            {
                // Reached only when no family prefix matched and the manufacturer equals the
                // constant apart from case; any other case writes no machine type line.
                AddLine(text, "MachineType", "LENOVOCONSUMER");
            }
        }

        private static string GetChassisTypeName(int chassisType)
        {
            // Portable codes are checked first, so 9 or 10 give "Portable" even though neither is
            // in the name table.
            if (Array.IndexOf(PORTABLE_CHASSIS_TYPES, chassisType) >= 0)
            {
                return "Portable";
            }
            string name;
            return CHASSIS_TYPE_NAMES.TryGetValue(chassisType, out name) ? name : "Unknown";
        }

        private static string GetMemoryTypeName(string smbiosMemoryType, string memoryType)
        {
            int code;
            string name;
            // A code of 0 skips to MemoryType: SMBIOSMemoryType 0 with MemoryType 24 gives "DDR3",
            // and 26 alone gives "DDR4". No match in either table gives "", which drops the line.
            if (int.TryParse(smbiosMemoryType, out code) && code > 0 && SMBIOS_MEMORY_TYPE_NAMES.TryGetValue(code, out name))
            {
                return name;
            }
            if (int.TryParse(memoryType, out code) && MEMORY_TYPE_NAMES.TryGetValue(code, out name))
            {
                return name;
            }
            return "";
        }

        private static string GetName(string[] names, string value)
        {
            int code;
            // Negative, out-of-range or non-numeric values give "", which AddLine then drops.
            if (int.TryParse(value, out code) && code >= 0 && code < names.Length)
            {
                return names[code];
            }
            return "";
        }

        private static void AddLine(StringBuilder text, string key, string value)
        {
            // Null or empty values write nothing; others are trimmed, e.g. " 2666 " becomes
            // "MemorySpeed:::2666".
            if (!string.IsNullOrEmpty(value))
            {
                text.Append(key).Append(SEPARATOR).Append(value.Trim()).Append(Environment.NewLine);
            }
        }
    }
}
