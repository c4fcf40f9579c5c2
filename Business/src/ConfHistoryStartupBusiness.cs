/*
 * Tracks changes to the programs registered to run at startup. It compares the current registry
 * list with the last saved snapshot and keeps a dated log of additions and removals. Only the
 * parameterless GetProgramStartupData does this comparison: it diffs current against last by
 * Command, overwrites the snapshot file when anything changed, and adds new log entries. The day
 * and month variants skip the comparison and only filter the stored log to a date window. Both
 * paths rewrite the log file and pass the log through ProcessLOG, which flattens entries into
 * string dictionaries capped at 50 per day. Snapshots and logs are XML files under the program
 * data folder, read back from the newest file in each folder.
 */
namespace Business
{
    using Aspect;
    using Entity;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    [LogAspect]
    public class ConfHistoryStartupBusiness
    {
        /// <summary>
        /// Folder for the saved startup snapshot. GetListStartLast creates it on first read, and
        /// SaveNewList writes datastartup.fit into it.
        /// </summary>
        public static string PathSaveFileData
        {
            get { return Path.Combine(Util.ProgramDataLSCPath, "StartupProgram/data"); }
        }

        /// <summary>
        /// Folder for the change log. GetListStartLastLOG creates it, and SaveListLog writes
        /// logstartup.fit into it.
        /// </summary>
        public static string PathSaveFileLog
        {
            get { return Path.Combine(Util.ProgramDataLSCPath, "StartupProgram/log"); }
        }

        /// <summary>        
        /// Get Program Startup Data Based on Compare List
        /// </summary>
        public static List<Dictionary<String, String>> GetProgramStartupDataByDay(string day, string month, string year)
        {
            // Int32.Parse throws on non-numeric text, and the DateTime constructor throws on an
            // impossible date such as day 31 of month 4, so callers get an exception rather than
            // an empty list.
            var startDate = new DateTime(Int32.Parse(year), Int32.Parse(month), Int32.Parse(day));
            // The window is half-open: day "5", month "3", year "2024" covers entries from
            // 2024-03-05 00:00 up to but not including 2024-03-06 00:00.
            var endDate = startDate.AddDays(1);

            return GetProgramStartupData(startDate, endDate);
        }

        /// <summary>        
        /// Get Program Startup Data Based on Compare List
        /// </summary>
        public static List<Dictionary<String, String>> GetProgramStartupDataByMonth(string month, string year)
        {
            var startDate = new DateTime(Int32.Parse(year), Int32.Parse(month), 1);
            // For month "12" of "2023" the end is 2024-01-01, so AddMonths carries the year over.
            var endDate = startDate.AddMonths(1);

            return GetProgramStartupData(startDate, endDate);
        }

        /// <summary>        
        /// Get Program Startup Data Based on Compare List
        /// </summary>
        public static List<Dictionary<String, String>> GetProgramStartupData()
        {
            // Passing MinValue for both bounds turns on forcedData. This makes it the one public
            // overload that diffs against the saved snapshot and records new changes, and its
            // result is not date-filtered.
            return GetProgramStartupData(DateTime.MinValue, DateTime.MinValue);
        }

        /// <summary>        
        /// Get Program Startup Data Based on Compare List
        /// </summary>
        private static List<Dictionary<String, String>> GetProgramStartupData(DateTime dataParamI, DateTime dataParamF)
        {
            bool forcedData = dataParamI == DateTime.MinValue && dataParamF == DateTime.MinValue;
            // The registry is read on every call, but CompareListStartup uses the result only when
            // forcedData is true.
            var lstQueryResult = global::Business.SystemInfo.StartupPrograms.GetStartupProgramsFromRegistry();
            return CompareListStartup(lstQueryResult, dataParamI, dataParamF, forcedData);
        }

        /// <summary>        
        /// Get Program Startup Data Based on Compare List
        /// </summary>
        private static List<Dictionary<String, String>> CompareListStartup(
            List<Dictionary<String, String>> objectList,
            DateTime dataParamI,
            DateTime dataParamF,
            bool forcedData)
        {
            List<Startup> lstCurrentStartup = new List<Startup>();
            List<Startup> lstLastStartup = new List<Startup>();
            List<StartupLOG> listLOG = new List<StartupLOG>();
            List<Startup> listDiff = new List<Startup>();

            // Without forcedData, both snapshot lists and the diff stay empty, so
            // GetProgramStartup adds nothing and only the stored log is returned.
            if (forcedData)
            {
                lstCurrentStartup = GetListStartCurrent(objectList).OrderBy(o => o.Name).ToList();
                lstLastStartup = GetListStartLast().OrderBy(o => o.Name).ToList();
                // Symmetric difference by Command: current entries whose command is absent from
                // the last snapshot, plus last entries whose command is absent now. Startup does
                // not override Equals, so Union compares objects by reference and only drops the
                // same object appearing twice.
                listDiff = lstCurrentStartup.Where(x => !lstLastStartup.Any(x1 => StringUtil.Equals(x1.Command, x.Command))).
                    Union(lstLastStartup.Where(x => !lstCurrentStartup.Any(x1 => StringUtil.Equals(x1.Command, x.Command)))).ToList();
                // This runs before GetProgramStartup, but that method receives the last snapshot
                // already loaded in memory, so overwriting the file here does not change how this
                // run labels differences.
                SaveNewList(lstCurrentStartup, lstLastStartup, listDiff);

            }
            listLOG = GetProgramStartup(lstCurrentStartup, lstLastStartup, listDiff.ToList());
            // The full log is saved before date filtering, so filtering never shrinks the stored
            // history.
            SaveListLog(listLOG);
            if (!forcedData)//requested date, so lets filter logs based on it 
            {
                // Keeps entries with start <= Date < end, matching the half-open windows built by
                // the public overloads.
                listLOG = listLOG.Where(o => o.Date >= dataParamI && o.Date < dataParamF).ToList();
            }

            return ProcessLOG(listLOG);
        }

        /// <summary>
        /// Loads the stored log and appends one entry per difference. On the first run there is no
        /// saved snapshot, so lstLastStartup is empty and nothing is logged; that run only sets the
        /// baseline through SaveNewList. Each difference is labelled by Name: Add if the name is in
        /// the current list, otherwise Remove if it is in the last one. A program whose command
        /// changed while its name stayed the same appears in the diff from both sides, and both
        /// entries are labelled Add because the current list is checked first.
        /// </summary>
        private static List<StartupLOG> GetProgramStartup(List<Startup> lstCurrentStartup, List<Startup> lstLastStartup, List<Startup> lstDifferences)
        {
            List<StartupLOG> listLOG = GetListStartLastLOG();
            if (lstDifferences != null && lstDifferences.Count > 0 && lstLastStartup.Count > 0)
            {
                foreach (var item in lstDifferences)
                {
                    var log = new StartupLOG();
                    log.Name = item.Name;
                    if (lstCurrentStartup.FirstOrDefault(c => StringUtil.Equals(c.Name, item.Name)) != null)
                    {
                        log.Command = "Add";
                    }
                    else if (lstLastStartup.FirstOrDefault(c => StringUtil.Equals(c.Name, item.Name)) != null)
                    {
                        log.Command = "Remove";
                    }
                    else
                    {
                        log.Command = "None";
                    }
                    log.Date = Convert.ToDateTime(DateTime.Now, new System.Globalization.CultureInfo("en-US"));
                    // An entry with the same name, label and minute (ddMMyyyyHHmm) already in the
                    // log is skipped, so repeated calls within one minute do not add it twice.
                    if (!listLOG.Exists(l => (StringUtil.Equals(l.Name, log.Name) && StringUtil.Equals(l.Command, log.Command) &&
                        (StringUtil.Equals(l.Date.ToString("ddMMyyyyHHmm"), log.Date.ToString("ddMMyyyyHHmm"))))))
                    {
                        listLOG.Add(log);
                    }
                }
            }
            // Newest first. ProcessLOG relies on this order to keep the latest entries of each
            // day.
            return listLOG.OrderByDescending(l => l.Date).ToList();
        }

        private static void SaveNewList(List<Startup> lstCurrentStartup, List<Startup> lstLastStartup, List<Startup> listDiff)
        {
            // The snapshot is rewritten only when something changed, so the file's write time
            // marks the last change rather than the last check.
            if (listDiff.Count > 0)
            {
                // Serializing to a string and reloading it as an XmlDocument lets XmlDocument.Save
                // write the file, replacing it on each save.
                XmlSerializer x = new XmlSerializer(lstCurrentStartup.GetType());
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);

                x.Serialize(sw, lstCurrentStartup);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(sb.ToString());
                // Save it into file.
                xmlDoc.Save(Path.Combine(PathSaveFileData, "datastartup.fit"));
            }
        }

        /// <summary>
        /// Returns the snapshot from the newest file anywhere under the data folder, or an empty
        /// list when there is none. A malformed file makes Deserialize throw, and the exception
        /// propagates to the caller.
        /// </summary>
        private static List<Startup> GetListStartLast()
        {
            var list = new List<Startup>();
            if (!Directory.Exists(PathSaveFileData))
            {
                Directory.CreateDirectory(PathSaveFileData);
            }
            var directory = new DirectoryInfo(PathSaveFileData);
            var myFile = GetNewestFile(directory);
            if (myFile != null)
            {
                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver stops loading from fetching external DTDs or entities referenced
                // by the file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(myFile.FullName);
                XmlNodeReader nr = new XmlNodeReader(xmlDoc.DocumentElement);
                XmlSerializer ser = new XmlSerializer(list.GetType());
                object obj = ser.Deserialize(nr);
                return (List<Startup>)obj;
            }
            return list;
        }

        /// <summary>
        /// Works like GetListStartLast, but reads the log folder into a List&lt;StartupLOG&gt;.
        /// </summary>
        private static List<StartupLOG> GetListStartLastLOG()
        {
            var list = new List<StartupLOG>();
            if (!Directory.Exists(PathSaveFileLog))
            {
                Directory.CreateDirectory(PathSaveFileLog);
            }
            var directory = new DirectoryInfo(PathSaveFileLog);
            var myFile = GetNewestFile(directory);
            if (myFile != null)
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(myFile.FullName);
                XmlNodeReader nr = new XmlNodeReader(xmlDoc.DocumentElement);
                XmlSerializer ser = new XmlSerializer(list.GetType());
                object obj = ser.Deserialize(nr);
                return (List<StartupLOG>)obj;
            }
            return list;
        }

        private static void SaveListLog(List<StartupLOG> listlog)
        {
            // An empty log writes nothing and leaves any earlier file in place.
            if (listlog.Count > 0)
            {
                XmlSerializer x = new XmlSerializer(listlog.GetType());
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);

                x.Serialize(sw, listlog);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(sb.ToString());
                // Save it into file.
                xmlDoc.Save(Path.Combine(PathSaveFileLog, "logstartup.fit"));
            }
        }

        /// <summary>
        /// Turns log entries into dictionaries for display. Entries are grouped by calendar day,
        /// formatted as MM/dd/yyyy in the invariant culture, and at most 50 are kept per day.
        /// Because the input is newest first, the 50 kept are the latest of that day. Null entries
        /// are skipped.
        /// </summary>
        private static List<Dictionary<String, String>> ProcessLOG(List<StartupLOG> listlog)
        {
            List<Dictionary<String, String>> list = new List<Dictionary<String, String>>();
            Dictionary<String, String> itemDictionary = new Dictionary<String, String>();
            Dictionary<String, Int32> logDate = new Dictionary<String, Int32>();
            String date;
            foreach (var log in listlog)
            {
                if (log != null)
                {
                    date = log.Date.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    if (!logDate.ContainsKey(date))
                    {
                        logDate[date] = 0;
                    }
                    if (logDate[date] < 50)
                    {
                        itemDictionary = new Dictionary<String, String>();
                        itemDictionary["Name"] = log.Name;
                        itemDictionary["Command"] = log.Command;
                        // Action repeats Command, so both keys carry the same label.
                        itemDictionary["Action"] = log.Command;
                        itemDictionary["Date"] = date;
                        itemDictionary["Type"] = "Startup";
                        itemDictionary["Status"] = "information";

                        itemDictionary.Add("DIV", "DIV");
                        list.Add(itemDictionary);
                        logDate[date]++;
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Picks the most recently written file among this folder's files and, recursively, the
        /// newest file of each subfolder. A folder with no files of its own returns null without
        /// looking into its subfolders. Null results from subfolders sort as DateTime.MinValue, so
        /// a real file wins.
        /// </summary>
        public static FileInfo GetNewestFile(DirectoryInfo directory)
        {
            var files = directory.GetFiles();
            if (files.Length > 0)
            {
                return files.Union(directory.GetDirectories().Select(d => GetNewestFile(d))).OrderByDescending(f => (f == null ? DateTime.MinValue : f.LastWriteTime)).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Maps registry rows to Startup objects. Each row must contain Name, Description and
        /// Command keys, or the indexer throws KeyNotFoundException. Date is set to today at
        /// midnight.
        /// </summary>
        private static List<Startup> GetListStartCurrent(List<Dictionary<String, String>> objectCollection)
        {
            var list = new List<Startup>();

            foreach (var item in objectCollection)
            {
                var startup = new Startup
                {
                    Name = Util.GetValue(item["Name"]),
                    Description = Util.GetValue(item["Description"]),
                    Command = Util.GetValue(item["Command"]),
                    Date = Convert.ToDateTime(DateTime.Today, new System.Globalization.CultureInfo("en-US"))
                };
                list.Add(startup);
            }
            return list;
        }
        /// <summary>
        /// Same mapping from WMI objects, skipping null items.
        /// </summary>
        private static List<Startup> GetListStartCurrent(ManagementObjectCollection managementObjectCollection)
        {
            var list = new List<Startup>();

            foreach (ManagementObject mo in managementObjectCollection)
            {
                if (mo != null)
                {
                    Startup startup = new Startup
                    {
                        Name = Util.GetValue(mo["Name"]),
                        Description = Util.GetValue(mo["Description"]),
                        Command = Util.GetValue(mo["Command"]),
                        Date =
                            Convert.ToDateTime(DateTime.Today,
                                new System.Globalization.CultureInfo("en-US"))
                    };
                    list.Add(startup);
                }
            }
            return list;
        }
    }

    /// <summary>
    /// Snapshot entry stored in datastartup.fit, with Command as the comparison key. XmlSerializer
    /// writes its public properties and needs the implicit parameterless constructor.
    /// </summary>
    [Serializable]
    public class Startup
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Command { get; set; }
        public DateTime Date { get; set; }
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Log entry stored in logstartup.fit. Its Command holds the label Add, Remove or None rather
    /// than a command line.
    /// </summary>
    [Serializable]
    public class StartupLOG
    {
        public string Name { get; set; }
        public string Command { get; set; }
        public DateTime Date { get; set; }
        public override string ToString()
        {
            return this.Name + " - " + this.Command;
        }
    }
}
