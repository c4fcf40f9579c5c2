/*
 * Builds ConfigurationHistoryInfo, filling in real data only when running as the service;
 * otherwise it returns an object flagged as fallback. In the service, the restore check comes from
 * dataAccess. GetConfHistoryForcedData then runs six collectors in a fixed order, each in its own
 * try, so a failure in one is reported to ErrorHandler without stopping the rest.
 */
using System;
using Aspect;
using Business.DataAccess;
using Entity;
using Entity.Attribute;
using Task = System.Threading.Tasks.Task;

namespace Business
{
    [CanExecute]
    [LogAspect]
    public class ConfigurationHistoryBusiness : Business<ConfigurationHistoryInfo, DataAccess.Interfaces.IConfigurationHistoryData>
    {
        /// <summary>
        /// Uses the concrete ConfigurationHistoryData; the other constructor lets a caller supply
        /// any implementation.
        /// </summary>
        public ConfigurationHistoryBusiness()
        {
            this.dataAccess = new DataAccess.ConfigurationHistoryData();
        }

        public ConfigurationHistoryBusiness(DataAccess.Interfaces.IConfigurationHistoryData data) : base(data)
        {

        }

        [CanExecute]
        public override ConfigurationHistoryInfo GetInformation()
        {
            var history = new ConfigurationHistoryInfo();
            // Outside the service nothing is queried, and SystemRestoreDisabled keeps its default.
            if (StaticFields.IsService)
            {
                history.SystemRestoreDisabled = dataAccess.IsSystemRestoreDisabled();
                GetConfHistoryForcedData();
            }
            else
            {
                history.IsFallback = true;
            }
            return history;
        }

        /// <summary>
        /// Public and static, so it can run without an instance. It returns nothing, and a failure
        /// in one collector is logged before the next one runs.
        /// </summary>
        public static void GetConfHistoryForcedData()
        {
            //Each process fills the static values of the ConfigurationHistoryInfo object
            try
            {
                ConfHistoryCriticalEvents.GetCriticalEventsData();
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
            }
            try
            {
                ConfHistorySoftwareChangeBusiness.GetProgramSoftwareChangeData();
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
            }
            try
            {
                ConfHistoryRestorePointBusiness.GetRestorePointData();
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
            }
            try
            {
                ConfHistoryStartupBusiness.GetProgramStartupData();
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
            }
            try
            {
                ConfHistoryHardwareChangeBusiness.GetProgramHardwareChangeData();
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
            }
            try
            {
                ConfHistoryInitServiceBusiness.GetProgramInitServiceData();
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
            }
        }
    }
}
