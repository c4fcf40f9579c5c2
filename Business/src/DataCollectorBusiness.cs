/*
 * Manages Windows Performance Logs and Alerts collector sets through the PLA COM interop.
 * AddDataCollector creates an alert set that writes to the event log when its threshold is
 * crossed. RunDataCollector, StopDataCollector and RemoveDataCollector look a set up by name to
 * start, stop or delete it. RunDataCollector starts only a stopped set and then registers an event
 * log through EventLogBusiness with the injected factory. Every method except RemoveDataCollector
 * reports failures to ErrorHandler and returns normally.
 */
using DataInterface;
using PlaLibrary;
using System;
using System.Runtime.InteropServices;

namespace Business
{
    public class DataCollectorBusiness
    {
        private IDataFactory DataFactory
        {
            get;
            set;
        }

        public DataCollectorBusiness(IDataFactory dataFactory)
        {
            DataFactory = dataFactory;
        }

        public void AddDataCollector(string dataCollectorName, string threshold, uint sampleInterval, bool start)
        {
            try
            {
                IDataCollectorSet dataCollectorSet = new DataCollectorSetClass();
                IAlertDataCollector eventLogCounter = (IAlertDataCollector)dataCollectorSet.DataCollectors.CreateDataCollector(DataCollectorType.plaAlert);
                // The one name is reused as display name, description, keyword and trigger, so a
                // crossed threshold starts this same set.
                eventLogCounter.name = dataCollectorName;
                eventLogCounter.EventLog = true;
                dataCollectorSet.DisplayName = eventLogCounter.name;
                dataCollectorSet.Description = eventLogCounter.name;
                dataCollectorSet.DataCollectors.Add(eventLogCounter);
                string[] strAlertThresholds = { threshold };
                eventLogCounter.AlertThresholds = strAlertThresholds;
                eventLogCounter.TriggerDataCollectorSet = eventLogCounter.name;
                eventLogCounter.SampleInterval = sampleInterval;
                // Output folders are named by date followed by a running number.
                dataCollectorSet.SubdirectoryFormatPattern = "yyyyMMdd\\-NNNNNN";
                dataCollectorSet.Keywords = new string[] { eventLogCounter.name };
                // Everyone may read and start the set, which the memory read does in the user's
                // process, but not change or delete it.
                dataCollectorSet.Security = "O:BAG:S-1-5-21-3157723417-3947728166-1804243203-513D:AI(A;;FA;;;SY)(A;;FA;;;BA)(A;;FRFX;;;WD)(A;;FR;;;LU)(A;;0x1301ff;;;S-1-5-80-2661322625-712705077-2999183737-3043590567-590698655)(A;ID;FA;;;SY)(A;ID;FA;;;BA)(A;ID;0x1200ab;;;LU)(A;ID;FR;;;AU)(A;ID;FR;;;LS)(A;ID;FR;;;NS)";
                // The first commit only validates the definition; the second creates the set under
                // service\name, or updates it if it already exists.
                dataCollectorSet.Commit(@"service\" + eventLogCounter.name, null, CommitMode.plaValidateOnly);
                dataCollectorSet.Commit(@"service\" + eventLogCounter.name, null, CommitMode.plaCreateOrModify);

                // Starting goes through RunDataCollector, which queries the set by name and does
                // nothing unless the set is stopped.
                if (start)
                {
                    RunDataCollector(eventLogCounter.name);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
            }
        }


        public void RunDataCollector(string dataCollectorName)
        {
            try
            {
                IDataCollectorSet dataCollectorSet = new DataCollectorSetClass();
                dataCollectorSet.Query(dataCollectorName, null);
                // Only a stopped set is started, so a set that is already running is left alone
                // and no second event log is added.
                if (dataCollectorSet.Status == DataCollectorSetStatus.plaStopped)
                {
                    // false asks for an asynchronous start, so the call returns without waiting
                    // for the set to run.
                    dataCollectorSet.start(false);
                    new EventLogBusiness(DataFactory).AddEventLog(dataCollectorName);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
            }
        }


        public void StopDataCollector(string dataCollectorName)
        {
            try
            {
                IDataCollectorSet dataCollectorSet = new DataCollectorSetClass();
                dataCollectorSet.Query(dataCollectorName, null);
                if (dataCollectorSet.Status == DataCollectorSetStatus.plaRunning)
                {
                    // true makes Stop wait until the set has stopped.
                    dataCollectorSet.Stop(true);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
            }
        }

        /// <summary>
        /// A running set is stopped first; the set is deleted whether it was running or stopped.
        /// COM errors with this code are swallowed and all others are rethrown, unlike the other
        /// methods.
        /// </summary>
        public void RemoveDataCollector(string NameAlert)
        {
            try
            {
                IDataCollectorSet dataCollectorSet = new DataCollectorSetClass();
                dataCollectorSet.Query(NameAlert, null);
                if (dataCollectorSet.Status == DataCollectorSetStatus.plaRunning)
                {
                    //STOP IT
                    dataCollectorSet.Stop(true);
                }
                dataCollectorSet.Delete();
            }
            catch (COMException ex)
            {
                if (ex.ErrorCode != Convert.ToInt32("0x80300002", 16))
                {
                    throw;
                }
            }
        }
    }
}
