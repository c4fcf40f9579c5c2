/*
 * Holds battery state in two forms: a struct of independent boolean flags, and a 64-bit flag enum
 * whose members sit at fixed, non-adjacent bit positions.
 */
using System;

namespace Entity
{
    //Define Battery Status
    public struct BatteryInfomation
    {
        public bool FCC_RUNNING;
        public bool MAIN_BAT_BAD;
        public bool SECOND_BAT_BAD;
        public bool STORAGE_MODE;
        public bool ILLEGAL_BAT;
        public bool BAT_FAILURE;
        public bool BAT_72HRs;
        public bool FAST_CHARGE;
        public bool RESERVED_GET_MODE;
    }

    /// <summary>
    /// Bits are tested by masking. For example, a value of 24 (8 | 16) means
    /// Primary_Battery_Status_Bad and Secondary_Battery_Status_Bad are both set, while None (0)
    /// means no listed bit is set.
    /// </summary>
    [Flags]
    public enum EM9BateryStatusEnum: long
    {
        None = 0,
        Primary_Battery_Status_Bad = 1 << 3,
        Primary_Battery_Status_Illegal = 1 << 7,
        Primary_Battery_Status_Exhaustion = 1 << 8, 
        Secondary_Battery_Status_Bad = 1 << 4,
        Secondary_Battery_Status_Illegal = 1 << 10,
        Secondary_Battery_Status_Exhaustion = 1 << 13,
        Dual_Battery_Support = 1 << 14
    }
}
