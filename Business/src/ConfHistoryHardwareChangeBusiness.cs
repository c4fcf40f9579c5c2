/*
 * Detects Plug and Play device changes through WMI and keeps their history as XML files under the
 * program data folder. The parameterless entry point reads the current devices and compares them,
 * by device id and status, with the newest saved snapshot. When they differ it saves a new
 * snapshot and appends Add, Remove or Update entries to the saved log. The day and month entry
 * points only read back the saved log and filter it by date. Every path rewrites the log file when
 * it has entries and ends in ProcessLOG, which turns the entries into string dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Management;
using System.Xml;
using System.Text;
using Aspect;
using System.Globalization;
using System.Reflection;

namespace Business
{
    [LogAspect]
    public class ConfHistoryHardwareChangeBusiness
    {
        /// <summary>
        /// The value carries its own single quotes so it can be appended to the WQL text as a
        /// string literal; devices of that class never enter a snapshot.
        /// </summary>
        const string GUID_DEVCLASS_VOLUMESNAPSHOT = "'{533c5b84-ec70-11d2-9505-00c04f79deaf}'";

        /// <summary>
        /// Snapshot folder; GetListStartLast creates it before SaveNewList can write into it, since
        /// both run in that order during a live scan.
        /// </summary>
        public static string PathSaveFileData
        {
            get
            {
                return Path.Combine(Util.ProgramDataLSCPath, @"HardwareChange/data");
            }
        }

        /// <summary>
        /// Log folder; GetListStartLastLOG creates it and always runs before SaveListLog writes
        /// there.
        /// </summary>
        public static string PathSaveFileLog
        {
            get
            {
                return Path.Combine(Util.ProgramDataLSCPath, @"HardwareChange/log");
            }
        }

        /// <summary>
        /// Covers the half-open range from midnight of the given date to midnight of the next day.
        /// Non-numeric text makes int.Parse throw FormatException, and an impossible date such as
        /// day 31 of month 2 makes the DateTime constructor throw ArgumentOutOfRangeException.
        /// </summary>
        public static List<Dictionary<string, string>> GetProgramHardwareChangeDataByDay(string day, string month, string year)
        {
            DateTime dataParamI = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
            DateTime dataParamF = dataParamI.AddDays(1);
            return GetProgramHardwareChangeData(dataParamI, dataParamF);
        }

        /// <summary>
        /// Half-open calendar month; for month 12 the upper bound is the first day of the following
        /// year.
        /// </summary>
        public static List<Dictionary<string, string>> GetProgramHardwareChangeDataByMonth(string month, string year)
        {
            DateTime dataParamI = new DateTime(int.Parse(year), int.Parse(month), 1);
            DateTime dataParamF = dataParamI.AddMonths(1);
            return GetProgramHardwareChangeData(dataParamI, dataParamF);
        }

        /// <summary>
        /// Both bounds at MinValue are the signal for a live scan. This is the only overload that
        /// compares current devices with the last snapshot and can add log entries, and its result
        /// is the whole log with no date filter.
        /// </summary>
        public static List<Dictionary<string, string>> GetProgramHardwareChangeData()
        {
            return GetProgramHardwareChangeData(DateTime.MinValue, DateTime.MinValue);
        }

        static List<Dictionary<string, string>> GetProgramHardwareChangeData(DateTime dataParamI, DateTime dataParamF)
        {
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            string query = "SELECT DeviceId, Manufacturer,  Status, Description, Name, Service FROM Win32_PnPEntity where ClassGuid != " + GUID_DEVCLASS_VOLUMESNAPSHOT;

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);

            bool forcedData = dataParamI == DateTime.MinValue && dataParamF == DateTime.MinValue;
            using (searcher)
            using (ManagementObjectCollection devices = searcher.Get())
                result = CompareListHardwareChange(devices, dataParamI, dataParamF, forcedData);

            return result;
        }

        static List<Dictionary<string, string>> CompareListHardwareChange(ManagementObjectCollection managementObjectCollection, DateTime dataParamI, DateTime dataParamF, bool forcedData)
        {
            List<HardwareChange> differencesList = new List<HardwareChange>();
            List<HardwareChangeLOG> listOfWhatHasChanged;
            {
                List<HardwareChange> lstCurrentHardwareChange = new List<HardwareChange>();
                List<HardwareChange> lstLastHardwareChange = new List<HardwareChange>();
                differencesList = new List<HardwareChange>();

                if (forcedData)
                {
                    lstCurrentHardwareChange = GetListStartCurrent(managementObjectCollection).OrderBy(o => o.Name).ToList();
                    lstLastHardwareChange = GetListStartLast().OrderBy(o => o.Name).ToList();

                    // Symmetric difference keyed on DeviceId plus Status. A device whose status
                    // goes from OK to Error appears twice, once from each list, because Union
                    // compares HardwareChange by reference and merges nothing.
                    differencesList = lstCurrentHardwareChange.Where(x => !lstLastHardwareChange.Any(x1 => StringUtil.Equals(x1.DeviceId, x.DeviceId) && StringUtil.Equals(x1.Status, x.Status))).Union(lstLastHardwareChange.Where(x => !lstCurrentHardwareChange.Any(x1 => StringUtil.Equals(x1.DeviceId, x.DeviceId) && StringUtil.Equals(x1.Status, x.Status)))).ToList();

                    // The snapshot file is rewritten only when at least one device differs.
                    SaveNewList(lstCurrentHardwareChange, lstLastHardwareChange, differencesList);
                }

                // In the dated path all three lists are empty, so this only returns the stored log
                // sorted newest first.
                listOfWhatHasChanged = GetProgramHardwareChange(lstCurrentHardwareChange, lstLastHardwareChange, differencesList.ToList());
            }

            SaveListLog(listOfWhatHasChanged);

            if (!forcedData)
            {
                // Keeps entries with dataParamI <= Date < dataParamF, using the timestamp saved
                // with each entry.
                listOfWhatHasChanged = listOfWhatHasChanged.Where(o => o.Date >= dataParamI && o.Date < dataParamF).ToList();
            }

            return ProcessLOG(listOfWhatHasChanged);
        }

        static List<HardwareChangeLOG> GetProgramHardwareChange(List<HardwareChange> lstCurrentHardwareChange, List<HardwareChange> lstLastHardwareChange, List<HardwareChange> DifferencesList)
        {
            var result = GetListStartLastLOG();
            // On the first run there is no earlier snapshot, so differences become the new
            // baseline without log entries; otherwise every existing device would be logged as
            // added.
            if (DifferencesList != null && DifferencesList.Count > 0 && lstLastHardwareChange.Count > 0)
            {
                HardwareChange HardwareChangeCurrent;
                HardwareChange HardwareChangeLast;
                HardwareChange HardwareChangeDiff;
                foreach (var item in DifferencesList)
                {
                    HardwareChangeLOG log = new HardwareChangeLOG();
                    log.Name = item.Name + "(" + item.Description + ")"; 
                    log.DeviceId = item.DeviceId;
                    log.Status = item.Status;
                    HardwareChangeCurrent = lstCurrentHardwareChange.FirstOrDefault(c => StringUtil.Equals(c.DeviceId, item.DeviceId));
                    HardwareChangeLast = lstLastHardwareChange.FirstOrDefault(c => StringUtil.Equals(c.DeviceId, item.DeviceId));
                    HardwareChangeDiff = DifferencesList.FirstOrDefault(c => StringUtil.Equals(c.DeviceId, item.DeviceId));
                    // A device found in both lists had only its status change. Both of its copies
                    // from the difference list reach this branch, and each sets Status from its
                    // own list.
                    if (HardwareChangeCurrent != null && HardwareChangeLast != null && HardwareChangeDiff != null)
                    {
                        var originalObject = HardwareChangeLast;
                        var changedObject = HardwareChangeCurrent;
                        ComparePropertiesChanged(originalObject, changedObject, log);
                        log.Command = "Update";
                    }
                    else if (HardwareChangeCurrent != null)
                    {
                        log.Command = "Add";
                    }
                    else if (HardwareChangeLast != null)
                    {
                        log.Command = "Remove";
                    }
                    else
                    {
                        log.Command = "None";
                    }

                    // Holds the current local time; the culture argument does not alter a DateTime
                    // value.
                    log.Date = Convert.ToDateTime(DateTime.Now, new System.Globalization.CultureInfo("en-US"));
                    // Skips an entry whose device id and timestamp, to the second, match one
                    // already in the log. This normally drops the second copy of a status change
                    // made in the same pass. Names matched by ExistPrivatsNames are never logged.
                    if (!result.Exists(l => (StringUtil.Equals(l.DeviceId, log.DeviceId) && StringUtil.Equals(l.Date.ToString("ddMMyyyyHHmmss"), log.Date.ToString("ddMMyyyyHHmmss")))) && !ExistPrivatsNames(log.Name))
                    {
                        result.Add(log);
                    }
                }
            }

            // ProcessLOG relies on this newest-first order to keep the newest entries of each day.
            return result.OrderByDescending(l => l.Date).ToList();
        }

        /// <summary>
        /// The upper-cased text is checked for fixed fragments. Log names have the form
        /// Name(Description), so a fragment found in the description also suppresses the entry.
        /// </summary>
        static bool ExistPrivatsNames(string name)
        {
            name = StringUtil.ToUpper(name);
            if (name.Contains("GENERIC VOLUME")
                || name.Contains("USB MASS STORAGE DEVICE")
                || name.Contains("MCAFEE")
                || name.Contains("KASPERSKY")
                || name.Contains("UMBUS ENUMERATOR")
                || name.Contains("VIRUS")
                || name.Contains("STANDARD DISK DRIVES"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every public property is read as string. Date yields null on both sides and never counts
        /// as changed. The comparison is string equality. If several properties differ, the log
        /// keeps only the last one in the order GetProperties returns them.
        /// </summary>
        public static void ComparePropertiesChanged(HardwareChange originalObject, HardwareChange changedObject, HardwareChangeLOG log)
        {
            PropertyInfo[] properties = originalObject.GetType().GetProperties();
            foreach (PropertyInfo prop in properties)
            {
                var oldValue = prop.GetValue(originalObject, null) as string;
                var newValue = prop.GetValue(changedObject, null) as string;

                if (oldValue != newValue) {
                    log.NamePropertieChanged = prop.Name;
                    log.NewValue = newValue;
                    log.OldValue = oldValue;
                }
            }
        }

        /// <summary>
        /// The XML overwrites a fixed file name. Since GetListStartLast loads the newest file in
        /// the folder, this write becomes the baseline for the next scan.
        /// </summary>
        static void SaveNewList(List<HardwareChange> lstCurrentHardwareChange, List<HardwareChange> lstLastHardwareChange, List<HardwareChange> listDiff)
        {
            if (listDiff.Count > 0)
            {
                XmlSerializer xs = new XmlSerializer(lstCurrentHardwareChange.GetType());
                StringBuilder textBuilder = new StringBuilder();
                StringWriter sw = new StringWriter(textBuilder);
                xs.Serialize(sw, lstCurrentHardwareChange);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(textBuilder.ToString());
                xmlDoc.Save(Path.Combine(PathSaveFileData, "dataHardwareChange.fit"));
            }
        }

        /// <summary>
        /// Loads the newest file in the snapshot folder as the previous device list; returns an
        /// empty list when there is none.
        /// </summary>
        static List<HardwareChange> GetListStartLast()
        {
            List<HardwareChange> result = new List<HardwareChange>();
            if (!Directory.Exists(PathSaveFileData))
            {
                Directory.CreateDirectory(PathSaveFileData);
            }

            DirectoryInfo directory = new DirectoryInfo(PathSaveFileData);
            FileInfo newestFile = GetNewestFile(directory);
            if (newestFile != null)
            {
                XmlDocument document = new XmlDocument();
                // With no resolver, DTDs or external entities referenced by the file are not
                // fetched.
                document.XmlResolver = null;
                document.Load(newestFile.FullName);
                XmlNodeReader reader = new XmlNodeReader(document.DocumentElement);

                XmlSerializer xs = new XmlSerializer(result.GetType());
                var xmlResult = xs.Deserialize(reader);
                return (List<HardwareChange>)xmlResult;
            }

            return result;
        }

        /// <summary>
        /// Same loading as GetListStartLast, for the log folder; the loaded list is the start of
        /// every result.
        /// </summary>
        static List<HardwareChangeLOG> GetListStartLastLOG()
        {
            List<HardwareChangeLOG> result = new List<HardwareChangeLOG>();
            if (!Directory.Exists(PathSaveFileLog))
            {
                Directory.CreateDirectory(PathSaveFileLog);
            }

            DirectoryInfo directory = new DirectoryInfo(PathSaveFileLog);
            FileInfo newestFile = GetNewestFile(directory);
            if (newestFile != null)
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(newestFile.FullName);
                XmlNodeReader reader = new XmlNodeReader(document.DocumentElement);

                XmlSerializer xs = new XmlSerializer(result.GetType());
                var xmlResult = xs.Deserialize(reader);
                return (List<HardwareChangeLOG>)xmlResult;
            }

            return result;
        }

        /// <summary>
        /// Writes the whole log, older loaded entries included, over a fixed file. Nothing in this
        /// class trims it, so it grows with each recorded change.
        /// </summary>
        static void SaveListLog(List<HardwareChangeLOG> listlog)
        {
            if (listlog.Count > 0)
            {
                XmlSerializer xs = new XmlSerializer(listlog.GetType());
                StringBuilder textBuilder = new StringBuilder();
                StringWriter sw = new StringWriter(textBuilder);
                xs.Serialize(sw, listlog);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(textBuilder.ToString());
                xmlDoc.Save(Path.Combine(PathSaveFileLog, "logHardwareChange.fit"));
            }
        }

        /// <summary>
        /// Builds one dictionary per entry with keys Name, Command, Date, IsUSB, Type, Status and
        /// DIV.
        /// </summary>
        static List<Dictionary<string, string>> ProcessLOG(List<HardwareChangeLOG> listlog)
        {
            var result = new List<Dictionary<string, string>>();
            Dictionary<string, string> dicItemLog = new Dictionary<string, string>();
            Dictionary<string, int> dicDate = new Dictionary<string, int>();
            foreach (var log in listlog)
            {
                if (log != null)
                {
                    // Formatted with slashes whatever the culture; the same string is both the day
                    // key and the shown date.
                    var date = log.Date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                    if (!dicDate.ContainsKey(date))
                    {
                        dicDate.Add(date, 0);
                    }
                    // At most 50 entries per day string. With the input sorted newest first, a day
                    // with 60 entries shows its 50 newest, while all 60 stay in the log file.
                    if (dicDate[date] < 50)
                    {
                        dicItemLog = new Dictionary<string, string>();
                        dicItemLog["Name"] = log.Name;
                        dicItemLog["Command"] = log.Command;
                        dicItemLog["Date"] = date;
                        // bool.ToString gives "True" or "False".
                        dicItemLog["IsUSB"] = log.IsUSB.ToString();
                        dicItemLog["Type"] = "Hardware";
                        // A fixed label, not the device status kept on the log entry.
                        dicItemLog["Status"] = "information";
                        dicItemLog.Add("DIV", "DIV");
                        result.Add(dicItemLog);
                        dicDate[date] = dicDate[date] + 1;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Searches subfolders recursively and picks the latest LastWriteTime. If the directory
        /// itself holds no files it returns null, even when subfolders do. Nulls from empty
        /// subfolders sort as MinValue.
        /// </summary>
        public static FileInfo GetNewestFile(DirectoryInfo directory)
        {
            FileInfo[] files = directory.GetFiles();
            if (files.Length > 0)
            {
                return files
                .Union(
                    directory.GetDirectories().Select(d => GetNewestFile(d)))
                .OrderByDescending(f => (f == null ? DateTime.MinValue : f.LastWriteTime))
                .FirstOrDefault();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Rows whose Name reads "Null" or is empty are left out. Each WMI object is disposed once
        /// its values are copied.
        /// </summary>
        static List<HardwareChange> GetListStartCurrent(ManagementObjectCollection managementObjectCollection)
        {
            List<HardwareChange> lreturn = new List<HardwareChange>();
            HardwareChange hardwareChangeCurrent;
            foreach (ManagementObject item in managementObjectCollection)
            {
                if (item != null)
                {
                    hardwareChangeCurrent = new HardwareChange
                    {
                        Name = Util.GetValue(item["Name"]),
                        DeviceId = Util.GetValue(item["DeviceId"]),
                        Description = Util.GetValue(item["Description"]),
                        Manufacturer = Util.GetValue(item["Manufacturer"]),
                        Status = Util.GetValue(item["Status"]),
                        Service = Util.GetValue(item["Service"]),
                        Date = Convert.ToDateTime(DateTime.Now,
                            new CultureInfo("en-US", true))
                    };
                    if (!StringUtil.Equals(hardwareChangeCurrent.Name, "Null") && hardwareChangeCurrent.Name != "")
                    {
                        lreturn.Add(hardwareChangeCurrent);
                    }
                    item.Dispose();
                }
            }
            return lreturn;
        }

    }

    /// <summary>
    /// One device as captured from WMI; a snapshot file is a serialized list of these.
    /// </summary>
    [Serializable]
    public class HardwareChange
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Manufacturer { get; set; }
        public string DeviceId { get; set; }
        public string Status { get; set; }
        public string Service { get; set; }
        /// <summary>
        /// Set to capture time and stored, but ComparePropertiesChanged never compares it.
        /// </summary>
        public DateTime Date { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// One recorded change, persisted through XmlSerializer in the log file.
    /// </summary>
    [Serializable]
    public class HardwareChangeLOG
    {
        public string Name { get; set; }
        public string DeviceId { get; set; }
        public string Command { get; set; }
        public string Status { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Together with NewValue and OldValue, filled only for Update entries.
        /// </summary>
        public string NamePropertieChanged { get; set; }
        public string NewValue { get; set; }
        public string OldValue { get; set; }
        /// <summary>
        /// A get-only property that XmlSerializer does not write, so it is recomputed from DeviceId
        /// on each read; an id containing USB in any case gives true.
        /// </summary>
        public bool IsUSB
        {
            get
            {
                if (StringUtil.ToUpper(DeviceId).IndexOf("USB") > -1)
                {
                    return true;
                }

                return false;
            }
        }

        public override string ToString()
        {
            return Name + " - " + Command;
        }
    }

}
