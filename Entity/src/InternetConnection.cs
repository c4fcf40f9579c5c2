/*
 * Describes one network adapter and its connection, mostly as string properties, plus two
 * radio-state booleans and a panel switch. A nested flag enum reports how collection went. The
 * constructor sets it to INVALID, so an object whose ReturnCode was never set still reads as not
 * filled.
 */
namespace Entity
{
    public class InternetConnection
    {
        ///the properties we get from WMI
        public string DeviceName { get; set; }
        public string DeviceId { get; set; }
        public string AdapterType { get; set; }
        public string MacAddress { get; set; }
        public string ConnectionID { get; set; }
        public string Status { get; set; }
        public string IsConnectedToInternet { get; set; }
        public string TypeAccess { get; set; }
        public string IP { get; set; }
        public string Mask { get; set; }
        public string DefaultGateway { get; set; }
        public string DNSDomain { get; set; }
        public string NetworkType { get; set; }
        public string WirelessSecurity { get; set; }
        public string WirelessName { get; set; }
        public string AccessConnectionPath { get; set; }
        public string Speed { get; set; }
        public string DHCPServer { get; set; }
        public string DHCPEnabled { get; set; }
        public string DriverProvider { get; set; }
        public string DriverVersion { get; set; }
        /// <summary>
        /// Hardware and software radio states are separate booleans, so the two can disagree.
        /// </summary>
        public bool HardwareRadioState { get; set; }
        public bool SoftwareRadioState { get; set; }
        public bool ShowPanel { get; set; }

        /// <summary>
        /// The two non-zero codes use bits 30 and 31, leaving the lower bits free; 0xC0000000
        /// carries both. SUCCESS is 0, so test it by equality, because HasFlag with a zero value is
        /// always true.
        /// </summary>
        [System.Flags]
        public enum InternetConnectionCodeEnum : uint
        {
            SUCCESS = 0,            
            DISABLED_BY_ADMINISTRATOR = 0x40000000, //administrator has disabled this module via RegistryManagement's SystemUpdateUserSettings
            INVALID = 0x80000000
        }

        //Returns the return codes.
        public InternetConnectionCodeEnum ReturnCode { get; set; }


        public InternetConnection()
        {
            //Init the return code to INVALID, as it has not been executed at all yet.
            ReturnCode = InternetConnectionCodeEnum.INVALID;
        }
    }
}
