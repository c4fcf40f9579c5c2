/*
 * String keys that name alert categories, one constant per category. AlertCategoryTypeToModule
 * switches on these exact values to pick a screen, so changing a string here changes which screen
 * an alert maps to.
 */
namespace Entity
{
    public static class AlertCategoryType
    {
        public const string HARD_DRIVE = "HDFreeSpace";
        public const string MEMORY = "MemoryPerformance";
        public const string BACKUP = "BackupPerformance";
        public const string SOFTWARE_UPDATE = "SoftwareUpdatePerformance";
        public const string BATTERY = "BatteryPerformance";
        public const string VIRUS_PROTECTION = "VirusProtectionPerformance";
        public const string WARRANTY = "WarrantyPerformance";
        public const string FIREWALL = "FirewallPerformance";
        /// <summary>
        /// The stored value for HARDWARE_SCAN differs from its constant name, and the switch
        /// matches on the value.
        /// </summary>
        public const string HARDWARE_SCAN = "DiagnosticPerformance";
        public const string DEVICE_MANAGER = "DeviceManager";
        public const string RECOVERY_MEDIA = "RecoveryMediaPerformance";
        public const string PRODUCT_REGISTRATION = "ProductRegistrationPerformance";
        public const string PREDICTIVE = "PredictivePerformance";
        public const string SYSTEM_MONITOR = "SystemMonitorPerfomance";
    }
}
