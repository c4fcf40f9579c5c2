// Stands in for the Performance Logs and Alerts service (DataCollectorSetClass of pla.dll): committed sets are files under LSC_PLA_DIR.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Xml.Linq;

namespace PlaLibrary
{
    /// <summary>
    /// A committed set is the file &lt;name&gt;.xml in the folder LSC_PLA_DIR (unset: "Pla" beside
    /// this dll); "service\name" and "name" are the same set. Query of a set never committed throws
    /// COMException 0x80300002 (PLA_E_DCS_NOT_FOUND). start marks the set running and, like the
    /// service, appends event 1003 (DataCollectorSetStart, with the name and this process's id) to
    /// the Microsoft-Windows-Diagnosis-Pla/Operational log of Mono's local event-log store
    /// (MONO_EVENTLOG_TYPE=local:&lt;dir&gt;), where the event-log reader stand-in finds it.
    /// </summary>
    public class DataCollectorSetClass : IDataCollectorSet
    {
        private const string PlaLog = "Microsoft-Windows-Diagnosis-Pla/Operational";

        private readonly DataCollectorCollection dataCollectors = new DataCollectorCollection();
        private string name;

        public IDataCollectorCollection DataCollectors { get { return dataCollectors; } }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string SubdirectoryFormatPattern { get; set; }
        public Array Keywords { get; set; }
        public string Security { get; set; }
        public DataCollectorSetStatus Status { get; private set; }

        /// <summary>
        /// Server is ignored and every mode but plaValidateOnly acts as create-or-modify:
        /// plaCreateNew overwrites an existing set and plaModify creates a missing one, where the
        /// service fails both, and plaValidateOnly returns without validating.
        /// </summary>
        public void Commit(string name, string Server, CommitMode mode)
        {
            if (mode == CommitMode.plaValidateOnly)
            {
                return;
            }
            this.name = SetName(name);
            if (File.Exists(SetFile(this.name)))
            {
                Status = (DataCollectorSetStatus)(int)XElement.Load(SetFile(this.name)).Attribute("Status");
            }
            Save();
        }

        /// <summary>
        /// Server is ignored, and only the properties and alert collectors that Save writes are
        /// read back.
        /// </summary>
        public void Query(string name, string Server)
        {
            string file = SetFile(SetName(name));
            if (!File.Exists(file))
            {
                throw new COMException("Data Collector Set was not found.", unchecked((int)0x80300002));
            }
            XElement set = XElement.Load(file);
            this.name = SetName(name);
            DisplayName = (string)set.Attribute("DisplayName");
            Description = (string)set.Attribute("Description");
            SubdirectoryFormatPattern = (string)set.Attribute("SubdirectoryFormatPattern");
            Security = (string)set.Attribute("Security");
            Keywords = set.Elements("Keyword").Select(k => k.Value).ToArray();
            Status = (DataCollectorSetStatus)(int)set.Attribute("Status");
            dataCollectors.Items.Clear();
            foreach (XElement alert in set.Elements("Alert"))
            {
                dataCollectors.Items.Add(new AlertDataCollector
                {
                    name = (string)alert.Attribute("name"),
                    EventLog = (bool)alert.Attribute("EventLog"),
                    TriggerDataCollectorSet = (string)alert.Attribute("TriggerDataCollectorSet"),
                    SampleInterval = (uint)alert.Attribute("SampleInterval"),
                    AlertThresholds = alert.Elements("AlertThreshold").Select(t => t.Value).ToArray()
                });
            }
        }

        /// <summary>
        /// Nothing is collected: the service starts the set's collectors, while this only marks the
        /// set running, saves it and logs the start event. Synchronous is ignored.
        /// </summary>
        public void start(bool Synchronous)
        {
            Status = DataCollectorSetStatus.plaRunning;
            Save();
            WriteStartEvent();
        }

        /// <summary>
        /// Only the saved status changes, and Synchronous is ignored.
        /// </summary>
        public void Stop(bool Synchronous)
        {
            Status = DataCollectorSetStatus.plaStopped;
            Save();
        }

        public void Delete()
        {
            File.Delete(SetFile(name));
        }

        private void Save()
        {
            Directory.CreateDirectory(StoreFolder());
            new XElement("DataCollectorSet",
                new XAttribute("Name", name),
                new XAttribute("DisplayName", DisplayName ?? ""),
                new XAttribute("Description", Description ?? ""),
                new XAttribute("SubdirectoryFormatPattern", SubdirectoryFormatPattern ?? ""),
                new XAttribute("Security", Security ?? ""),
                new XAttribute("Status", (int)Status),
                (Keywords ?? new string[0]).Cast<object>().Select(k => new XElement("Keyword", k)),
                dataCollectors.Items.Select(a => new XElement("Alert",
                    new XAttribute("name", a.name ?? ""),
                    new XAttribute("EventLog", a.EventLog),
                    new XAttribute("TriggerDataCollectorSet", a.TriggerDataCollectorSet ?? ""),
                    new XAttribute("SampleInterval", a.SampleInterval),
                    (a.AlertThresholds ?? new string[0]).Cast<object>().Select(t => new XElement("AlertThreshold", t))))).Save(SetFile(name));
        }

        /// <summary>
        /// Appends the entry as Mono's LocalFileEventLog writes one (next number in the log's
        /// folder), its single string being the event's XML.
        /// </summary>
        private void WriteStartEvent()
        {
            string type = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            if (type == null || !type.StartsWith("local", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            // "local" alone is Mono's own default store.
            string store = type.Length > "local:".Length ? type.Substring("local:".Length) : "/var/lib/mono/eventlog";
            string logFolder = Path.Combine(store, PlaLog);
            Directory.CreateDirectory(logFolder);
            int index = 1 + Directory.GetFiles(logFolder, "*.log")
                .Select(f => { int n; return int.TryParse(Path.GetFileNameWithoutExtension(f), out n) ? n : 0; })
                .DefaultIfEmpty(0).Max();

            string xml = "<Event xmlns=\"http://schemas.microsoft.com/win/2004/08/events/event\">" +
                         "<System><Provider Name=\"Microsoft-Windows-Diagnosis-PLA\" /><EventID>1003</EventID><Level>4</Level>" +
                         "<Execution ProcessID=\"" + Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture) + "\" ThreadID=\"0\" />" +
                         "<Channel>" + PlaLog + "</Channel><Computer>" + SecurityElement.Escape(Environment.MachineName) + "</Computer></System>" +
                         "<UserData><DataCollectorSetStart xmlns=\"http://manifests.microsoft.com/win/2004/08/windows/pla\"><Name>" + SecurityElement.Escape(name) + "</Name></DataCollectorSetStart></UserData>" +
                         "</Event>";
            StringBuilder entry = new StringBuilder();
            entry.Append("InstanceID: 1003\n");
            entry.Append("EntryType: 4\n");
            entry.Append("Source: Microsoft-Windows-Diagnosis-PLA\n");
            entry.Append("Category: 0\n");
            entry.Append("TimeGenerated: ").Append(DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture)).Append("\n");
            entry.Append("ReplacementStrings: 1\n");
            entry.Append(xml).Append('\0');
            File.WriteAllText(Path.Combine(logFolder, index.ToString(CultureInfo.InvariantCulture) + ".log"), entry.ToString());
        }

        private static string SetName(string name)
        {
            return name.StartsWith(@"service\", StringComparison.OrdinalIgnoreCase) ? name.Substring(@"service\".Length) : name;
        }

        private static string SetFile(string name)
        {
            return Path.Combine(StoreFolder(), name + ".xml");
        }

        private static string StoreFolder()
        {
            string folder = Environment.GetEnvironmentVariable("LSC_PLA_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.GetDirectoryName(typeof(DataCollectorSetClass).Assembly.Location), "Pla");
            }
            return folder;
        }
    }

    internal class DataCollectorCollection : IDataCollectorCollection
    {
        internal readonly List<AlertDataCollector> Items = new List<AlertDataCollector>();

        /// <summary>
        /// Whatever Type is asked for, this returns an alert collector, whereas the service creates
        /// a collector of that type.
        /// </summary>
        public IDataCollector CreateDataCollector(DataCollectorType Type)
        {
            return new AlertDataCollector();
        }

        public void Add(object collector)
        {
            Items.Add((AlertDataCollector)collector);
        }
    }

    internal class AlertDataCollector : IAlertDataCollector
    {
        public string name { get; set; }
        public bool EventLog { get; set; }
        public Array AlertThresholds { get; set; }
        public string TriggerDataCollectorSet { get; set; }
        public uint SampleInterval { get; set; }
    }
}
