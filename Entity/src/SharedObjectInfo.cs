using System;

namespace Entity
{
    /// <summary>
    /// One shared folder or printer; Type holds a FileAndPrinterEnum value.
    /// </summary>
    public class SharedObjectInfo
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Description { get; set; }
        public string ReturnValue { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// Read failures combine as flags; the high bits mark a disabled module or a record that
        /// was never filled.
        /// </summary>
        [Flags]
        public enum SharedObjectInfoReturnCodeEnum : uint
        {
            SUCCESS = 0,
            UNABLE_TO_READ_NAME = 1 << 0,
            UNABLE_TO_READ_PATH = 1 << 1,
            UNABLE_TO_READ_DESCRIPTION = 1 << 2,
            DISABLED_BY_ADMINISTRATOR = 0x40000000, //administrator has disabled this module via RegistryManagement's SystemUpdateUserSettings
            INVALID = 0x80000000
        }

        //Returns the return codes.
        public SharedObjectInfoReturnCodeEnum ReturnCode { get; set; }

        /// <summary>
        /// INVALID until the collector sets a real result.
        /// </summary>
        public SharedObjectInfo()
        {
            //Init the return code to INVALID, as it has not been executed at all yet.
            ReturnCode = SharedObjectInfoReturnCodeEnum.INVALID;
        }
    }
}
