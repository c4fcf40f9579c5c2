/*
 * Builds a MachineInfo from the IMachineData object fetched in the constructor, holding a short OS
 * name, the system directory and the OS bitness. GetInfo is the override that fills the entity,
 * while IsWin8 and Is64Bits read the result back through GetInformation and log what they find.
 * Bitness comes from process checks rather than WMI: a 64-bit process, or a process running under
 * WOW64, means a 64-bit OS.
 */
using System;
using System.Linq;
using Data;
using Entity;
using DataInterface;
using Entity.Attribute;
using Aspect;

namespace Business
{
    [CanExecute]
    [LogAspect]
    public class MachineMonitorBusiness : MonitorBusiness<MachineInfo>
    {
        #region Fields

        private IMachineData machineData;

        /// <summary>
        /// Static, so every instance returns the same object to the base class from GetMyLock.
        /// </summary>
        private static object machineLock = new object();

        #endregion

        #region Constructor
        public MachineMonitorBusiness(IDataFactory dataFactory)
            : base(dataFactory)
        {
            this.machineData = dataFactory.GetMachineData();
        }
        #endregion

        #region Method

        protected override MachineInfo GetInfo()
        {
            MachineInfo machine = new MachineInfo();
            // A failed WMI query gives an empty WMIOperatingSystem instead of null, so the
            // property reads below have an object to read.
            WMIOperatingSystem os = GetOperatingSystemFromWMI();
            machine.OSDescription = ConvertOperatingSystemString(os.Caption);
            machine.SystemDirectory = os.SystemDirectory;
            machine.OSArchitecture = GetOSArchitecture();

            return machine;
        }

        protected override object GetMyLock()
        {
            return machineLock;
        }

        internal bool IsWin8()
        {
            var ret = false;
            // Matches the "Win8" code from ConvertOperatingSystemString, which returns it for any
            // caption containing "windows 8", including 8.1.
            if (this.GetInformation().OSDescription == "Win8")
            {
                Logger.getInstance().info("LSC detected system as Windows 8 Operating System");
                ret = true;
            }

            return ret;
        }

        internal bool Is64Bits()
        {
            bool ret = false;
            if (this.GetInformation().OSArchitecture == CPUArchitectureEnum.OS_64_Bits)
            {
                Logger.getInstance().info("LSC detected system as 64 bits");
                ret = true;
            }
            else
            {
                Logger.getInstance().info("LSC detected system as 32 bits");
            }

            return ret;
        }

        private WMIOperatingSystem GetOperatingSystemFromWMI()
        {
            return ErrorHandler.getInstance().TryExecute(() => this.machineData.GetOperatingSystem()) ?? new WMIOperatingSystem();
        }

        /// <summary>
        /// A 64-bit process implies a 64-bit OS. Otherwise the WOW64 query is made only when
        /// kernel32.dll exports IsWow64Process, so where that export is absent the result is
        /// OS_32_Bits and no call is made.
        /// </summary>
        private CPUArchitectureEnum GetOSArchitecture()
        {
            if (this.machineData.Is64BitProcess())
            {
                return CPUArchitectureEnum.OS_64_Bits;
            }
            else if (ModuleContainsFunction("kernel32.dll", "IsWow64Process") && IsWow64Process())
            {
                return CPUArchitectureEnum.OS_64_Bits;
            }
            else
            {
                return CPUArchitectureEnum.OS_32_Bits;
            }
        }

        private bool IsWow64Process()
        {
            return (this.machineData.IsWow64Process(this.machineData.GetCurrentProcess()));
        }

        private bool ModuleContainsFunction(string moduleName, string methodName)
        {
            IntPtr hModule = this.machineData.GetModuleHandle(moduleName);

            // A zero module handle skips the export lookup, and the method returns false.
            if (hModule != System.IntPtr.Zero)
                return this.machineData.GetProcAddress(hModule, methodName) != System.IntPtr.Zero;

            return false;
        }

        private string ConvertOperatingSystemString(string wmiOS)
        {
            if (wmiOS != null)
            {
                string wmiOSLowered = wmiOS.ToLower();
                // Checks run in order on the lowered caption. For example, "Microsoft Windows 7
                // Professional" gives "Win7", a caption matching none of the three gives
                // "Unavailable", and a null caption is returned as null.
                if (wmiOSLowered.Contains("windows 7"))
                {
                    return "Win7";
                }
                else if (wmiOSLowered.Contains("windows 8"))
                {
                    return "Win8";
                }
                if (wmiOSLowered.Contains("xp"))
                {
                    return "XP";
                }
                else
                {
                    return "Unavailable";
                }
            }
            return wmiOS;
        }

        #endregion
    }
}
