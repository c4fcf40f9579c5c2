/*
 * One entry of FPSMBiosInfo.MemoryDevices; Speed and Size are nullable, so an unreported reading
 * is not taken as zero.
 */
namespace Entity
{
    public class FPSMBiosMemoryDevice
    {
        public string FormFactor { get; set; }
        public string DeviceLocator { get; set; }
        public string BankLocator { get; set; }
        public string MemoryType { get; set; }
        public int? Speed { get; set; }
        public string MemoryManufacturer { get; set; }
        public long? Size { get; set; }
        public string SerialNumber { get; set; }
    }
}
