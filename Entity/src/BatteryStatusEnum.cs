/*
 * Battery conditions with implicit numbers, so Poor is 0 and Error is 11.
 */
namespace Entity
{
    public enum BatteryStatusEnum { Poor, Fair, Good, Invalid, Damage, Weak, Normal, Unauthorized, Not_Installed, Not_Determined, None, Error };
}
