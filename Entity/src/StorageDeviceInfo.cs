using System;
using System.Collections.Generic;
namespace Entity
{
    /// <summary>
    /// One physical drive along with its logical disks. Sizes are kept as strings, so they must be
    /// parsed before doing arithmetic.
    /// </summary>
    public class StorageDeviceInfo
    {
        public StorageDeviceInfo()
        {
            // INVALID until the collector sets a real result; read failures are added as separate
            // bits.
            ReturnCode = StorageDeviceInfoReturnCode.INVALID;
        }

        public string Caption { get; set; }
        public string DeviceID { get; set; }        //For example, "PHYSICALDRIVE0"
        public bool Removable { get; set; }         //If SSD, this is always false            
        public string FreeSpace { get; set; }       //Represented in bytes            
        public string Size { get; set; }            //Represented in bytes      
        public string Status { get; set; }
        public string SerialNumber { get; set; } 
        public string FirmwareRevision { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public bool Primary { get; set; }           //If virtual Optimus device (i.e. only damaged HDD)
        public List<LogicalDiskInfo> LogicalDisks { get; set; }

        /// <summary>
        /// Read failures combine as flags, e.g. a missing size and model give 0x88.
        /// </summary>
        [Flags]
        public enum StorageDeviceInfoReturnCode : uint
        {
            SUCCESS = 0,
            UNABLE_TO_READ_CAPTION = 1 << 0,
            UNABLE_TO_READ_DEVICE_ID = 1 << 1,
            UNABLE_TO_READ_FREE_SPACE = 1 << 2,
            UNABLE_TO_READ_SIZE = 1 << 3,
            UNABLE_TO_READ_SERIAL_NUMBER = 1 << 4,
            UNABLE_TO_READ_FIRMWARE_REVISION = 1 << 5,
            UNABLE_TO_READ_MANUFACTURER = 1 << 6,
            UNABLE_TO_READ_MODEL = 1 << 7,
            DISABLED_BY_ADMINISTRATOR = 0x40000000, //administrator has disabled this module via RegistryManagement's SystemUpdateUserSettings
            INVALID = 0x80000000
        }

        //Returns the return codes.
        public StorageDeviceInfoReturnCode ReturnCode { get; set; }
        
    }
}
