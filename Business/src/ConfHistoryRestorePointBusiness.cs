using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Aspect;

namespace Business
{
    /// <summary>
    /// Reads the System Restore points, keeps the last snapshot and an accumulated log on disk,
    /// and reports the points by the date they were created.
    /// </summary>
    [LogAspect]
    public class ConfHistoryRestorePointBusiness
    {
        /// <summary>
        /// Cap on entries reported per day.
        /// </summary>
        private const int PAGING_LENGH = 50;

        public static string PathSaveFileData
        {
            get
            {
                return Path.Combine(Util.ProgramDataLSCPath, "RestorePoint/data");
            }
        }
        public static string PathSaveFileLog
        {
            get
            {
                return Path.Combine(Util.ProgramDataLSCPath, "RestorePoint/log");
            }
        }

        /// <summary>
        /// Covers one calendar day: from midnight of the given day up to, but not including,
        /// midnight of the next day.
        /// </summary>
        public static List<Dictionary<String, String>> GetRestorePointDataByDay(String day, String month, String year)
        {
            DateTime dataParamI = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
            DateTime dataParamF = dataParamI.AddDays(1);

            return GetRestorePointData(dataParamI, dataParamF);
        }

        /// <summary>
        /// Covers one calendar month: from the 1st up to, but not including, the 1st of the
        /// following month.
        /// </summary>
        public static List<Dictionary<String, String>> GetRestorePointDataByMonth(String month, String year)
        {
            DateTime dataParamI = new DateTime(int.Parse(year), int.Parse(month), 1);
            DateTime dataParamF = dataParamI.AddMonths(1);

            return GetRestorePointData(dataParamI, dataParamF);
        }

        /// <summary>
        /// Passing DateTime.MinValue for both bounds is the signal that triggers a fresh WMI
        /// snapshot and comparison.
        /// </summary>
        public static List<Dictionary<String, String>> GetRestorePointData()
        {
            return GetRestorePointData(DateTime.MinValue, DateTime.MinValue);
        }

        private static List<Dictionary<String, String>> GetRestorePointData(DateTime dataParamI, DateTime dataParamF)
        {
            // Only the MinValue/MinValue pair queries System Restore, which needs an
            // administrator; any real range just reads the stored log.
            bool forcedData = dataParamI == DateTime.MinValue && dataParamF == DateTime.MinValue;
            List<RestorePoint> lstCurrentRestorePoints = new List<RestorePoint>();
            if (forcedData)
            {
                string query_ = "SELECT * FROM SystemRestore ";
                ManagementObjectSearcher searcherCurrent = new ManagementObjectSearcher(@"root\DEFAULT", query_);
                lstCurrentRestorePoints = GetListCurrent(searcherCurrent.Get());
            }
            return CompareListRestorePoints(lstCurrentRestorePoints, dataParamI, dataParamF, forcedData);
        }

        /// <summary>
        /// In the forced path the live points are compared with the saved snapshot by sequence
        /// number, and the new ones are added to the log. In any other path the result is only the
        /// stored log.
        /// </summary>
        private static List<Dictionary<String, String>> CompareListRestorePoints(List<RestorePoint> lstCurrentRestorePoints, DateTime dataParamI, DateTime dataParamF, bool forcedData)
        {
            List<RestorePoint> lstLastRestorePoints = new List<RestorePoint>();
            List<RestorePoint> newList = new List<RestorePoint>();

            if (forcedData)
            {
                lstLastRestorePoints = ConfHistorySoftwareChangeBusiness.GetListLast<RestorePoint>(PathSaveFileData);
                newList = lstCurrentRestorePoints.Where(x => !lstLastRestorePoints.Any(x1 => x1.SequenceNumber == x.SequenceNumber)).ToList();
                bool removed = lstLastRestorePoints.Any(x => !lstCurrentRestorePoints.Any(x1 => x1.SequenceNumber == x.SequenceNumber));
                // The new snapshot is written only when a point appeared or vanished.
                if (newList.Count > 0 || removed)
                {
                    SaveNewList(lstCurrentRestorePoints);
                }
            }

            List<RestorePointLOG> listlog = GetProgramRestorePoints(newList);

            // The log is saved before date filtering so entries outside the range are not lost
            // from the file.
            SaveListLog(listlog);
            if (!forcedData)
            {
                listlog = listlog.Where(o => o.DateEvent >= dataParamI && o.DateEvent < dataParamF).ToList();
            }
            return ProcessLOG(listlog);
        }

        /// <summary>
        /// Appends the new points to the saved log, each dated by its own creation time; a point
        /// already logged is not logged again. The result is newest first.
        /// </summary>
        private static List<RestorePointLOG> GetProgramRestorePoints(List<RestorePoint> newList)
        {
            List<RestorePointLOG> lstLOG = ConfHistorySoftwareChangeBusiness.GetListLast<RestorePointLOG>(PathSaveFileLog);
            foreach (var item in newList)
            {
                if (!lstLOG.Exists(l => l.SequenceNumber == item.SequenceNumber && l.DateEvent == item.DateEvent))
                {
                    lstLOG.Add(new RestorePointLOG
                    {
                        Description = item.Description,
                        SequenceNumber = item.SequenceNumber,
                        RestorePointType = item.RestorePointType,
                        EventType = item.EventType,
                        DateEvent = item.DateEvent
                    });
                }
            }
            return lstLOG.OrderByDescending(l => l.DateEvent).ToList();
        }

        private static void SaveNewList(List<RestorePoint> lstCurrentRestorePoints)
        {
            ConfHistorySoftwareChangeBusiness.SaveList(lstCurrentRestorePoints, Path.Combine(PathSaveFileData, "dataRestorePoint.fit"));
        }

        private static void SaveListLog(List<RestorePointLOG> listlog)
        {
            if (listlog.Count > 0)
            {
                ConfHistorySoftwareChangeBusiness.SaveList(listlog, Path.Combine(PathSaveFileLog, "logRestorePoint.fit"));
            }
        }

        /// <summary>
        /// Dates are formatted as MM/dd/yyyy. At most PAGING_LENGH entries are kept per day, and
        /// later entries for a full day are skipped.
        /// </summary>
        private static List<Dictionary<String, String>> ProcessLOG(List<RestorePointLOG> listlog)
        {
            List<Dictionary<String, String>> lst = new List<Dictionary<String, String>>();
            Dictionary<String, int> counter = new Dictionary<String, int>();
            String dateEvent;
            foreach (var item in listlog)
            {
                dateEvent = item.DateEvent.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                if (!counter.ContainsKey(dateEvent))
                {
                    counter.Add(dateEvent, 0);
                }
                if (counter[dateEvent] < PAGING_LENGH)
                {
                    Dictionary<String, String> listItem = new Dictionary<String, String>();

                    listItem["Description"] = item.Description;
                    listItem["RestorePointType"] = item.RestorePointType;
                    listItem["EventType"] = item.EventType;
                    listItem["Date"] = dateEvent;
                    listItem["Type"] = "RestorePoint";
                    listItem["Status"] = "information";
                    listItem.Add("DIV", "DIV");

                    lst.Add(listItem);
                    counter[dateEvent]++;
                }
            }
            return lst;
        }

        /// <summary>
        /// CreationTime is a CIM datetime; its first 14 characters are read as yyyyMMddHHmmss, so
        /// "20150302143005.000000-000" gives 2 March 2015 14:30:05. A record that does not parse is
        /// skipped.
        /// </summary>
        private static List<RestorePoint> GetListCurrent(ManagementObjectCollection managementObjectCollection)
        {
            List<RestorePoint> lst = new List<RestorePoint>();
            CultureInfo cultureInfoEnUs = new CultureInfo("en-US");
            foreach (ManagementObject record in managementObjectCollection)
            {
                try
                {
                    lst.Add(new RestorePoint
                    {
                        Description = Util.GetValue(record["Description"]),
                        SequenceNumber = Util.GetValue(record["SequenceNumber"]),
                        RestorePointType = Util.GetValue(record["RestorePointType"]),
                        EventType = Util.GetValue(record["EventType"]),
                        DateEvent = DateTime.ParseExact(Util.GetValue(record["CreationTime"]).Substring(0, 14), "yyyyMMddHHmmss", cultureInfoEnUs)
                    });
                }
                catch (Exception e) { ErrorHandler.getInstance().Handle(e); }
            }

            return lst;
        }
    }

    [Serializable]
    public class RestorePoint
    {
        public String Description { get; set; }
        public String SequenceNumber { get; set; }
        public String RestorePointType { get; set; }
        public String EventType { get; set; }
        public DateTime DateEvent { get; set; }
        public override string ToString()
        {
            return Description;
        }
    }

    [Serializable]
    public class RestorePointLOG
    {
        public String Description { get; set; }
        public String SequenceNumber { get; set; }
        public String RestorePointType { get; set; }
        public String EventType { get; set; }
        public DateTime DateEvent { get; set; }
        public override string ToString()
        {
            return Description;
        }
    }
}
