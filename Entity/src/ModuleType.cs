/*
 * Screen keys that AlertCategoryTypeToModule.GetModule returns for alert categories. No
 * RECOVERY_MEDIA screen is defined here. SYSTEM_MONITOR is defined, but GetModule has no case that
 * returns it, so GetModule never yields that key.
 */
namespace Entity
{
    public static class ModuleType
    {      
        public const string HARD_DRIVE = "hardDriveScreen";
        public const string MEMORY = "memoryScreen";
        public const string BACKUP = "backupScreen";
        public const string SOFTWARE_UPDATE = "latestUpdatesScreen";
        public const string BATTERY = "batteryScreen";
        public const string VIRUS_PROTECTION = "virusScreen";
        public const string WARRANTY = "warrantyScreen";
        public const string FIREWALL = "firewallScreen";
        public const string HARDWARE_SCAN = "hardwareCheckScreen";
        public const string DEVICE_MANAGER = "deviceManagerScreen";        
        public const string PRODUCT_REGISTRATION = "productRegistrationScreen";
        public const string PREDICTIVE = "predictiveScreen";
        public const string SYSTEM_MONITOR = "systemMonitorScreen";       
    }
}
