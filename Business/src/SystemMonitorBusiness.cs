/*
 * Gathers Super I/O events, either from the data layer or, in dummy mode, from a generated text
 * file in the program data folder. Each event code is mapped to an SIOCodeInfo, the list is
 * ordered newest first, and each entry is flagged as read when a read-log file has the same code
 * and time. GetAlert raises an alert for the newest unread error-level message, or else the newest
 * unread warning. MarkEventAsRead appends the unread messages to that log and clears the registry
 * alert value. The constructor reads the debug flags once through DebugMonitorBusiness.
 */
using System;
using System.Collections.Generic;
using Entity;
using Entity.Attribute;
using DataInterface;
using Aspect;
using System.Xml;
using System.IO;
using Microsoft.Win32;
using System.Management;
using System.Globalization;

namespace Business
{
    [CanExecute]
    [LogAspect]
    public class SystemMonitorBusiness : MonitorAlertBusiness<SystemMonitorInfo, ISystemMonitorData>
    {
        /// <summary>
        /// Class-wide lock object returned by GetMyLock.
        /// </summary>
        private static Object systemLock = new object();
        /// <summary>
        /// Read log, one "code milliseconds" line per event, stored under the program data folder.
        /// </summary>
        private const string SIOLogFileName = "SIOLog.txt";
        /// <summary>
        /// Dummy event file in the same "code milliseconds" line format as the read log.
        /// </summary>
        private const string DummySIOFileName = "dummySIO.txt";
        private const string SIODateFormat = "yyyy/MM/dd HH:mm:ss";
        /// <summary>
        /// Both flags are fixed at construction. Debug mode makes HasSuperIO report true without
        /// probing WMI, and dummy events replace the real event source in GetInfo.
        /// </summary>
        private bool isDebugMode;
        private bool useDummyEvents;

        public SystemMonitorBusiness(IDataFactory dataFactory) : base(dataFactory)
        {
            Data = dataFactory.GetSystemData();
            DebugInfo debugInfo = new DebugMonitorBusiness(DataFactory).GetInformation();
            isDebugMode = debugInfo.SystemMonitorDebugMode;
            useDummyEvents = debugInfo.SystemMonitorDummyEvents;
        }

        protected override object GetMyLock()
        {
            return systemLock;
        }

        /// <summary>
        /// The result's alert, marked new when no known alert has its Id; null when there is none
        /// or a known alert with that Id has a remind-me choice.
        /// </summary>
        public override Alert GetMainAlert(List<Alert> alerts, SystemMonitorInfo result)
        {
            Alert alert = null;
            if (result != null && result.Alert != null && alerts != null)
            {
                if (!alerts.Exists(a => a.Id == result.Alert.Id))
                {
                    result.Alert.IsNewAlert = true;
                }

                // RemindMeType above -1 marks a remind-me choice; GetAlert always builds alerts
                // with -1. For example, a known alert with the same Id and RemindMeType 0 makes
                // this return null.
                if (!alerts.Exists(a => a.RemindMeType > -1 && a.Id == result.Alert.Id))
                {
                    alert = result.Alert;
                }
            }
            return alert;
        }

        protected override SystemMonitorInfo GetInfo()
        {
            SystemMonitorInfo systemMonitorInfo = new SystemMonitorInfo();

            // Dummy mode takes priority over real hardware.
            if (useDummyEvents)
            {
                systemMonitorInfo.Messages = new List<SIOCodeInfo>();
                List<SIOEvent> superIOEvents = ReadDummySIOFile();
                // An empty or missing dummy file reads back as an empty list, so the file is
                // generated once and then read again.
                if (superIOEvents.Count == 0)
                {
                    GenerateDummySIOFile();
                    superIOEvents = ReadDummySIOFile();
                }
                systemMonitorInfo.Messages = ConvertSIOEvents(superIOEvents);
            }
            else if (HasSuperIO())
            {
                // Forces fresh retrieval so the read below does not return stale events.
                Data.ForceNewEventsRetrieval();
                List<SIOEvent> superIOEvents = Data.ReadSuperIOEvents();
                systemMonitorInfo.Messages = ConvertSIOEvents(superIOEvents);
            }
            // A message counts as read when a log entry has the same code and its timestamp,
            // formatted by Util.GetFormattedDate, equals the message's Time, which
            // ConvertSIOEvents formatted the same way. Matching is therefore only as precise as
            // that format.
            List<SIOEvent> alreadyReadEvents = ReadSIOCodeLog();
            SIOEvent resultMessage = null;
            foreach (var codeInfo in systemMonitorInfo.Messages)
            {
                resultMessage = alreadyReadEvents.Find(
                    o => o.Code == codeInfo.Code &&
                    StringUtil.Equals(Util.GetFormattedDate(o.Timestamp), codeInfo.Time)
                );
                codeInfo.WasRead = (resultMessage != null);
            }
            // With no chip and no dummy mode, Messages is the empty list from SystemMonitorInfo.
            // The loop then does nothing and the alert is null.
            systemMonitorInfo.Alert = GetAlert(systemMonitorInfo);
            // When there are no messages, the stored registry alert is blanked so no stale alert
            // remains.
            if (systemMonitorInfo.Messages.Count == 0)
                ClearSystemMonitorAlertRegistry();
            return systemMonitorInfo;
        }

        public Alert GetAlert(SystemMonitorInfo smInfo)
        {
            var unreadSmInfos = smInfo.Messages.FindAll(sm => !sm.WasRead);
            // Messages are sorted newest first, so Find returns the newest unread message at ERROR
            // level or above. A warning is used only when no such message exists.
            var criticalSmInfo = unreadSmInfos.Find(sm => sm.Type >= SIOTypeEnum.ERROR);
            if (criticalSmInfo == null)
                criticalSmInfo = unreadSmInfos.Find(sm => sm.Type == SIOTypeEnum.WARNING);

            Alert alert = null;
            if (criticalSmInfo != null)
            {
                alert = new Alert();
                alert.Id = "SystemMonitorPerfomance";
                alert.Title = "SystemMonitorTitle";
                alert.Category = "SystemMonitorPerformance";
                alert.Module = "systemMonitorScreen";
                alert.Menu = "checkup";
                alert.ImgToken = "systemMonitorAlert";
                alert.Img = null;
                alert.RemindMeType = -1;
                alert.TargetPipe = null;
                alert.Ignored = false;
                alert.Visible = true;

                // The alert text fields hold keys rather than display text; only Type depends on
                // the severity found.
                switch (criticalSmInfo.Type)
                {
                    case SIOTypeEnum.WARNING:
                        alert.Type = "NonCritical";
                        break;
                    case SIOTypeEnum.ERROR:
                    case SIOTypeEnum.CATASTROPHIC_ERROR:
                        alert.Type = "Critical";
                        break;
                }
                alert.Description = "SystemMonitorAlerts";
            }

            return alert;
        }

        private List<SIOCodeInfo> ConvertSIOEvents(List<SIOEvent> events)
        {
            // If indexing the codes fails or returns null, the result is an empty list.
            Dictionary<string, SIOCodeInfo> allSIOCodes = ErrorHandler.getInstance().TryExecute(() => Data.IndexSIOCodes(), null);

            List<SIOCodeInfo> sioCodeInfoList = new List<SIOCodeInfo>();

            // Sorts the caller's list in place, newest timestamp first, and this order carries
            // through to Messages.
            events.Sort((obj1, obj2) => obj2.Timestamp.CompareTo(obj1.Timestamp));

            if (allSIOCodes != null)
            {
                SIOCodeInfo sioCode = null;
                foreach (SIOEvent sioEvent in events)
                {
                    // Events whose code is not in the index are dropped.
                    sioCode = Data.FindSIOCodeInfo(sioEvent.Code, allSIOCodes);
                    if (sioCode != null)
                    {
                        sioCode.Time = Util.GetFormattedDate(sioEvent.Timestamp);
                        sioCodeInfoList.Add(sioCode);
                    }
                }
            }

            return sioCodeInfoList;
        }

        public override bool IsValid()
        {
            // The monitor is usable only when the base checks pass and a Super I/O chip (or debug
            // mode) is present.
            return base.IsValid() && HasSuperIO();
        }

        public bool HasSuperIO()
        {
            if (isDebugMode)
                return true;
            bool superIOEnabled = false;
            try
            {
                // Super I/O counts as present when the NuvHsiInterface WMI class in root\WMI can
                // be bound. Only ManagementException is caught and treated as absent; other
                // exceptions reach the caller.
                using (ManagementClass Cls = new ManagementClass("root\\WMI", "NuvHsiInterface", null))
                    if (Cls.Methods != null)
                        superIOEnabled = true;
            }
            catch (ManagementException e)
            {
                //NuvHsiInterface not found, no super io
                Logger.getInstance().warn("NuvHsiInterface class not found, no super io.", e);
            }
            return superIOEnabled;
        }

        public override CustomFlagsEnum GetFlag()
        {
            return CustomFlagsEnum.Checkup_ShowSystemMonitor;
        }

        private List<string> GetListOfCodes()
        {
            XmlDocument doc = new XmlDocument();
            List<string> codes = new List<string>();
            try
            {
                // Reads the "code" attribute of every codes/item element. On any failure the error
                // is logged and the codes collected so far are returned.
                doc.Load(Path.Combine(Util.LSCAppPath, "SuperIOCodes.xml"));
                XmlNodeList codeNodes = doc.SelectNodes("codes/item");

                foreach (XmlNode codeNode in codeNodes)
                {
                    codes.Add(codeNode.Attributes["code"].Value);
                }
            }
            catch (Exception ex)
            {
                Logger.getInstance().error("Could not read", "SuperIOCodes.xml", "reason:", ex);
            }
            return codes;
        }

        private void LogReadSIOEvent(List<SIOCodeInfo> codeInfoList)
        {
            try
            {
                // The log is opened in append mode, so earlier read marks are kept.
                using (StreamWriter writer = new StreamWriter(Path.Combine(Util.ProgramDataLSCPath, SIOLogFileName), true))
                {
                    DateTime date = new DateTime();
                    foreach (SIOCodeInfo codeInfo in codeInfoList)
                    {
                        if (codeInfo.WasRead)
                        {
                            try
                            {
                                // Time must match Util.DEFAULT_TIME_STAMP; an entry that fails to
                                // parse is logged and skipped, and the rest are still written.
                                date = DateTime.ParseExact(codeInfo.Time, Util.DEFAULT_TIME_STAMP, CultureInfo.InvariantCulture);
                            }
                            catch (ArgumentException ex)
                            {
                                Logger.getInstance().error("Couldn't parse date & time from", SIOLogFileName, ". Reason:", ex);
                                continue;
                            }
                            catch (FormatException ex)
                            {
                                Logger.getInstance().error("Couldn't parse date & time from", SIOLogFileName, ". Reason:", ex);
                                continue;
                            }

                            try
                            {
                                // Stored as milliseconds since DateTime's zero point, which is
                                // ticks / 10000. ReadSIOCodeLog reverses this by multiplying by
                                // TicksPerMillisecond.
                                writer.WriteLine(codeInfo.Code + " " + date.Ticks / TimeSpan.TicksPerMillisecond);
                            }
                            catch (IOException ex)
                            {
                                Logger.getInstance().error("Could not write to SIO log file. Reason:", ex);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.getInstance().error(e);
            }
        }

        private List<SIOEvent> ReadSIOCodeLog()
        {
            List<SIOEvent> codeInfoList = new List<SIOEvent>();
            try
            {
                string filePath = Path.Combine(Util.ProgramDataLSCPath, SIOLogFileName);
                // A missing log means nothing has been read yet, so the list stays empty.
                if (File.Exists(filePath))
                {
                    using (StreamReader reader = new StreamReader(filePath))
                    {
                        while (!reader.EndOfStream)
                        {
                            string line = reader.ReadLine();
                            // Lines with fewer than two space-separated fields are skipped. A
                            // non-numeric timestamp throws, and lines after it are not read; the
                            // entries already collected are returned.
                            string[] sioCode = line.Split(new[] { ' ' });
                            if (sioCode.Length > 1)
                            {
                                var codeInfo = new SIOEvent();
                                codeInfo.Code = sioCode[0];
                                codeInfo.Timestamp = new DateTime(Convert.ToInt64(sioCode[1]) * TimeSpan.TicksPerMillisecond);
                                codeInfoList.Add(codeInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
            }
            return codeInfoList;
        }

        public void MarkEventAsRead()
        {
            SystemMonitorInfo sysInfo = GetInformation(false);
            if (sysInfo.Messages != null)
            {
                // WasRead is set before logging because LogReadSIOEvent writes only entries with
                // WasRead true.
                List<SIOCodeInfo> unreadEvents = sysInfo.Messages.FindAll(m => !m.WasRead);
                unreadEvents.ForEach(sioCode => sioCode.WasRead = true);
                LogReadSIOEvent(unreadEvents);
                ClearSystemMonitorAlertRegistry();
            }
        }

        public void EnableSystemMonitorAlerts(bool enabled)
        {
            // The setting is saved to the registry first, then the monitoring process is started
            // or stopped to match.
            RegistryUtil.SetSystemMonitorAlertsRegistryKey(enabled);
            Data.StartStopSystemMonitorSWProcess(enabled);
        }

        private static void ClearSystemMonitorAlertRegistry()
        {
            // CreateSubKey opens the key or creates it under HKLM; the alert value is then set to
            // an empty string.
            using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Evritra\Evritra Solution Center\System Monitor", RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (regKey != null)
                    regKey.SetValue("SystemMonitorAlert", "", RegistryValueKind.String);
            }
        }

        private void GenerateDummySIOFile()
        {
            int maxNumberOfDuplicateEntries = 10;
            DateTime yearDate = new DateTime(2014, 1, 1);
            // The range of random offsets, in seconds, from yearDate to today's midnight.
            int maxTimeInterval = Convert.ToInt32((DateTime.Today - yearDate).TotalSeconds);
            List<string> allSIOCodes = GetListOfCodes();
            Random random = new Random();
            // One code is added to the code list read from the XML file.
            allSIOCodes.Add("D324");
            string actualSIOCode = "";
            using (StreamWriter writer = new StreamWriter(Path.Combine(Util.ProgramDataLSCPath, DummySIOFileName), true))
            {
                foreach (string sioCode in allSIOCodes)
                {
                    // The bound is drawn again on each pass, so the loop stops the first time i
                    // reaches a fresh draw. Each code is written at least once and at most 10
                    // times.
                    for (int i = 0; i < random.Next(maxNumberOfDuplicateEntries) + 1; i++)
                    {
                        if (sioCode.Contains("_"))
                        {
                            // Every underscore in a code gets the same random digit, from 0 to 8.
                            actualSIOCode = sioCode.Replace("_", random.Next(9).ToString());
                        }
                        else
                        {
                            actualSIOCode = sioCode;
                        }

                        try
                        {

                            // The timestamp is a random second after yearDate, written in
                            // milliseconds like the read log.
                            writer.WriteLine(actualSIOCode + " " + yearDate.AddSeconds(random.Next(maxTimeInterval)).Ticks / TimeSpan.TicksPerMillisecond);
                        }
                        catch (IOException ex)
                        {
                            Logger.getInstance().error("Could not write to dummy SIO file. Reason:", ex);
                        }
                    }
                }
            }
        }

        private List<SIOEvent> ReadDummySIOFile()
        {
            List<SIOEvent> allEvents = new List<SIOEvent>();
            try
            {
                // If the file is missing, StreamReader throws; the error is handled and an empty
                // list is returned, which makes GetInfo generate the file.
                using (StreamReader reader = new StreamReader(Path.Combine(Util.ProgramDataLSCPath, DummySIOFileName)))
                {
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        string[] sioCode = line.Split(new[] { ' ' });
                        // Same line format and parsing as ReadSIOCodeLog.
                        if (sioCode.Length > 1)
                        {
                            var codeInfo = new SIOEvent();
                            codeInfo.Code = sioCode[0];
                            codeInfo.Timestamp = new DateTime(Convert.ToInt64(sioCode[1]) * TimeSpan.TicksPerMillisecond);
                            allEvents.Add(codeInfo);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
            }
            return allEvents;
        }
    }
}
