/*
 * Result of a predictive query: a device list, an Alert, display and update flags, and a
 * flags-style return code.
 */
using System;
using System.Collections.Generic;

namespace Entity
{
    public class PredictiveInfo
    {
        public List<PredictiveDeviceInfo> Devices { get; set; }
        public Alert Alert { get; set; }
        public bool OnlyUnsupportedDevices { get; set; }
        public bool ShowPredictiveScreen { get; set; }
        public bool UpdatedInfo { get; set; }
        public PredictiveInfoReturnCode ReturnCode { get; set; }

        [Flags]
        public enum PredictiveInfoReturnCode : uint
        {
            SUCCESS = 0x00000000,

            NOT_ALLOWED = 0x00000001,

            DISABLED_BY_ADMINISTRATOR = 0x40000000,

            INVALID = 0x80000000
        }

        /// <summary>
        /// Starting at INVALID keeps a result that is never filled in from reading as SUCCESS,
        /// which is zero.
        /// </summary>
        public PredictiveInfo()
        {
            ReturnCode = PredictiveInfoReturnCode.INVALID;
        }
    }
}
