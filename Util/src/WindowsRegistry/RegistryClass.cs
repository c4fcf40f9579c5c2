using Microsoft.Win32;

namespace WindowsRegistry
{
    public static class RegistryClass
    {
        /// <summary>
        /// The HKLM key, opened read-only in the process's own view; null when it does not exist.
        /// The caller disposes it.
        /// </summary>
        public static RegistryKey GetRegistry(string subKeyPath)
        {
            return Registry.LocalMachine.OpenSubKey(subKeyPath);
        }
    }
}
