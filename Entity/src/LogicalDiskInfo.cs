namespace Entity
{
    /// <summary>
    /// One logical disk (partition or volume) of a storage device. Size and FreeSpace are byte
    /// counts; an unallocated area is listed with no volume name, so it raises no alert.
    /// </summary>
    public class LogicalDiskInfo
    {
        public string DeviceID { get; set; }
        public string Dsk_DeviceID { get; set; }     //DeviceID of the storage device that holds it
        public string Caption { get; set; }          //For example, "C:"
        public string FileSystem { get; set; }
        public string VolumeName { get; set; }
        public long Size { get; set; }               //Represented in bytes
        public long FreeSpace { get; set; }          //Represented in bytes
        public bool BootVolume { get; set; }
        public Alert Alert { get; set; }
    }
}
