/*
 * Builds a month's configuration history by merging rows from six sources: critical events,
 * software, restore points, startup, hardware and services. Each row is reduced to a date, a
 * calendar type, a status and a DIV field, and the list is sorted by date. For critical events,
 * ConfHistoryCriticalEvents queries the Windows Application event log through WMI and compares it
 * with an XML snapshot under the program-data folder. Events that appeared since the snapshot are
 * added to a growing XML log, and monthly or daily queries read that saved log. Only the forced,
 * no-argument run adds entries to that log, so it has to run before date queries can show anything
 * new.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Globalization;
using Aspect;
using System.Management;
using System.IO;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Security.Principal;
using WindowsRegistry;
using System.Net.NetworkInformation;
using PlaLibrary;
using System.Net.Sockets;
using IWshRuntimeLibrary;
using System.Net.Configuration;
using System.ServiceProcess;

namespace Business
{
    /// <summary>
    /// Static entry point that merges all history sources into one calendar list.
    /// </summary>
    [LogAspect]
    public static class ConfHistoryBusiness
    {
        /// <summary>
        /// month and year are passed unchanged to every source, so each source must accept the same
        /// strings. A source that throws adds no rows, and the others still run.
        /// </summary>
        public static List<Dictionary<String, String>> GetConfHistoryData(String month, String year)
        {

            List<Dictionary<String, String>> lst = new List<Dictionary<String, String>>();
            List<Dictionary<String, String>> items = new List<Dictionary<String, String>>();
            Dictionary<String, String> listItem = new Dictionary<String, String>();
            List<Dictionary<string, string>> sourceRows = null;

            try
            {
                // Each source gets its own try block, so an error in one is passed to ErrorHandler
                // and only that source's rows are missing.
                try
                {
                    sourceRows = ConfHistoryCriticalEvents.GetCriticalEventsDataByMonth(month, year);
                    if (sourceRows != null && sourceRows.Count > 0)
                    {
                        items.AddRange(sourceRows);
                    }
                }
                catch (Exception e) { ErrorHandler.getInstance().Handle(e); }

                sourceRows = null;

                try
                {
                    sourceRows = ConfHistorySoftwareChangeBusiness.GetProgramSoftwareChangeDataByMonth(month, year);
                    if (sourceRows != null && sourceRows.Count > 0)
                    {
                        items.AddRange(sourceRows);

                    }

                }
                catch (Exception e) { ErrorHandler.getInstance().Handle(e); }

                sourceRows = null;
                try
                {
                    sourceRows = ConfHistoryRestorePointBusiness.GetRestorePointDataByMonth(month, year);
                    if (sourceRows != null && sourceRows.Count > 0)
                    {
                        items.AddRange(sourceRows);

                    }
                }
                catch (Exception e) { ErrorHandler.getInstance().Handle(e); }

                sourceRows = null;

                try
                {
                    sourceRows = ConfHistoryStartupBusiness.GetProgramStartupDataByMonth(month, year);
                    if (sourceRows != null && sourceRows.Count > 0)
                    {
                        items.AddRange(sourceRows);

                    }
                }
                catch (Exception e) { ErrorHandler.getInstance().Handle(e); }

                sourceRows = null;

                try
                {
                    sourceRows = ConfHistoryHardwareChangeBusiness.GetProgramHardwareChangeDataByMonth(month, year);
                    if (sourceRows != null && sourceRows.Count > 0)
                    {
                        items.AddRange(sourceRows);

                    }
                }
                catch (Exception e) { ErrorHandler.getInstance().Handle(e); }

                sourceRows = null;

                try
                {
                    sourceRows = ConfHistoryInitServiceBusiness.GetProgramInitServiceDataByMonth(month, year);
                    if (sourceRows != null && sourceRows.Count > 0)
                    {
                        items.AddRange(sourceRows);

                    }
                }
                catch (Exception e) { ErrorHandler.getInstance().Handle(e); }


                // Every source row must have Date, Type, Status and DIV keys. A missing key throws
                // KeyNotFoundException and sends control to the outer catch.
                foreach (var item in items)
                {
                    listItem = new Dictionary<String, String>();
                    listItem.Add("Date", Util.GetFormattedDate(item["Date"]));
                    listItem.Add("Type", GetTypeDefinitionCalendar(item["Type"]));
                    listItem.Add("Status", item["Status"]);
                    listItem.Add("DIV", item["DIV"]);
                    lst.Add(listItem);
                }

                // The sort compares the formatted Date strings, so the order is chronological only
                // if Util.GetFormattedDate yields text that sorts that way.
                return lst.OrderBy((l) => { return l["Date"]; }).ToList<Dictionary<string, string>>();
            }
            catch (Exception ex)
            {
                // On failure the result is not the mapped list. It is the raw source rows gathered
                // so far, plus the dictionary being built when the error hit, now carrying an
                // "ERRO" entry with the message.
                listItem.Add("ERRO", ex.Message);
                items.Add(listItem);
                return items;
            }
        }


        /// <summary>
        /// Calls each source's no-argument method and discards the results. For critical events
        /// this is the forced path that refreshes the saved snapshot and appends new events to the
        /// log.
        /// </summary>
        [Obsolete]
        public static void GetConfHistoryForcedData()
        {
            try
            {
                ConfHistoryCriticalEvents.GetCriticalEventsData();
            }
            catch (Exception e) { ErrorHandler.getInstance().Handle(e); }
            try
            {
                ConfHistorySoftwareChangeBusiness.GetProgramSoftwareChangeData();
            }
            catch (Exception e) { ErrorHandler.getInstance().Handle(e); }
            try
            {
                ConfHistoryRestorePointBusiness.GetRestorePointData();
            }
            catch (Exception e) { ErrorHandler.getInstance().Handle(e); }
            try
            {
                ConfHistoryStartupBusiness.GetProgramStartupData();
            }
            catch (Exception e) { ErrorHandler.getInstance().Handle(e); }
            try
            {
                ConfHistoryHardwareChangeBusiness.GetProgramHardwareChangeData();
            }
            catch (Exception e) { ErrorHandler.getInstance().Handle(e); }
            try
            {
                ConfHistoryInitServiceBusiness.GetProgramInitServiceData();
            }
            catch (Exception e) { ErrorHandler.getInstance().Handle(e); }

        }





        /// <summary>
        /// Collapses Hardware, Services, Software and Startup into "System". Any other type, such
        /// as "EventCritical", passes through unchanged.
        /// </summary>
        private static String GetTypeDefinitionCalendar(String type)
        {
            if (StringUtil.Equals(type, "Hardware") || StringUtil.Equals(type, "Services") || StringUtil.Equals(type, "Software") || StringUtil.Equals(type, "Startup"))
            {
                return "System";
            }
            else
            {
                return type;
            }
        }
        /// <summary>
        /// Replaces each character of specialText with the character at the same index in
        /// noSpecialText. The two strings line up one to one: symbols become "_", accented letters
        /// lose their accent, and the final space becomes "_". For example, "Olá mundo!" becomes
        /// "Ola_mundo_". A null input throws NullReferenceException.
        /// </summary>
        public static String RemoveSpecialCarac(String texto)
        {
            String specialText = "!@#$%¨&*()-?:{}][ÄÅÁÂÀÃäáâàãÉÊËÈéêëèÍÎÏÌíîïìÖÓÔÒÕöóôòõÜÚÛüúûùÇç ";
            String noSpecialText = "_________________AAAAAAaaaaaEEEEeeeeIIIIiiiiOOOOOoooooUUUuuuuCc_";

            for (int i = 0; i < specialText.Length; i++)
            {
                // Trim runs after every replacement, so outer spaces are gone before the last step
                // turns spaces into underscores. " a b " therefore becomes "a_b" and not "_a_b_".
                texto = texto.Replace(specialText[i].ToString(), noSpecialText[i].ToString()).Trim();
            }
            return texto;
        }
    }





    /// <summary>
    /// Reads critical Application-log events and keeps the snapshot and log files that record which
    /// events were already seen.
    /// </summary>
    [LogAspect]
    public class ConfHistoryCriticalEvents
    {

        /// <summary>
        /// Used both as the page size for GetCriticalEventsData with paging and as the per-day cap
        /// in ProcessLOG.
        /// </summary>
        private const int PAGING_LENGH = 50;



        /// <summary>
        /// The snapshot folder holds the last event list read from WMI. The log folder holds the
        /// growing list of events seen to appear.
        /// </summary>
        public static string PathSaveFileData
        {
            get
            {
                return Path.Combine(Util.ProgramDataLSCPath, "CriticalEvents/data");
            }
        }
        public static string PathSaveFileLog
        {
            get
            {
                return Path.Combine(Util.ProgramDataLSCPath, "CriticalEvents/log");
            }
        }

        /// <summary>
        /// Covers the half-open range from midnight of the given day to midnight of the next. A
        /// non-numeric part throws FormatException, and an impossible day throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static List<Dictionary<String, String>> GetCriticalEventsDataByDay(String day, String month, String year, int paging)
        {
            DateTime dataParamI = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
            DateTime dataParamF = dataParamI.AddDays(1);

            return GetCriticalEventsData(dataParamI, dataParamF, paging);
        }

        /// <summary>
        /// AddMonths rolls the year over, so month "12" gives a range ending on the first of
        /// January of the following year.
        /// </summary>
        public static List<Dictionary<String, String>> GetCriticalEventsDataByMonth(String month, String year)
        {
            DateTime dataParamI = new DateTime(int.Parse(year), int.Parse(month), 1);
            DateTime dataParamF = dataParamI.AddMonths(1);

            return GetCriticalEventsData(dataParamI, dataParamF);
        }

        /// <summary>
        /// The pair of DateTime.MinValue values is the signal for forced mode in the overload
        /// below.
        /// </summary>
        public static List<Dictionary<String, String>> GetCriticalEventsData()
        {
            return GetCriticalEventsData(DateTime.MinValue, DateTime.MinValue);
        }

        public static List<Dictionary<String, String>> GetCriticalEventsData(DateTime dataParamI, DateTime dataParamF)
        {
            List<Dictionary<String, String>> lst = new List<Dictionary<String, String>>();


            // Only the Application log entries from the sources 'Application Error' and 'Windows
            // Error Reporting' are read.
            string query_ = "SELECT * FROM Win32_NTLogEvent Where Logfile = 'Application' and (SourceName='Application Error' or SourceName='Windows Error Reporting') ";

            ManagementObjectSearcher searcherCurrent = new ManagementObjectSearcher(@"root\CIMV2", query_);
            // A real range never uses MinValue for both ends, so this pair marks the forced,
            // no-argument call.
            bool forcedData = dataParamI == DateTime.MinValue && dataParamF == DateTime.MinValue;
            // The collection is disposed when the using block ends, so CompareListCriticalEvents
            // must enumerate it inside the block.
            using (searcherCurrent)
            using (ManagementObjectCollection events = searcherCurrent.Get())
                lst = CompareListCriticalEvents(events, dataParamI, dataParamF, forcedData);
            return lst;
        }
        public static List<Dictionary<String, String>> GetCriticalEventsData(DateTime dataParamI, DateTime dataParamF, int paging)
        {
            List<Dictionary<String, String>> lst = GetCriticalEventsData(dataParamI, dataParamF);
            // Page n holds rows n*50 to n*50+49 of those there are. With 120 rows, page 1 returns
            // rows 50 to 99; with 80 rows, page 1 returns rows 50 to 79 and page 2 none.
            lst = lst.Skip(paging * PAGING_LENGH).Take(PAGING_LENGH).ToList();

            return lst;
        }

        /// <summary>
        /// In forced mode, the current WMI events are compared with the saved snapshot by
        /// Description. In other modes, all three lists stay empty, so the result comes only from
        /// the saved log.
        /// </summary>
        private static List<Dictionary<String, String>> CompareListCriticalEvents(ManagementObjectCollection managementObjectCollection, DateTime dataParamI, DateTime dataParamF, bool forcedData)
        {
            List<CriticalEvents> lstCurrentCriticalEvents = new List<CriticalEvents>();
            List<CriticalEvents> lstLastCriticalEvents = new List<CriticalEvents>();
            List<CriticalEvents> DifferencesList = new List<CriticalEvents>();
            List<CriticalEventsLOG> listlog;


            if (forcedData)
            {
                lstCurrentCriticalEvents = GetListStartCurrent(managementObjectCollection).OrderBy((o) => { return o.Description; }).ToList();
                lstLastCriticalEvents = GetListStartLast().OrderBy((o) => { return o.Description; }).ToList();

                // Symmetric difference by Description: events present now but not in the snapshot,
                // plus events in the snapshot but gone now. Union cannot merge items across the
                // two lists because their object references differ.
                DifferencesList = lstCurrentCriticalEvents.Where((x) => { return !lstLastCriticalEvents.Any((x1) => { return x1.Description == x.Description; }); })
                              .Union(
                                     lstLastCriticalEvents.Where((x) => { return !lstCurrentCriticalEvents.Any((x1) => { return x1.Description == x.Description; }); })
                              ).ToList();

                // The snapshot is rewritten only when something changed, so the next forced run
                // compares against the latest WMI state.
                SaveNewList(lstCurrentCriticalEvents, lstLastCriticalEvents, DifferencesList);

                // Only the events that appeared are logged; those that vanished from the event
                // log were logged when they appeared.
                listlog = GetProgramCriticalEvents(lstCurrentCriticalEvents, lstLastCriticalEvents, DifferencesList.Except(lstLastCriticalEvents).ToList<CriticalEvents>());
            }
            else
            {
                // DifferencesList is empty here, so GetProgramCriticalEvents returns the saved log
                // unchanged apart from its order.
                listlog = GetProgramCriticalEvents(lstCurrentCriticalEvents, lstLastCriticalEvents, DifferencesList.ToList<CriticalEvents>());
            }

            // The log is written back in every mode, sorted newest first, whenever it has at least
            // one entry.
            SaveListLog(listlog);
            if (!forcedData)
            {
                // Half-open range: an event exactly at dataParamF belongs to the next day or
                // month. Events whose DateEvent stayed at its default value fall outside any real
                // range.
                listlog = listlog.Where((o) => { return o.DateEvent >= dataParamI && o.DateEvent < dataParamF; }).ToList();
            }
            return ProcessLOG(listlog);
        }

        /// <summary>
        /// Builds the log by loading all earlier entries and appending each difference as a new
        /// entry with the same date and description. The log therefore only grows.
        /// </summary>
        private static List<CriticalEventsLOG> GetProgramCriticalEvents(List<CriticalEvents> lstCurrentCriticalEvents, List<CriticalEvents> lstLastCriticalEvents, List<CriticalEvents> DifferencesList)
        {
            CriticalEventsLOG lItem;
            List<CriticalEventsLOG> lstLOG = GetListStartLastLOG();

            if ((DifferencesList != null) && (DifferencesList.Count > 0))
            {
                foreach (var item in DifferencesList)
                {
                    lItem = new CriticalEventsLOG();
                    lItem.DateEvent = item.DateEvent;
                    lItem.Description = item.Description;
                    lstLOG.Add(lItem);
                }
            }
            // Newest-first order matters for ProcessLOG: its per-day cap keeps the first 50
            // entries it meets, which are then the latest of each day.
            return lstLOG.OrderByDescending((l) => { return l.DateEvent; }).ToList(); ;
        }
        /// <summary>
        /// Replaces dataCriticalEvents.fit with the current list only when listDiff is not empty.
        /// The XML is produced as a string first, then loaded into an XmlDocument and saved to the
        /// file.
        /// </summary>
        private static void SaveNewList(List<CriticalEvents> lstCurrentCriticalEvents, List<CriticalEvents> lstLastCriticalEvents, List<CriticalEvents> listDiff)
        {
            if (listDiff.Count > 0)
            {
                XmlSerializer s = new XmlSerializer(lstCurrentCriticalEvents.GetType());
                StringBuilder stringBuilder = new StringBuilder();
                StringWriter writer = new StringWriter(stringBuilder);
                s.Serialize(writer, lstCurrentCriticalEvents);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(stringBuilder.ToString());
                doc.Save(Path.Combine(PathSaveFileData, "dataCriticalEvents.fit"));
            }
        }
        /// <summary>
        /// Loads the most recently written file found by GetNewestFile and deserializes it as a
        /// list of CriticalEvents. It creates the folder if needed, and returns an empty list when
        /// there is no file.
        /// </summary>
        private static List<CriticalEvents> GetListStartLast()
        {
            List<CriticalEvents> lst = new List<CriticalEvents>();
            if (!Directory.Exists(PathSaveFileData))
            {
                Directory.CreateDirectory(PathSaveFileData);
            }
            DirectoryInfo directory = new DirectoryInfo(PathSaveFileData);
            FileInfo newstFile = GetNewestFile(directory);
            if (newstFile != null)
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external resources that the file refers to are not loaded
                // while parsing.
                doc.XmlResolver = null;
                doc.Load(newstFile.FullName);
                XmlNodeReader reader = new XmlNodeReader(doc.DocumentElement);
                XmlSerializer ser = new XmlSerializer(lst.GetType());
                object obj = ser.Deserialize(reader);
                return (List<CriticalEvents>)obj;
            }

            return lst;
        }
        /// <summary>
        /// Same loading scheme as GetListStartLast, applied to the log folder and to
        /// CriticalEventsLOG items.
        /// </summary>
        private static List<CriticalEventsLOG> GetListStartLastLOG()
        {
            List<CriticalEventsLOG> lst = new List<CriticalEventsLOG>();
            if (!Directory.Exists(PathSaveFileLog))
            {
                Directory.CreateDirectory(PathSaveFileLog);
            }
            DirectoryInfo directory = new DirectoryInfo(PathSaveFileLog);
            FileInfo newstFile = GetNewestFile(directory);
            if (newstFile != null)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(newstFile.FullName);
                XmlNodeReader reader = new XmlNodeReader(doc.DocumentElement);
                XmlSerializer ser = new XmlSerializer(lst.GetType());
                object obj = ser.Deserialize(reader);
                return (List<CriticalEventsLOG>)obj;
            }

            return lst;
        }
        /// <summary>
        /// An empty list leaves the existing logCriticalEvents.fit file untouched.
        /// </summary>
        private static void SaveListLog(List<CriticalEventsLOG> listlog)
        {

            if (listlog.Count > 0)
            {

                XmlSerializer s = new XmlSerializer(listlog.GetType());
                StringBuilder stringBuilder = new StringBuilder();
                StringWriter writer = new StringWriter(stringBuilder);
                s.Serialize(writer, listlog);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(stringBuilder.ToString());
                doc.Save(Path.Combine(PathSaveFileLog, "logCriticalEvents.fit"));
            }
        }

        /// <summary>
        /// Dates are formatted as MM/dd/yyyy with slashes whatever the culture. At most PAGING_LENGH
        /// entries are kept per day, and later entries for a full day are skipped.
        /// </summary>
        private static List<Dictionary<String, String>> ProcessLOG(List<CriticalEventsLOG> listlog)
        {
            List<Dictionary<String, String>> lst = new List<Dictionary<String, String>>();
            Dictionary<String, String> listItem = new Dictionary<String, String>();
            Dictionary<String, int> counter = new Dictionary<String, int>();
            String dateEvent;
            foreach (var item in listlog)
            {
                try
                {
                    // The invariant culture keeps the slashes as written whatever the machine's
                    // culture, so the key also works as the row's Date value.
                    dateEvent = item.DateEvent.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                    if (!counter.ContainsKey(dateEvent))
                    {
                        counter.Add(dateEvent, 0);
                    }
                    // Each day counts from 0, so the 51st and later entries of the same day are
                    // dropped.
                    if (counter[dateEvent] < PAGING_LENGH)
                    {
                        listItem = new Dictionary<String, String>();

                        listItem["Description"] = item.Description;
                        listItem["Date"] = dateEvent;
                        listItem["Type"] = "EventCritical";
                        listItem["Status"] = "nonCritical";
                        listItem.Add("DIV", "DIV");

                        lst.Add(listItem);
                        counter[dateEvent]++;
                    }
                }
                catch { }
            }
            return lst;
        }

        /// <summary>
        /// Searches the folder and its subfolders and returns the file with the latest
        /// LastWriteTime. A folder with no files of its own returns null, even if its subfolders
        /// contain files.
        /// </summary>
        public static FileInfo GetNewestFile(DirectoryInfo directory)
        {
            FileInfo[] files = directory.GetFiles();

            if (files.Length > 0)
            {
                // Subfolder results may be null; they sort as DateTime.MinValue, so a real file
                // always wins.
                return files.Union(directory.GetDirectories().Select(d => GetNewestFile(d))).OrderByDescending(f => (f == null ? DateTime.MinValue : f.LastWriteTime)).FirstOrDefault();
            }
            return null;

        }

        /// <summary>
        /// Turns each WMI record into a CriticalEvents item. Each record is disposed after use,
        /// whether or not parsing succeeded.
        /// </summary>
        private static List<CriticalEvents> GetListStartCurrent(ManagementObjectCollection managementObjectCollection)
        {

            List<CriticalEvents> lst = new List<CriticalEvents>();
            CultureInfo cultureInfoEnUs = new CultureInfo("en-US");
            string todayString;
            CriticalEvents item;
            DateTime dat;
            foreach (ManagementObject record in managementObjectCollection)
            {
                try
                {
                    // The format needs the literal "-000" ending. Any other timestamp throws
                    // FormatException, goes to ErrorHandler, and that record is not added. The
                    // parsed value is then turned back into text in the current culture.
                    todayString = DateTime.ParseExact(

                        Util.GetValue(record["TimeGenerated"])
                     , "yyyyMMddHHmmss.ffffff-000", cultureInfoEnUs).ToString();


                    // Line breaks become "{BR}" so each Description stays on one line. Description
                    // is also the key used to compare events.
                    item = new CriticalEvents { Description = Util.GetValue(record["Message"]).Replace("\r\n", "{BR}") };
                    // The text is parsed again in the current culture. If that fails, the item is
                    // still added, but DateEvent keeps its default value.
                    if (DateTime.TryParse(todayString, out dat))
                    {
                        item.DateEvent = Convert.ToDateTime(dat, cultureInfoEnUs);
                    }
                    lst.Add(item);
                }
                catch (Exception e) { ErrorHandler.getInstance().Handle(e); }
                record.Dispose();
            }

            return lst;
        }
    }

    /// <summary>
    /// One event as stored in the snapshot file. XmlSerializer writes its public Description and
    /// DateEvent properties.
    /// </summary>
    [Serializable]
    public class CriticalEvents
    {
        public String Description
        {
            get;
            set;
        }
        public DateTime DateEvent
        {
            get;
            set;
        }
        public override string ToString()
        {
            return Description;
        }
    }

    /// <summary>
    /// One entry of the event log file. It has the same shape as CriticalEvents but is a separate
    /// type, so the two files get different XML root elements and cannot be loaded in place of each
    /// other.
    /// </summary>
    [Serializable]
    public class CriticalEventsLOG
    {
        public String Description
        {
            get;
            set;
        }
        public DateTime DateEvent
        {
            get;
            set;
        }
        public override string ToString()
        {
            return Description;
        }
    }
}
