/*
 * Turns an alert category key into the key of the screen it belongs to. A single switch compares
 * the input against AlertCategoryType constants and returns the matching ModuleType constant.
 */
namespace Entity
{
    public static class AlertCategoryTypeToModule
    {
        /// <summary>
        /// Matching is exact and case-sensitive, as a C# string switch uses ordinal equality. For
        /// example, "MemoryPerformance" gives "memoryScreen", while "memoryperformance" gives null.
        /// </summary>
        public static string GetModule(string type)
        {
            switch (type)
            {
                case AlertCategoryType.BACKUP:
                    return ModuleType.BACKUP;


                case AlertCategoryType.BATTERY:
                    return ModuleType.BATTERY;


                case AlertCategoryType.DEVICE_MANAGER:
                    return ModuleType.DEVICE_MANAGER;


                case AlertCategoryType.FIREWALL:
                    return ModuleType.FIREWALL;


                case AlertCategoryType.HARD_DRIVE:
                    return ModuleType.HARD_DRIVE;


                case AlertCategoryType.HARDWARE_SCAN:
                    return ModuleType.HARDWARE_SCAN;


                case AlertCategoryType.MEMORY:
                    return ModuleType.MEMORY;


                case AlertCategoryType.PRODUCT_REGISTRATION:
                    return ModuleType.PRODUCT_REGISTRATION;


                case AlertCategoryType.SOFTWARE_UPDATE:
                    return ModuleType.SOFTWARE_UPDATE;

                case AlertCategoryType.VIRUS_PROTECTION:
                    return ModuleType.VIRUS_PROTECTION;

                case AlertCategoryType.WARRANTY:
                    return ModuleType.WARRANTY;

                case AlertCategoryType.PREDICTIVE:
                    return ModuleType.PREDICTIVE;

                // Null, unknown strings, RECOVERY_MEDIA and SYSTEM_MONITOR all reach this branch,
                // so callers must handle a null result.
                default:
                    return null;
            }
        }
    }
}
