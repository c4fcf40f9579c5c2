using Microsoft.Win32;

/// <summary>
/// Program values kept in the machine registry.
/// </summary>
public static class RegistryUtil
{
    private const string SYSTEM_MONITOR_KEY = @"SOFTWARE\Evritra\Evritra Solution Center\System Monitor";
    private const string POLICIES_KEY = @"SOFTWARE\Policies\Evritra\Evritra Solution Center";

    /// <summary>
    /// Switches the System Monitor alerts on (1) or off (0). Needs write rights to HKLM; without
    /// them the exception reaches the caller.
    /// </summary>
    public static void SetSystemMonitorAlertsRegistryKey(bool enabled)
    {
        using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(SYSTEM_MONITOR_KEY, RegistryKeyPermissionCheck.ReadWriteSubTree))
        {
            regKey.SetValue("SystemMonitorAlertsEnabled", enabled ? 1 : 0, RegistryValueKind.DWord);
        }
    }

    /// <summary>
    /// The application title an administrator set by policy; null when none is set.
    /// </summary>
    public static string GetApplicationTitleRegistry()
    {
        using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(POLICIES_KEY))
        {
            if (regKey == null)
            {
                return null;
            }
            object value = regKey.GetValue("ApplicationTitle");
            return value == null ? null : value.ToString();
        }
    }
}
