using System.Collections.Generic;
namespace Entity
{

   
    /// <summary>
    /// Update state from Windows and from System Update; Alerts can hold several alerts at once.
    /// </summary>
    public class SoftwareUpdatesInfo
    {

        /// Values from Windows
        public string winDtLastUpdate { get; set; }
        public string winAutoDownloadUpdates { get; set; }
        public string PreLoad { get; set; }
        public string winIDStatus { get; set; }

        //Values for ThinkVantage System Updates
        public string tvsuInstalled{ get; set; }
        public string tvsuApp{ get; set; }
        public string tvsuDtLastUpdate{ get; set; }

        //Returns the description of alert 
        public List<Alert> Alerts { get; set; }


        //Returns the return codes.
        public SoftwareUpdatesCodeEnum ReturnCode { get; set; }


        /// <summary>
        /// Same high-bit layout as the other module result codes.
        /// </summary>
        [System.Flags]
        public enum SoftwareUpdatesCodeEnum : uint
        {
           
            SUCCESS = 0,            
            DISABLED_BY_ADMINISTRATOR = 0x40000000, //administrator has disabled this module via RegistryManagement's SystemUpdateUserSettings
            INVALID = 0x80000000
        }

        /// <summary>
        /// INVALID until the collector sets a real result.
        /// </summary>
        public SoftwareUpdatesInfo()
        {
            //Init the return code to INVALID, as it has not been executed at all yet.
            ReturnCode = SoftwareUpdatesCodeEnum.INVALID;
        }
    }
}
