/*
 * Reports whether System Restore is off by querying WMI in the root\DEFAULT namespace. Any
 * instance returned means it is enabled; no instance or a failed query means it is disabled.
 */
using System;
using Business.DataAccess.Interfaces;
using Entity;
using System.Management;

namespace Business.DataAccess
{
    public class ConfigurationHistoryData : Data, IConfigurationHistoryData
    {
        public bool IsSystemRestoreDisabled()
        {
            bool result = true;	//Assume System Restore is disabled
            try
            {
                //Retrieve information from System Restore WMI
                string query = "SELECT * FROM SystemRestore ";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\DEFAULT", query);
                // The searcher and the result collection are both disposed when the check ends.
                using (searcher)
                using (ManagementObjectCollection restorePoints = searcher.Get())
                    if (restorePoints.Count > 0) result = false; //System Restore is enabled
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
            }
            return result;
        }
    }
}
