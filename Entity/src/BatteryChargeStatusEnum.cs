/*
 * Charge states as uint codes, with StatusError at 0xFFFF, well above 0-2.
 */
namespace Entity
{
    public enum BatteryChargeStatusEnum : uint
    {
        NoActivity = 0x00,
        Charging = 0x01,
        Discharging = 0x02,
        StatusError = 0xFFFF
    }
}
