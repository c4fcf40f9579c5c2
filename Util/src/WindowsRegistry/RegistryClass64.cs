using Microsoft.Win32;

namespace WindowsRegistry
{
    /// <summary>
    /// Reads a value from an explicit registry view, whatever the bitness of the process.
    /// </summary>
    public static class RegistryClass64
    {
        public static readonly RegistryHive HKEY_LOCAL_MACHINE = RegistryHive.LocalMachine;

        /// <summary>
        /// The value's text from the 64-bit view; null when the key or value is missing.
        /// </summary>
        public static string GetRegKey64(RegistryHive hive, string keyPath, string valueName)
        {
            return GetRegKey(hive, RegistryView.Registry64, keyPath, valueName);
        }

        /// <summary>
        /// The value's text from the 32-bit view; null when the key or value is missing.
        /// </summary>
        public static string GetRegKey32(RegistryHive hive, string keyPath, string valueName)
        {
            return GetRegKey(hive, RegistryView.Registry32, keyPath, valueName);
        }

        private static string GetRegKey(RegistryHive hive, RegistryView view, string keyPath, string valueName)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
            using (RegistryKey key = baseKey.OpenSubKey(keyPath))
            {
                if (key == null)
                {
                    return null;
                }
                object value = key.GetValue(valueName);
                return value == null ? null : value.ToString();
            }
        }
    }
}
