/*
 * Device kinds for predictive checks, as uppercase strings: storage and battery.
 */
namespace Entity
{
    public static class PredictiveDeviceTypeEnum
    {
        public const string STORAGE = "STORAGE";
        public const string BATTERY = "BATTERY"; 
    }
}
