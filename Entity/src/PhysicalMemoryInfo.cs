/*
 * Describes one memory module (label, capacity, maximum capacity, maker, type, speed, serial and
 * locator) plus a flag enum recording which fields could not be read. The constructor starts
 * ReturnCode at INVALID, and it stays there until the code that fills the object sets it.
 */
using System;

namespace Entity
{
    public class PhysicalMemoryInfo
    {
        public bool Onboard { get; set; }
        public string BankLabel { get; set; }
        public long Capacity { get; set; }
        public long MaxCapacity { get; set; }
        public string Manufacturer { get; set; }
        public string MemoryType { get; set; }
        public int Speed { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceLocator { get; set; }

        /// <summary>
        /// Read failures use bits 0-6 and can be combined. For example, 0x12 means capacity (2) and
        /// speed (16) could not be read. INVALID, at bit 31, stays clear of these.
        /// </summary>
        [Flags]
        public enum PhysicalMemoryInfoReturnCode : uint
        {
            SUCCESS = 0,
            UNABLE_TO_READ_BANKLABEL = 1 << 0,
            UNABLE_TO_READ_CAPACITY = 1 << 1,
            UNABLE_TO_READ_MANUFACTURER = 1 << 2,
            UNABLE_TO_READ_MEMORYTYPE = 1 << 3,
            UNABLE_TO_READ_SPEED = 1 << 4,
            UNABLE_TO_READ_SERIALNUMBER = 1 << 5,
            UNABLE_TO_READ_DEVICELOCATOR = 1 << 6,
            INVALID = 0x80000000
        }

        //Returns the return codes.
        public PhysicalMemoryInfoReturnCode ReturnCode { get; set; }

        public PhysicalMemoryInfo()
        {
            //Init the return code to INVALID, as it has not been executed at all yet.
            ReturnCode = PhysicalMemoryInfoReturnCode.INVALID;
        }
    }
}
