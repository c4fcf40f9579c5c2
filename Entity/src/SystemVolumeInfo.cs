namespace Entity
{
    /// <summary>
    /// One volume as read from WMI. Every value is kept as text, BootVolume and SystemVolume
    /// included ("True"/"False").
    /// </summary>
    public class SystemVolumeInfo
    {
        public string Caption { get; set; }
        public string DeviceID { get; set; }
        public string DriveType { get; set; }
        public string Label { get; set; }
        public string FileSystem { get; set; }
        public string BootVolume { get; set; }
        public string SystemVolume { get; set; }
        public string CaptionToCompareDisk { get; set; }   //Caption of the logical disk the volume is attached beside
    }
}
