/*
 * Battery and power conditions as one-bit flags in a uint. Normal (0) means no flag is set, and 72
 * means WrongACAdapter plus OverheatedError.
 */
using System;

namespace Entity
{
    [Flags]
    public enum PWMConditionEnum : uint
    {
        Normal = 0,
        HighTemperatureWarning = 1 << 0,
        UnsupportBatteryDetect = 1 << 1,
        TrickleCharge = 1 << 2,
        OverheatedError = 1 << 3,
        PermanentBatteryError = 1 << 4,
        NonThinkPad = 1 << 5,
        WrongACAdapter = 1 << 6,
        HardwareAuthenticationError = 1 << 7
    }
}
