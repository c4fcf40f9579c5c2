/*
 * Exposes the WMI operating system record, process bitness checks, and the module handle and
 * export lookups needed for native calls.
 */
using System;
using Entity;

namespace DataInterface
{
    public interface IMachineData
    {
        WMIOperatingSystem GetOperatingSystem();
        bool Is64BitProcess();
        IntPtr GetCurrentProcess();
        bool IsWow64Process(IntPtr hProcess);
        IntPtr GetModuleHandle(string moduleName);
        IntPtr GetProcAddress(IntPtr hModule, string procName);
    }
}
