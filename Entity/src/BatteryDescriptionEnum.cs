/*
 * String keys for battery condition. Most name a condition such as fair, poor, weak, damaged or
 * unauthorized. The others cover cases with no readable condition: missing software, an
 * undetermined state, an invalid alert, or a battery that is not installed.
 */
namespace Entity
{
   public static class BatteryDescriptionEnum
    {
        public const string SOFTWARE_NOT_INSTALLED = "BatterySoftwareNotInstalled";
        public const string NOT_DETERMINED = "BatteryNotDetermined";
        public const string FAIR = "BatteryConditionValueFair";
        public const string POOR = "BatteryConditionValuePoor";
        public const string DAMAGED = "BatteryConditionValueDamage";
        public const string UNAUTHORIZED = "BatteryConditionValueUnauthorized";
        public const string WEAK = "BatteryConditionValueWeak";
        public const string INVALID = "BatteryAlertInvalid";
        public const string BATTERY_NOT_INSTALLED = "BatteryConditionNotInstalled";           
    }
}
