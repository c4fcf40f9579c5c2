/*
 * Reads machine facts: the operating system caption and system folder from the first WMI
 * Win32_OperatingSystem row, the process bitness, and thin stateless wrappers over kernel32
 * process and module calls. A caller can pair GetCurrentProcess with IsWow64Process to learn
 * whether a 32-bit process runs under 64-bit Windows, or GetModuleHandle with GetProcAddress to
 * test for an export before calling it.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using DataInterface;
using Entity;

namespace Data
{
    public class MachineData : IMachineData
    {
        [DllImport("kernel32.dll", EntryPoint = "GetCurrentProcess")]
        private static extern IntPtr NativeGetCurrentProcess();

        [DllImport("kernel32.dll", EntryPoint = "IsWow64Process", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeIsWow64Process(IntPtr hProcess, [MarshalAs(UnmanagedType.Bool)] out bool wow64Process);

        [DllImport("kernel32.dll", EntryPoint = "GetModuleHandle", CharSet = CharSet.Auto)]
        private static extern IntPtr NativeGetModuleHandle(string moduleName);

        /// <summary>
        /// GetProcAddress takes export names only as ANSI text, hence CharSet.Ansi with
        /// ExactSpelling so that no A or W suffix is tried.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr NativeGetProcAddress(IntPtr hModule, string procName);

        /// <summary>
        /// Caption and SystemDirectory of the first Win32_OperatingSystem row; null when there is
        /// none.
        /// </summary>
        public WMIOperatingSystem GetOperatingSystem()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(WmiQuery.CIMV2, "SELECT Caption, SystemDirectory FROM Win32_OperatingSystem");
            // Unlike WmiQuery.Select, a ManagementException from this query is not caught here and
            // reaches the caller; only the first row is read.
            foreach (ManagementBaseObject mo in searcher.Get())
            {
                return new WMIOperatingSystem
                {
                    Caption = Util.GetValue(mo["Caption"]),
                    SystemDirectory = Util.GetValue(mo["SystemDirectory"])
                };
            }
            return null;
        }

        public bool Is64BitProcess()
        {
            return Environment.Is64BitProcess;
        }

        public IntPtr GetCurrentProcess()
        {
            return NativeGetCurrentProcess();
        }

        /// <summary>
        /// False when the call itself fails.
        /// </summary>
        public bool IsWow64Process(IntPtr hProcess)
        {
            bool wow64Process;
            // Short-circuit: when the native call fails, wow64Process is never read and the result
            // is false, the same as for a native process.
            return NativeIsWow64Process(hProcess, out wow64Process) && wow64Process;
        }

        public IntPtr GetModuleHandle(string moduleName)
        {
            return NativeGetModuleHandle(moduleName);
        }

        public IntPtr GetProcAddress(IntPtr hModule, string procName)
        {
            return NativeGetProcAddress(hModule, procName);
        }
    }
}
