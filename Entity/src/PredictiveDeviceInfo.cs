/*
 * One entry of PredictiveInfo.Devices, with an integer status, name and UDI identifiers, an Alert,
 * and its failed attributes joined into one string.
 */
namespace Entity
{
    public class PredictiveDeviceInfo
    {
        public int Status { get; set; }
        public string DeviceType { get; set; }
        public string DeviceName { get; set; }
        public string UDI { get; set; }
        public Alert Alert { get; set; }
        public string FailedAttributes { get; set; }
    }
}
