/*
 * Groups system identity strings with a list of FPSMBiosMemoryDevice entries; MaxMemoryCapacity is
 * nullable, so an unreported capacity is distinct from zero.
 */
using System.Collections.Generic;

namespace Entity
{
    public class FPSMBiosInfo
    {
        public string ChassisType { get; set; }
        public string MachineType { get; set; }
        public string MachineTypeExtension { get; set; }
        public string Manufacturer { get; set; }
        public string MTM { get; set; }
        public string SN { get; set; }
        public long? MaxMemoryCapacity { get; set; }
        public List<FPSMBiosMemoryDevice> MemoryDevices { get; set; }
    }
}
