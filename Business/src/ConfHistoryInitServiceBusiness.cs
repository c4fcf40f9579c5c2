/*
 * Tracks changes to Windows services between runs. It compares the current Win32_Service list from
 * WMI with the snapshot saved on the previous run, logs each service that appeared, vanished or
 * changed state or start mode, and returns the log as dictionaries for a day, a month or
 * everything. WMI is queried on every call, but only a forced call (both dates DateTime.MinValue)
 * compares lists and saves a new snapshot. Dated calls only reload, resave and filter the stored
 * log. Each run reads the newest XML file in each ProgramData folder and writes a fixed-name file,
 * which then becomes the newest one for the next run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Management;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;
namespace Business
{
    public class ConfHistoryInitServiceBusiness
    {
        /// <summary>
        /// Formats the per-day grouping key in ProcessLOG as month/day/year whatever the machine
        /// culture. Passing it to Convert.ToDateTime with a DateTime returns that value unchanged.
        /// </summary>
        static CultureInfo ciDates = new CultureInfo("en-US", true);

        /// <summary>
        /// Folder for service snapshots. GetListInitServiceLast creates it if missing and treats
        /// its newest file as the previous run's list.
        /// </summary>
        public static string PathSaveFileData
        {
            get { return System.IO.Path.Combine(Util.ProgramDataLSCPath, "InitialServices/data"); ;}
        }

        /// <summary>
        /// Folder for the change log. GetListStartLastLOG creates it before SaveListLog writes
        /// there.
        /// </summary>
        public static string PathSaveFileLog
        {
            get { return System.IO.Path.Combine(Util.ProgramDataLSCPath, "InitialServices/log"); ;}
        }
        
      
        

        /// <summary>
        /// Builds the half-open range [day, next day). int.Parse throws on non-numeric parts, and
        /// the DateTime constructor throws on an impossible date.
        /// </summary>
        public static List<Dictionary<string, string>> GetProgramInitServiceDataByDay(string day, string month, string year)
        {
            DateTime dataInicial = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
            DateTime dataFinal = dataInicial.AddDays(1);

            return GetProgramInitServiceData(dataInicial, dataFinal);
        }
        public static List<Dictionary<string, string>> GetProgramInitServiceDataByMonth(string month, string year)
        {
            // Covers the whole month; for month "12", AddMonths sets the end bound to the first of
            // January of the next year.
            DateTime dataInicial = new DateTime(int.Parse(year), int.Parse(month), 1);
            DateTime dataFinal = dataInicial.AddMonths(1);

            return GetProgramInitServiceData(dataInicial, dataFinal);
        }

        public static List<Dictionary<string, string>> GetProgramInitServiceData()
        {
            // Both bounds at MinValue mark a forced run, which refreshes the snapshot and log
            // instead of filtering by date.
            return GetProgramInitServiceData(DateTime.MinValue, DateTime.MinValue);
        }

        public static List<Dictionary<string, string>> GetProgramInitServiceData(DateTime dataParamI, DateTime dataParamF)
        {
            List<Dictionary<string, string>> lstData = new List<Dictionary<string, string>>();

            string consultaSql = "SELECT Name, Caption, State, StartMode FROM Win32_Service";

            ManagementObjectSearcher query = new ManagementObjectSearcher("root\\CIMV2", consultaSql);

            // Any real date range turns this off, so the WMI results fetched below go unused and
            // only the stored log is filtered.
            bool forcedData = dataParamI == DateTime.MinValue && dataParamF == DateTime.MinValue;

            // The collection and searcher are disposed after CompareListInitService returns, so
            // every ManagementObject must be read inside this block.
            using (query)
            using (ManagementObjectCollection services = query.Get())
                lstData = CompareListInitService(services, dataParamI, dataParamF, forcedData);

            return lstData;
        }
        private static List<Dictionary<string, string>> CompareListInitService(ManagementObjectCollection managementObjectCollection, DateTime dataParamI, DateTime dataParamF, bool forcedData)
        {
            List<InitialServices> lstCurrentInitService = new List<InitialServices>();
            List<InitialServices> lstLastInitService = new List<InitialServices>();
            List<InitialServices> DifferencesList = new List<InitialServices>();

            if (forcedData)
            {
                // Both lists are sorted by Name so the saved snapshot stays in a stable order.
                lstCurrentInitService = GetListinitServiceCurrent(managementObjectCollection).OrderBy(o => o.Name).ToList();
                lstLastInitService = GetListInitServiceLast().OrderBy(o => o.Name).ToList();

                // Symmetric difference on Name, State and Command. Union uses reference equality
                // here, so a service that went from Running to Stopped appears twice: once from
                // the current list and once from the last list.
                DifferencesList = lstCurrentInitService.Where(x => !lstLastInitService.Any(x1 => StringUtil.Equals(x1.Name, x.Name)
                                                                                           && StringUtil.Equals(x1.State, x.State)
                                                                                           && StringUtil.Equals(x1.Command, x.Command)))
                                                       .Union(lstLastInitService.Where(x => !lstCurrentInitService.Any(x1 => StringUtil.Equals(x1.Name, x.Name)
                                                                                                                           && StringUtil.Equals(x1.State, x.State)
                                                                                                                           && StringUtil.Equals(x1.Command, x.Command)))).ToList();

                // Writes a snapshot only when something differs. On a first run the last list is
                // empty, every service differs, and this stores the baseline.
                SaveNewList(lstCurrentInitService, lstLastInitService, DifferencesList);
            }
            // In a non-forced run all three lists are empty, so this only returns the stored log.
            List<InitialServicesLOG> LIstInitialServicesLOG = GetProgramInitService(lstCurrentInitService, lstLastInitService, DifferencesList.ToList());

            // Rewrites the log file on every call, including when nothing new was added.
            SaveListLog(LIstInitialServicesLOG);

            if (!forcedData)
            {
                // Keeps entries with start <= Date < end, matching the ranges built by the ByDay
                // and ByMonth methods.
                LIstInitialServicesLOG = LIstInitialServicesLOG.Where(o => o.Date >= dataParamI && o.Date < dataParamF).ToList();
            }

            return ProcessLOG(LIstInitialServicesLOG);
        }

        /// <summary>
        /// Appends one entry per difference to the previously stored log and returns the combined
        /// list, newest first.
        /// </summary>
        private static List<InitialServicesLOG> GetProgramInitService(List<InitialServices> lstCurrentInitService, List<InitialServices> lstLastInitService, List<InitialServices> DifferencesList)
        {

            List<InitialServicesLOG> listlog = GetListStartLastLOG();            
            // With no previous snapshot nothing is logged, so the first run only records the
            // baseline and does not report every service as added.
            if (DifferencesList != null &&  DifferencesList.Count > 0 && lstLastInitService.Count > 0)
            {
                foreach (var item in DifferencesList)
                {
                    InitialServicesLOG log = new InitialServicesLOG();
                    InitialServices current = lstCurrentInitService.FirstOrDefault(c => StringUtil.Equals(c.Name, item.Name));
                    InitialServices last = lstLastInitService.FirstOrDefault(c => StringUtil.Equals(c.Name, item.Name));
                    InitialServices dif = DifferencesList.FirstOrDefault(c => StringUtil.Equals(c.Name, item.Name));

                    // Uses the display Caption, not the service key name, so the grouping and
                    // cleanup in ProcessLOG act on readable names.
                    log.Name = item.Description;
                    // Found in both lists means the state or start mode changed. The entry is
                    // "Add" when the new start mode, upper-cased, matches "MANUAL", and "Remove"
                    // otherwise.
                    if (current != null && last != null && dif != null)
                    {
                        if (StringUtil.Equals(StringUtil.ToUpper(current.Command), "MANUAL"))
                        {
                            log.Command = "Add";
                        }
                        else
                        {
                            log.Command = "Remove";
                        }
                    }
                    else if (current != null)
                    {
                        log.Command = "Add";
                    }
                    else if (last != null)
                    {
                        log.Command = "Remove";
                    }
                    else
                    {
                        log.Command = "None";
                    }
                    log.Date = Convert.ToDateTime(DateTime.Now, ciDates);

                    // Duplicates are matched by name, command and time to the minute. The two
                    // copies of a changed service from the Union collapse into one entry, while
                    // the same change found in a later minute is logged again.
                    if (!listlog.Exists(l => (StringUtil.Equals(l.Name, log.Name) && StringUtil.Equals(l.Command, log.Command)) && 
                                              StringUtil.Equals(l.Date.ToString("ddMMyyyyHHmm"), log.Date.ToString("ddMMyyyyHHmm"))))
                    {
                        listlog.Add(log);
                    }
                }               
            }

            // Newest first, so the 50-per-day cap in ProcessLOG keeps the latest entries.
            return listlog.OrderByDescending(l => l.Date).ToList();

        }

        private static void SaveNewList(List<InitialServices> lstCurrentInitService, List<InitialServices> lstLastInitService, List<InitialServices> listDiff)
        {

            if (listDiff.Count > 0)
            {
                // Serializes to a string and reparses it into an XmlDocument before saving; the
                // file holds the full current list, not just the differences.
                XmlSerializer serializer = new XmlSerializer(lstCurrentInitService.GetType());
                StringBuilder builder = new StringBuilder();
                TextWriter writer = new StringWriter(builder);
                serializer.Serialize(writer, lstCurrentInitService);
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(builder.ToString());
                // The fixed name overwrites the previous snapshot written here, and its fresh
                // write time makes it the file GetNewestFile picks next time.
                xml.Save(System.IO.Path.Combine(PathSaveFileData, "dataInitService.fit"));

            }
        }

        private static List<InitialServices> GetListInitServiceLast()
        {
            List<InitialServices> listServices = new List<InitialServices>();

            if (!System.IO.Directory.Exists(PathSaveFileData))
            {
                System.IO.Directory.CreateDirectory(PathSaveFileData);
            }

            DirectoryInfo d = new DirectoryInfo(PathSaveFileData);
            FileInfo newestFile = GetNewestFile(d);
            if (newestFile != null)
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities referenced by
                // the file.
                doc.XmlResolver = null;
                doc.Load(newestFile.FullName);
                XmlNodeReader reader = new XmlNodeReader(doc.DocumentElement);
                XmlSerializer ser = new XmlSerializer(listServices.GetType());
                object obj = ser.Deserialize(reader);
                // The file must hold a serialized List<InitialServices>; other content makes
                // Deserialize or the cast throw.
                return (List<InitialServices>)obj;
            }

            return listServices;
        }

        private static List<InitialServicesLOG> GetListStartLastLOG()
        {
            List<InitialServicesLOG> listlog = new List<InitialServicesLOG>();

            if (!System.IO.Directory.Exists(PathSaveFileLog))
            {
                System.IO.Directory.CreateDirectory(PathSaveFileLog);
            }

            DirectoryInfo d = new DirectoryInfo(PathSaveFileLog);
            FileInfo newestFile = GetNewestFile(d);
            if (newestFile != null)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(newestFile.FullName);
                XmlNodeReader reader = new XmlNodeReader(doc.DocumentElement);
                XmlSerializer ser = new XmlSerializer(listlog.GetType());
                object obj = ser.Deserialize(reader);
                return (List<InitialServicesLOG>)obj;
            }

            return listlog;
        }

        private static void SaveListLog(List<InitialServicesLOG> listlog)
        {            
            // An empty log writes nothing, so the previous file stays as it is.
            if (listlog.Count > 0)
            {
                XmlSerializer serializer = new XmlSerializer(listlog.GetType());
                StringBuilder builder = new StringBuilder();
                TextWriter writer = new StringWriter(builder);
                serializer.Serialize(writer, listlog);
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(builder.ToString());
                xml.Save(System.IO.Path.Combine(PathSaveFileLog, "logInitService.fit"));

            }
        }

        /// <summary> Funcionalidade responsável pela filtragem dos ultimos 50 processos a iniciar-se por dia
        /// </summary>
        private static List<Dictionary<string, string>> ProcessLOG(List<InitialServicesLOG> listlog)
        {
            List<Dictionary<string, string>> lstData = new List<Dictionary<string, string>>();
            Dictionary<string, string> dicData = new Dictionary<string, string>();
            Dictionary<string, int> count = new Dictionary<string, int>();

            foreach (var item in listlog)
            {
                if (item != null)
                {
                    // Groups by date only, so entries at any hour of one day share one counter;
                    // the 51st entry for a day is skipped.
                    string date = item.Date.ToString("MM/dd/yyyy", ciDates);
                    if (!count.ContainsKey(date))
                        count.Add(date, 0);

                    if (count[date] < 50)
                    {
                        dicData = new Dictionary<string, string>();
                        dicData["Name"] = RemoveSpecialCarac(item.Name);
                        dicData["Command"] = item.Command;
                        // Action is the command after character cleanup, while Command keeps the
                        // raw text.
                        dicData["Action"] = RemoveSpecialCarac(item.Command);
                        dicData["Date"] = date;
                        dicData["Type"] = "Services";
                        dicData["Status"] = "information";
                        // Add throws on a duplicate key, which cannot happen because dicData is a
                        // new dictionary on each pass.
                        dicData.Add("DIV", "DIV");
                        lstData.Add(dicData);
                        count[date]++;
                    }
                }
            }

            return lstData;
        }

        /// <summary>
        /// Replaces each character in the first string with the character at the same index in the
        /// second. Punctuation becomes "_" and accented letters lose their accents, so "Ação {x}"
        /// becomes "Acao _x_".
        /// </summary>
        public static string RemoveSpecialCarac(string texto)
        {
            string comAcentos = @"!@#$%¨*?:{}][ÄÅÁÂÀÃäáâàãÉÊËÈéêëèÍÎÏÌíîïìÖÓÔÒÕöóôòõÜÚÛüúûùÇç";
            string semAcentos = "_____________AAAAAAaaaaaEEEEeeeeIIIIiiiiOOOOOoooooUUUuuuuCc";
            for (int index = 0; index < comAcentos.Length; index++)
            {
                // Trims after every replacement, so leading or trailing spaces are removed even
                // when nothing is replaced.
                texto = texto.Replace(comAcentos[index].ToString(), semAcentos[index].ToString()).Trim();
            }
            return texto;
        }

        /// <summary>
        /// Returns the most recently written file in the folder or its subfolders.
        /// </summary>
        public static FileInfo GetNewestFile(DirectoryInfo directory)
        {
            FileInfo[] files = directory.GetFiles();
            // Returns null when the top level has no files, even if subfolders hold some, so an
            // empty folder means no prior data.
            if (files.Length > 0)
            {
                return files
                .Union(directory.GetDirectories().Select(d => GetNewestFile(d)))
                .OrderByDescending(f => (f == null ? DateTime.MinValue : f.LastWriteTime))
                .FirstOrDefault();
                   
            }
            return null;
        }

        private static List<InitialServices> GetListinitServiceCurrent(ManagementObjectCollection managementObjectCollection)
        {

            List<InitialServices> listCurrentDateInitService = new List<InitialServices>();
            foreach (ManagementObject service in managementObjectCollection)
            {
                if (service != null)
                {
                    // Maps WMI columns onto the model: Caption becomes Description and StartMode
                    // becomes Command, and every entry is stamped with the current time.
                    InitialServices currentService = new InitialServices()
                    {
                        Name = Util.GetValue(service["Name"]),
                        Description = Util.GetValue(service["Caption"]),

                        Command = Util.GetValue(service["StartMode"]),
                        State = Util.GetValue(service["State"]),
                        Date = Convert.ToDateTime(DateTime.Now, ciDates),

                    };
                    listCurrentDateInitService.Add(currentService);
                    // Each ManagementObject is released once its values are copied, ahead of
                    // disposing the whole collection.
                    service.Dispose();
                }
            }
            return listCurrentDateInitService;
        }
    }

    /// <summary>
    /// One service as seen by WMI on one run. Its public properties are what XmlSerializer writes
    /// to and reads from the snapshot file.
    /// </summary>
    [Serializable]
    public class InitialServices
    {

        public string Name { get; set; }

        public string Description { get; set; }

        public string Command { get; set; }

        public string State { get; set; }

        public DateTime Date { get; set; }

        public override string ToString()
        {
            return Name + " - " + Description;
        }
    }
    /// <summary>
    /// One logged change: service caption, "Add", "Remove" or "None", and when it was detected.
    /// Serialized to the log file.
    /// </summary>
    [Serializable]
    public class InitialServicesLOG
    {
        public string Name { get; set; }

        public string Command { get; set; }

        public DateTime Date { get; set; }

        public override string ToString()
        {
            return Name + " - " + Command;
        }
    }
}
