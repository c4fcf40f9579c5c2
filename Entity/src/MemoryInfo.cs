using System;
using System.Collections.Generic;

namespace Entity
{
    /// <summary>
    /// Memory summary for the machine, with one entry for each physical module in
    /// lstPhysicalMemories.
    /// </summary>
    public class MemoryInfo
    {
        public long totalMachineMemory { get; set; }
        public long maxSlotMemory { get; set; }
        public long maxMemory { get; set; }
        public int numberOfSlots { get; set; }
        public List<PhysicalMemoryInfo> lstPhysicalMemories { get; set; }

        //Returns the description of alert 
        public Alert Alert { get; set; }


        [Flags]
        public enum MemoryInfoReturnCode : uint
        {
            SUCCESS = 0,            
            DISABLED_BY_ADMINISTRATOR = 0x40000000, //administrator has disabled this module via RegistryManagement's SystemUpdateUserSettings
            INVALID = 0x80000000
        }

        //Returns the return codes.
        public MemoryInfoReturnCode ReturnCode { get; set; }

        /// <summary>
        /// INVALID until the collector sets a real result.
        /// </summary>
        public MemoryInfo()
        {
            //Init the return code to INVALID, as it has not been executed at all yet.
            ReturnCode = MemoryInfoReturnCode.INVALID;
        }
    }
}
