/*
 * Keeps a history of installed programs: the live entries under the registry Uninstall keys are
 * compared with the saved XML snapshot, each difference becomes an Add or Remove record in a log
 * kept on disk, and the log is returned as dictionaries for the UI. Only the no-argument entry
 * point reads the registry and updates the snapshot; the day and month entry points only filter
 * the stored log. The control path runs from GetProgramSoftwareChangeData through
 * CompareListSoftware and GetProgramSoftwareChange to SaveListLog and ProcessLOG. GetListLast and
 * SaveList are the shared XML helpers; ConfHistoryRestorePointBusiness calls them too.
 */
namespace Business
{
    using Aspect;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    [LogAspect]
    public class ConfHistorySoftwareChangeBusiness
    {
        /// <summary>
        /// Folder of the last installed-programs snapshot; its newest file is the baseline for the
        /// next comparison.
        /// </summary>
        public static string PathSaveFileData
        {
            get { return Path.Combine(Util.ProgramDataLSCPath, "SoftwareChange/data"); }
        }

        /// <summary>
        /// Folder of the accumulated change log. GetListLast reads the whole log back from here,
        /// and SaveListLog rewrites it as logsoftware.fit.
        /// </summary>
        public static string PathSaveFileLog
        {
            get { return Path.Combine(Util.ProgramDataLSCPath, "SoftwareChange/log"); }
        }

        /// <summary>
        /// Get Program Software Change Data of one day
        /// </summary>
        public static List<Dictionary<String, String>> GetProgramSoftwareChangeDataByDay(string day, string month, string year)
        {
            // int.Parse throws on text that is not a number, and the DateTime constructor throws
            // on an impossible date such as 31 February. Day "5", month "3", year "2015" gives 5
            // March 2015 00:00 up to 6 March 00:00.
            var startDate = new DateTime(Int32.Parse(year), Int32.Parse(month), Int32.Parse(day));
            var endDate = startDate.AddDays(1);

            return GetProgramSoftwareChangeData(startDate, endDate);
        }

        /// <summary>
        /// Get Program Software Change Data of one month
        /// </summary>
        public static List<Dictionary<String, String>> GetProgramSoftwareChangeDataByMonth(string month, string year)
        {
            // AddMonths rolls over the year, so month "12" of "2015" covers 1 December 2015 up to
            // 1 January 2016.
            var startDate = new DateTime(Int32.Parse(year), Int32.Parse(month), 1);
            var endDate = startDate.AddMonths(1);

            return GetProgramSoftwareChangeData(startDate, endDate);
        }

        /// <summary>
        /// Compares the installed programs with the saved snapshot and returns the whole log
        /// </summary>
        public static List<Dictionary<String, String>> GetProgramSoftwareChangeData()
        {
            return GetProgramSoftwareChangeData(DateTime.MinValue, DateTime.MinValue);
        }

        private static List<Dictionary<String, String>> GetProgramSoftwareChangeData(DateTime dataParamI, DateTime dataParamF)
        {
            // The MinValue pair marks the forced path. Any real range leaves the current list
            // empty, so nothing is compared and only the stored log is filtered.
            bool forcedData = dataParamI == DateTime.MinValue && dataParamF == DateTime.MinValue;
            List<SoftwareChange> lstCurrentSoftware = new List<SoftwareChange>();
            if (forcedData)
            {
                lstCurrentSoftware = GetCurrentSoftwareFromRegistry().ToList();
            }
            return CompareListSoftware(lstCurrentSoftware, dataParamI, dataParamF, forcedData);
        }

        /// <summary>
        /// Every subkey with a DisplayName under the machine's Uninstall keys, 64-bit view first,
        /// then the 32-bit one. Nothing is merged: two entries with the same name are both listed.
        /// </summary>
        public static IEnumerable<SoftwareChange> GetCurrentSoftwareFromRegistry()
        {
            var list = new List<SoftwareChange>();
            string[] keys = { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                              @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall" };
            foreach (string key in keys)
            {
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(key))
                {
                    if (rk != null)
                    {
                        PopulateListWithRegistry(rk, list);
                    }
                }
            }
            return list;
        }

        private static void PopulateListWithRegistry(RegistryKey rk, List<SoftwareChange> list)
        {
            foreach (string s in rk.GetSubKeyNames())
            {
                // Each subkey has its own try, so one unreadable entry is passed to ErrorHandler
                // and skipped while the others are still listed.
                try
                {
                    using (RegistryKey program = rk.OpenSubKey(s))
                    {
                        // Entries without a display name never reach the snapshot, so they never
                        // show up as changes.
                        if (program == null || String.IsNullOrEmpty(Util.GetValue(program.GetValue("DisplayName"))))
                        {
                            continue;
                        }
                        DateTime installDate;
                        // InstallDate is stored as yyyyMMdd; a missing or other value falls back
                        // to today, as InstalledPrograms does.
                        if (!DateTime.TryParseExact(Util.GetValue(program.GetValue("InstallDate")), "yyyyMMdd", new CultureInfo("en-US"), DateTimeStyles.None, out installDate))
                        {
                            installDate = DateTime.Today;
                        }
                        // Date is the day of the read at midnight, while InstallDate comes from
                        // the registry or the fallback.
                        list.Add(new SoftwareChange
                        {
                            Name = Util.GetValue(program.GetValue("DisplayName")),
                            Version = Util.GetValue(program.GetValue("DisplayVersion")),
                            Publisher = Util.GetValue(program.GetValue("Publisher")),
                            InstallDate = installDate,
                            Date = Convert.ToDateTime(DateTime.Today, new CultureInfo("en-US"))
                        });
                    }
                }
                catch (Exception e)
                {
                    ErrorHandler.getInstance().Handle(e);
                }
            }
        }

        private static List<Dictionary<String, String>> CompareListSoftware(
            List<SoftwareChange> lstCurrent,
            DateTime dataParamI,
            DateTime dataParamF,
            bool forcedData)
        {
            List<SoftwareChange> lstCurrentSoftware = new List<SoftwareChange>();
            List<SoftwareChange> lstLastSoftware = new List<SoftwareChange>();
            List<SoftwareChangeLOG> listLOG = new List<SoftwareChangeLOG>();
            List<SoftwareChange> listDiff = new List<SoftwareChange>();

            if (forcedData)
            {
                lstCurrentSoftware = lstCurrent.OrderBy(o => o.Name).ToList();
                lstLastSoftware = GetListLast<SoftwareChange>(PathSaveFileData).OrderBy(o => o.Name).ToList();
                // A program counts as changed when its name and version are present in only one of
                // the two snapshots, so an update shows as the old version removed and the new one
                // added.
                listDiff = lstCurrentSoftware.Where(x => !lstLastSoftware.Any(x1 => IsSame(x1, x))).
                    Union(lstLastSoftware.Where(x => !lstCurrentSoftware.Any(x1 => IsSame(x1, x)))).ToList();
                SaveNewList(lstCurrentSoftware, lstLastSoftware, listDiff);
            }
            // Outside the forced path all three lists are empty, so no record is added and the
            // stored log comes back newest first.
            listLOG = GetProgramSoftwareChange(lstCurrentSoftware, lstLastSoftware, listDiff);
            // The log file is written again on every call that has any entries, even when nothing
            // new was added.
            SaveListLog(listLOG);
            if (!forcedData)
            {
                // The end bound is exclusive.
                listLOG = listLOG.Where(o => o.Date >= dataParamI && o.Date < dataParamF).ToList();
            }

            return ProcessLOG(listLOG);
        }

        private static bool IsSame(SoftwareChange a, SoftwareChange b)
        {
            return StringUtil.Equals(a.Name, b.Name) && StringUtil.Equals(a.Version, b.Version);
        }

        private static List<SoftwareChangeLOG> GetProgramSoftwareChange(List<SoftwareChange> lstCurrentSoftware, List<SoftwareChange> lstLastSoftware, List<SoftwareChange> lstDifferences)
        {
            List<SoftwareChangeLOG> listLOG = GetListLast<SoftwareChangeLOG>(PathSaveFileLog);
            // With no earlier snapshot, for example on the first run, every program is a
            // difference. The check on lstLastSoftware stops them all from being logged as "Add",
            // while SaveNewList still stores the first snapshot.
            if (lstDifferences != null && lstDifferences.Count > 0 && lstLastSoftware.Count > 0)
            {
                foreach (var item in lstDifferences)
                {
                    var log = new SoftwareChangeLOG();
                    log.Name = item.Name;
                    log.Version = item.Version;
                    // A program present in the current list was added, otherwise it was removed.
                    // Version 1.0 in the old snapshot and 1.1 in the new one gives "Remove 1.0"
                    // and "Add 1.1".
                    log.Command = lstCurrentSoftware.Exists(c => IsSame(c, item)) ? "Add" : "Remove";
                    // The record takes the local time of this comparison, not the program's
                    // InstallDate.
                    log.Date = Convert.ToDateTime(DateTime.Now, new CultureInfo("en-US"));
                    // Records count as duplicates when name, version, command and time agree down
                    // to the minute, so repeated runs within one minute log a change only once.
                    if (!listLOG.Exists(l => StringUtil.Equals(l.Name, log.Name) && StringUtil.Equals(l.Version, log.Version) && StringUtil.Equals(l.Command, log.Command) &&
                        StringUtil.Equals(l.Date.ToString("ddMMyyyyHHmm"), log.Date.ToString("ddMMyyyyHHmm"))))
                    {
                        listLOG.Add(log);
                    }
                }
            }
            // Sorting newest first makes ProcessLOG's per-day cap keep the most recent records of
            // each day.
            return listLOG.OrderByDescending(l => l.Date).ToList();
        }

        private static void SaveNewList(List<SoftwareChange> lstCurrentSoftware, List<SoftwareChange> lstLastSoftware, List<SoftwareChange> listDiff)
        {
            // The snapshot is rewritten only when something changed.
            if (listDiff.Count > 0)
            {
                SaveList(lstCurrentSoftware, Path.Combine(PathSaveFileData, "datasoftware.fit"));
            }
        }

        /// <summary>
        /// The list stored in the newest file of the folder (created when missing); empty when
        /// the folder has no file yet.
        /// </summary>
        internal static List<T> GetListLast<T>(string folder)
        {
            var list = new List<T>();
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // The folder exists at this point, so calling GetListLast before SaveList always lets
            // the later save find its folder.
            var myFile = ConfHistoryStartupBusiness.GetNewestFile(new DirectoryInfo(folder));
            if (myFile != null)
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities named in the
                // file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(myFile.FullName);
                XmlNodeReader nr = new XmlNodeReader(xmlDoc.DocumentElement);
                XmlSerializer ser = new XmlSerializer(list.GetType());
                // The file must hold a list serialized as List<T>; a malformed file throws here,
                // and this method catches nothing.
                return (List<T>)ser.Deserialize(nr);
            }
            return list;
        }

        internal static void SaveList<T>(List<T> list, string file)
        {
            // The list is serialized to a string, reparsed into an XmlDocument and saved,
            // overwriting any file with the same name.
            XmlSerializer x = new XmlSerializer(list.GetType());
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);

            x.Serialize(sw, list);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(sb.ToString());
            // Save it into file.
            xmlDoc.Save(file);
        }

        private static void SaveListLog(List<SoftwareChangeLOG> listlog)
        {
            // An empty log is not written, so no empty file is left as the newest one.
            if (listlog.Count > 0)
            {
                SaveList(listlog, Path.Combine(PathSaveFileLog, "logsoftware.fit"));
            }
        }

        private static List<Dictionary<String, String>> ProcessLOG(List<SoftwareChangeLOG> listlog)
        {
            List<Dictionary<String, String>> list = new List<Dictionary<String, String>>();
            Dictionary<String, Int32> logDate = new Dictionary<String, Int32>();
            String date;
            foreach (var log in listlog)
            {
                // Null entries in the stored log are skipped.
                if (log != null)
                {
                    // The day key uses the invariant culture, so 2 March 2015 becomes "03/02/2015"
                    // whatever the machine's culture.
                    date = log.Date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                    if (!logDate.ContainsKey(date))
                    {
                        logDate[date] = 0;
                    }
                    // At most 50 records are returned per day. If one day holds 60 records, the
                    // first 50 in newest-first order are kept and the 10 oldest are dropped.
                    if (logDate[date] < 50)
                    {
                        var itemDictionary = new Dictionary<String, String>();
                        itemDictionary["Name"] = log.Name;
                        itemDictionary["Version"] = log.Version;
                        itemDictionary["Command"] = log.Command;
                        // "Command" and "Action" hold the same value.
                        itemDictionary["Action"] = log.Command;
                        itemDictionary["Date"] = date;
                        itemDictionary["Type"] = "Software";
                        itemDictionary["Status"] = "information";
                        itemDictionary.Add("DIV", "DIV");
                        list.Add(itemDictionary);
                        logDate[date]++;
                    }
                }
            }
            return list;
        }
    }
}
