namespace Business
{
    using Entity;
    using Aspect;

    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Shared data for all business instancies.
    /// </summary>
    [LogAspect]
    public class StaticFields
    {

        /// <summary>
        /// The MainAlerts cannot be read/updated by more than one business at the time. This lock will be shared by all
        /// intancies of Alert*Business.
        /// </summary>
        private static readonly object mainAlertLock = new object();

        /// <summary>
        /// Requests information for each thread. Each instance of Alert*Business will have a different
        /// thread.
        /// </summary>
        private static readonly object requestInfoLock = new object();

        /// <summary>
        /// Keep a dictionary between threads ID and request information. It is needed because the requeststart and end
        /// are recieved by IPC in one different object instance than the one processing the query.
        /// </summary>
        private static Dictionary<Thread, RequestInformation> requestInformation =
            new Dictionary<Thread, RequestInformation>();

        /// <summary>
        /// Check if the current application is a service.
        /// </summary>
        private static bool isService = false;

        private static List<Alert> alertsXML;

        private static List<Alert> mainAlerts;

        /// <summary>
        ///This is used to store which diag is running
        /// </summary>
        private static volatile DiagBusiness runningBusiness = null;

        /// <summary>
        ///This is used to store which diag is waiting
        /// </summary>
        private static volatile DiagBusiness waitingBusiness = null;

        /// <summary>
        ///This is used to store diag event
        /// </summary>
        private static Semaphore diagSemaphore = new Semaphore(1,1);

        /// <summary>
        /// Gets or sets the request information of the current thread.
        /// </summary>
        public static RequestInformation CurrentRequestInformation
        {
            get
            {
                RequestInformation info = null;
                if (Thread.CurrentThread != null)
                    lock (requestInfoLock)
                    {
                        // A thread with no entry gets null.
                        requestInformation.TryGetValue(Thread.CurrentThread, out info);
                    }
                else
                    return null;
                return info;
            }
            set
            {
                if (Thread.CurrentThread != null)
                    lock (requestInfoLock)
                    {
                        requestInformation[Thread.CurrentThread] = value;
                    }
            }
        }

        /// <summary>
        /// Remove current request ID for the current thread.
        /// </summary>
        public static void RemoveCurrentRequestInformation()
        {
            // The dictionary is read only under the lock, as other threads may be writing it.
            if (Thread.CurrentThread != null)
                lock (requestInfoLock)
                {
                    if (requestInformation.ContainsKey(Thread.CurrentThread))
                        requestInformation.Remove(Thread.CurrentThread);
                }
        }

        /// <summary>
        /// Clears all Main Alerts.
        /// </summary>
        public static void ClearMainAlerts()
        {
            lock (mainAlertLock)
            {
                StaticFields.MainAlerts = null;
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether if it is a service.
        /// </summary>
        /// <value>true if it is a servce.</value>
        public static bool IsService
        {
            get { return isService; }
            set { isService = value; }
        }

        /// <summary>
        ///Gets or sets the running diag business
        /// </summary>
        public static DiagBusiness RunningBusiness
        {
            get
            {
                return runningBusiness;
            }
            set
            {
                runningBusiness=value;
            }
        }

        /// <summary>
        ///Gets or sets the waiting diag business
        /// </summary>
        public static DiagBusiness WaitingBusiness
        {
            get
            {
                return waitingBusiness;
            }
            set
            {
                waitingBusiness = value;
            }
        }

        /// <summary>
        /// Gets or sets the diag semaphore
        /// </summary>
        public static Semaphore DiagSemaphore
        {
            get { return diagSemaphore; }
            set { diagSemaphore = value; }
        }

        /// <summary>
        /// Created lazily; callers access it while holding mainAlertLock.
        /// </summary>
        private static List<Alert> MainAlerts
        {
            get
            {
                if (StaticFields.mainAlerts == null)
                {
                    StaticFields.mainAlerts = new List<Alert>();
                }

                return StaticFields.mainAlerts;
            }
            set
            {
                StaticFields.mainAlerts = value;
            }
        }

        public static List<Alert> AlertsXML
        {
            get
            {
                if (StaticFields.alertsXML == null)
                {
                    // Loaded from the alert file on first access.
                    StaticFields.alertsXML = AlertFileWriter.GetAlertList();
                }

                return StaticFields.alertsXML;
            }
            set
            {
                StaticFields.alertsXML = value;
            }
        }

        /// <summary>
        /// Only in the service process: replaces this category's main alert and updates its module
        /// status. The status file is written only when the status changes; without an alert the
        /// status becomes "None".
        /// </summary>
        public static void UpdateAlert(Alert alert, string alertCategory)
        {
            if (isService)
            {
                lock (mainAlertLock)
                {
                    StatusBusiness statusBusiness = new StatusBusiness();
                    StatusInfo statusInfo = statusBusiness.GetStatusValue(AlertCategoryTypeToModule.GetModule(alertCategory));
                    Alert oldAlert = StaticFields.MainAlerts.Find(x => StringUtil.Equals(x.Category, alertCategory));

                    if (statusInfo != null)
                    {
                        string oldStatus = statusInfo.Status;
                        statusInfo.Status = "None";
                        if (oldAlert != null)
                        {
                            StaticFields.MainAlerts.Remove(oldAlert);
                        }

                        if (alert != null)
                        {
                            StaticFields.MainAlerts.Add(alert);
                            statusInfo.Status = alert.Type;
                        }

                        if (!StringUtil.Equals(statusInfo.Status, oldStatus))
                        {
                            statusBusiness.UpdateXMLInMemory(statusInfo);
                            statusBusiness.DumpXMLInMemoryToFile();
                        }
                    }
                    else if (alert != null)
                    {
                        StatusInfo newStatusInfo = StaticFields.GetNewStatusInfo(
                            statusBusiness, AlertCategoryTypeToModule.GetModule(alertCategory));
                        if (newStatusInfo != null)
                        {
                            newStatusInfo.Status = alert.Type;
                            StaticFields.MainAlerts.Add(alert);
                            List<StatusInfo> statusInfoList = statusBusiness.GetInformation();
                            statusInfoList.Add(newStatusInfo);
                            statusBusiness.SaveStatusInfo(statusInfoList);
                        }
                    }
                }
            }
        }

        private static StatusInfo GetNewStatusInfo(StatusBusiness statusBusiness, string statusId)
        {
            List<StatusInfo> allStatus = statusBusiness.GetNewStatus();
            StatusInfo searchStatusInfo = null;
            foreach (StatusInfo status in allStatus)
            {
                if (StringUtil.Equals(status.Id, statusId))
                {
                    searchStatusInfo = status;
                    break;
                }
            }
            return searchStatusInfo;
        }

        public static void UpdateAlertsXMLList(string alertID, int index)
        {
            // An empty list is reset so that the getter reloads it from the file.
            if (AlertsXML.Count == 0)
            {
                AlertsXML = null;
            }
            Alert alert = AlertsXML.Find(x => StringUtil.Equals(x.Id, alertID));
            if (alert != null)
            {
                alert.RemindMeType = index;
            }
        }
    }
}
