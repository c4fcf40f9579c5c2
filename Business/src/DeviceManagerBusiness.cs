using Aspect;
using Business.DataAccess;
using Business.DataAccess.Interfaces;
using Entity;
using Entity.Attribute;
using System.Collections.Generic;
using System.Linq;

namespace Business
{
	/// <summary>
	/// Device Manager Business
	/// </summary>
	[LogAspect]
	[CanExecuteAttribute]
	public class DeviceManagerBusiness : Business<List<DeviceManagerInfo>, IDeviceManagerData>
	{
        private const string ALERT = "DeviceManagerAlertProblem";
        DeviceManagerData data;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public DeviceManagerBusiness()
		{
            dataAccess = new DeviceManagerData();
		}

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceManagerBusiness(IDeviceManagerData dmData)
            : base(dmData)
        {            
        }

        /// <summary>
        /// Verify if the class is valid
        /// </summary>
        /// <returns>true if [is valid]</returns>
        public override bool IsValid()
        {
            // Besides the base checks, the monitor settings must enable device-manager alerts.
            // These settings are read again on every call.
            return base.IsValid() && new SettingsMonitorBusiness(new Data.DataFactory()).GetInformation(true).AlertDeviceManager;
        }

        /// <summary>
        /// Gets the custom flag
        /// </summary>
        /// <returns>DeviceManager flag</returns>
        public override CustomFlagsEnum GetFlag()
        {
            return CustomFlagsEnum.Checkup_ShowDeviceManager;
        }

        /// <summary>
        /// Gets the main alert
        /// </summary>
        /// <param name="alerts">The list of alerts</param>
        /// <param name="result">The business class information</param>
        /// <returns>an alert about DeviceManager</returns>
        public override Alert GetMainAlert(List<Alert> alerts, List<DeviceManagerInfo> result)
        {
            Alert alert = null;

            // Only the first row's alert is considered, and every row carries the same alert Id.
            // Alerts must not be null.
            if (result != null && result.Count > 0 && result[0].Alert != null)
            {
                // Marked new only when no existing alert has the same Id.
                if (!alerts.Any(a => a.Id == result[0].Alert.Id))
                {
                    result[0].Alert.IsNewAlert = true;
                }

                // An existing alert with this Id and a RemindMeType above -1 suppresses it, and
                // null is returned.
                if (!alerts.Any(a => a.RemindMeType > -1 && a.Id == result[0].Alert.Id))
                {
                    alert = result[0].Alert;
                }

            }


            return alert;
        }      

		/// <summary>
		/// Return a list of DeviceManager information
		/// </summary>
		/// <returns>a list of DeviceManager information</returns>
        [CanExecuteAttribute]
		public override List<DeviceManagerInfo> GetInformation()
		{
            // Each returned row gets an alert before return codes are computed.
            List<DeviceManagerInfo> results = ErrorHandler.getInstance().TryExecute<List<DeviceManagerInfo>>(dataAccess.GetDeviceManager, new List<DeviceManagerInfo>());

            foreach (DeviceManagerInfo row in results)
            {
                GetAlert(row);
            }

            GetReturnCode(results);

			return results;
		}

        /// <summary>
        /// Get the return code of DeviceManager
        /// </summary>
        /// <param name="list">the list of DeviceManager info</param>
        private void GetReturnCode(List<DeviceManagerInfo> list)
        {
            foreach (DeviceManagerInfo info in list)
            {
                if(string.IsNullOrEmpty(info.DeviceId))
                    info.ReturnCode |= DeviceManagerInfo.DeviceManagerReturnCode.UNABLE_TO_READ_DEVICE_ID;
                if(string.IsNullOrEmpty(info.Name))
                    info.ReturnCode |= DeviceManagerInfo.DeviceManagerReturnCode.UNABLE_TO_READ_DEVICE_NAME;
                if(string.IsNullOrEmpty(info.Status))
                    info.ReturnCode |= DeviceManagerInfo.DeviceManagerReturnCode.UNABLE_TO_READ_DEVICE_STATUS;
		        // Calls base.IsValid, so DISABLED_BY_ADMINISTRATOR reflects only the base checks and not the
		        // monitor setting tested in IsValid.
		        if(!base.IsValid())
                    info.ReturnCode |= DeviceManagerInfo.DeviceManagerReturnCode.DISABLED_BY_ADMINISTRATOR;
		
                // Masking with int.MaxValue clears the top bit and keeps only the low 31 bits of
                // the code.
                info.ReturnCode &= (DeviceManagerInfo.DeviceManagerReturnCode)int.MaxValue;
		    }

        }

        /// <summary>
        /// Gets the information for alerts
        /// </summary>
        /// <param name="deviceManager">The DeviceManager information class</param>
        private void GetAlert(DeviceManagerInfo deviceManager)
        {
            // The fixed Id "DeviceManager" is what GetMainAlert matches against existing alerts.
            Alert alert = new Alert();
            alert = new Alert();
            alert.Id = "DeviceManager";
            alert.Title = "DeviceManagerAlert";
            alert.Category = "DeviceManager";
            alert.Module = "deviceManagerScreen";
            alert.Menu = "checkup";
            alert.ImgToken = "deviceManagerAlert";
            alert.TargetPipe = null;
            alert.Ignored = false;
            alert.Visible = true;
            alert.Type = "NonCritical";
            alert.Description = ALERT;

            deviceManager.Alert = alert;
        }
	}

}
