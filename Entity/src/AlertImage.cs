/*
 * Image keys for alerts, one per category. The constant names mirror those in AlertCategoryType,
 * including RECOVERY_MEDIA and SYSTEM_MONITOR, but this class holds no mapping between the two
 * sets; only the string values here are used as image keys.
 */
namespace Entity
{
    public static class AlertImage
    {
        public const string HARD_DRIVE = "hardDriveAlert";
        public const string MEMORY = "memoryAlert";
        public const string BACKUP = "backupAlert";
        public const string SOFTWARE_UPDATE = "softwareUpdateAlert";
        public const string BATTERY = "batteryAlert";
        public const string VIRUS_PROTECTION = "virusProtectionAlert";
        public const string WARRANTY = "warrantyAlert";
        public const string FIREWALL = "firewallAlert";
        public const string HARDWARE_SCAN = "diagAlert";
        public const string DEVICE_MANAGER = "deviceManagerAlert";
        public const string RECOVERY_MEDIA = "recoveryMediaAlert";
        public const string PRODUCT_REGISTRATION = "productRegistrationAlert";
        public const string PREDICTIVE = "predictiveAlert";  
        public const string SYSTEM_MONITOR = "systemMonitorAlert";  
    }
}
