namespace Business
{
    using System;
    using System.Collections.Generic;
    using Entity;
    using global::Business.DataAccess.Interfaces;
    using global::Business.DataAccess;
    using Entity.Attribute;
    using Aspect;

    /// <summary>
    /// Business implementation for frontend calls about status.
    /// </summary>
    [LogAspect]
    [CanExecute]
    public class StatusBusiness : Business<List<StatusInfo>, IStatusData>
    {    
        /// <summary>
        /// Default constructor. It initialized StatusBusiness with default XmlData
        /// class.
        /// </summary>
        public StatusBusiness() : base()
        {
            this.Data = new StatusData();            
        }

        /// <summary>
        /// Constructor. Create a new instance of StatusBusiness passing new
        /// desired XmlData instance. 
        /// </summary>
        /// <param name="data">DataAccess instance.</param>
        public StatusBusiness(IStatusData data) : base(data)
        {
        }

        /// <summary>
        /// Update the status xml object list in memory.
        /// </summary>
        /// <param name="list">The list conatining the Status XML object.</param>
        public void ReplaceXMLInMemoryWithNewStatusList(List<StatusInfo> list)
        {
            this.Data.ReplaceXMLInMemoryWithNewStatusList(list);
        }

        /// <summary>
        /// Return all status information.
        /// </summary>
        /// <returns>Status information.</returns>
        [CanExecute]
        public override List<StatusInfo> GetInformation()
        {
            return this.Data.GetInformation();            
        }

        /// <summary>
        /// Return new status list.
        /// </summary>
        /// <returns>A list containing the new status.</returns>
        public List<StatusInfo> GetNewStatus()
        {
            return this.Data.NewStatusList();            
        }

        /// <summary>
        /// Return all status information from XML DOM.
        /// </summary>
        /// <param name="id">The module name.</param>
        /// <returns>Status information.</returns>
        public StatusInfo GetStatusValue(string id)
        {
            return this.Data.GetStatusValue(id);
        }

        /// <summary>
        /// Set a new status value and transfer it to the xml object in memory.
        /// </summary>
        /// <param name="status">The new status.</param>        
        public void SetStatusValue(StatusInfo status)
        {
            this.Data.SetStatusValue(status);
        }

        /// <summary>
        /// Save status information information.
        /// </summary>
        /// <param name="listStatus">Status to save.</param>
        public void SaveStatusInfo(List<StatusInfo> listStatus)
        {
            this.Data.SaveStatusInfo(listStatus);
        }

        /// <summary>
        /// Translate from ID to module name.
        /// </summary>
        /// <param name="id">ID to be translated.</param>
        /// <returns>Translated ID.</returns>
        public string TranslateFromId(string id)
        {
            return this.Data.TranslateFromId(id);
        }

        /// <summary>
        /// Delete status XML.
        /// </summary>
        public void Delete()
        {
            this.Data.Delete();
        }

        /// <summary>
        /// Called to update XMLDOM object in memory with status value passed. This method is NOT
        /// involved with transferring data.
        /// </summary>
        /// <param name="status">Status object.</param>
        public void UpdateXMLInMemory(StatusInfo status)
        {
            this.Data.UpdateXMLInMemory(status);
        }

        /// <summary>
        /// Dumps current XML status in memory to XML file.
        /// </summary>
        public void DumpXMLInMemoryToFile()
        {
            this.Data.DumpXMLInMemoryToFile();
        }

        /// <summary>
        /// This method takes in input from the editsettings page related to the business and deletes its values for statusxml.xml file.
        /// </summary>
        /// <param name="statusList">List of the current status values in statusxml.xml </param>
        /// <param name="businessType">the current business type.</param>
        /// <returns> true if the status values related to the current business are delete from statusxml.xml .</returns>
        public bool RemoveStatusByBusiness(IList<StatusInfo> statusList, Type businessType)
        {
            // Removes only the first entry whose Id matches the business's screen label. An
            // unknown type maps to an empty label, and nothing is removed.
            bool statusRemoved = false;
            string businessAlertLabel = this.GetAlertLabelByBusinessType(businessType);

            if (!string.IsNullOrEmpty(businessAlertLabel))
            {
                for (int i = 0; i < statusList.Count; i++)
                {
                    StatusInfo statusInfo = statusList[i];
                    if (statusInfo != null && !string.IsNullOrEmpty(statusInfo.Id) && StringUtil.Equals(statusInfo.Id, businessAlertLabel))
                    {
                        statusList.RemoveAt(i);
                        statusRemoved = true;
                        break;
                    }
                }
            }
            
            return statusRemoved;
        }

        private string GetAlertLabelByBusinessType(Type businessType)
        {
            string alertLabel = string.Empty;

            if (businessType == typeof(BatteryMonitorBusiness))
            {
                alertLabel = "batteryScreen";
            }
            else if (businessType == typeof(ProductRegistrationBusiness))
            {
                alertLabel = "productRegistrationScreen";
            }
            else if (businessType == typeof(StorageDeviceMonitorBusiness))
            {
                alertLabel = "hardDriveScreen";
            }
            else if (businessType == typeof(MemoryMonitorBusiness))
            {
                alertLabel = "memoryScreen";
            }
            else if (businessType == typeof(SoftwareUpdateBusiness))
            {
                alertLabel = "latestUpdatesScreen";
            }
            else if (businessType == typeof(DiagBusiness))
            {
                alertLabel = "hardwareCheckScreen";
            }
            else if (businessType == typeof(DeviceManagerBusiness))
            {
                alertLabel = "deviceManagerScreen";
            }
            else if (businessType == typeof(WarrantyBusiness))
            {
                alertLabel = "warrantyScreen";
            }
            else if (businessType == typeof(PredictiveMonitorBusiness))
            {
                alertLabel = "predictiveScreen";
            }

            return alertLabel;
        }
    }
}
