// Stands in for System.Diagnostics.Eventing.Reader.EventLogReader (System.Core on Windows; absent from Mono).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;

namespace System.Diagnostics.Eventing.Reader
{
    /// <summary>
    /// Reads the events of one log from the store of Mono's classic EventLog
    /// (MONO_EVENTLOG_TYPE=local:&lt;dir&gt;): each event is a file &lt;dir&gt;/&lt;log&gt;/&lt;n&gt;.log
    /// ("InstanceID: ", "EntryType: ", "Source: ", "Category: ", "TimeGenerated: yyyyMMddHHmmssfff"
    /// in local time, "ReplacementStrings: n", then the n strings each ended by a NUL character, then
    /// the Base64 of the binary data). A log name with a slash ("Microsoft-Windows-Diagnosis-Pla/Operational")
    /// is a subfolder. An entry whose first string is an &lt;Event&gt; document is that event; any
    /// other entry becomes an event with the strings as EventData/Data and the binary data as
    /// EventData/Binary. Events come in order of n; the query is evaluated as XPath on each event,
    /// names compared without namespaces and timediff(@SystemTime) the milliseconds from the event
    /// to now. Without a local store, or when the log has no folder, there are no events.
    /// </summary>
    public class EventLogReader : IDisposable
    {
        private const string EventNamespace = "http://schemas.microsoft.com/win/2004/08/events/event";

        private readonly Queue<EventRecord> records = new Queue<EventRecord>();

        public EventLogReader(EventLogQuery eventQuery)
        {
            string filter = Filter(eventQuery.Query);
            // Only the log name is used and ThePathType is ignored, so a FilePath query for an
            // .evtx file finds no events here, where the real reader opens that file.
            string logFolder = LogFolder(eventQuery.Path);
            // This gives an empty reader, while the real reader throws EventLogNotFoundException
            // for a log that does not exist.
            if (logFolder == null || !Directory.Exists(logFolder))
            {
                return;
            }

            XPathExpression expression = null;
            if (filter != null)
            {
                try
                {
                    // .NET compiles the filter as full XPath 1.0, so it accepts expressions that
                    // the event log's restricted XPath subset would reject.
                    expression = XPathExpression.Compile(Regex.Replace(filter, @"timediff\(\s*@SystemTime\s*\)", "number(@TimeDiff)"));
                }
                catch (XPathException e)
                {
                    throw new EventLogException("The specified query is invalid: " + e.Message, e);
                }
            }

            DateTime now = DateTime.UtcNow;
            // Every entry is read and filtered here in the constructor, while the real reader
            // fetches events in batches as ReadEvent is called.
            var files = Directory.GetFiles(logFolder, "*.log")
                .Select(f => new { File = f, Index = ParseIndex(f) })
                .Where(f => f.Index >= 0)
                .OrderBy(f => f.Index);
            foreach (var file in files)
            {
                XmlDocument document = ReadEntry(file.File, file.Index, eventQuery.Path);
                if (expression == null || Matches(document, expression, now))
                {
                    records.Enqueue(new EventRecord(document));
                }
            }
        }

        /// <summary>
        /// The next event, or null at the end.
        /// </summary>
        public EventRecord ReadEvent()
        {
            return records.Count > 0 ? records.Dequeue() : null;
        }

        public void Dispose()
        {
            records.Clear();
        }

        /// <summary>
        /// The folder of Mono's local event-log store, or null when MONO_EVENTLOG_TYPE names none.
        /// </summary>
        internal static string StoreFolder()
        {
            string type = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            if (type == null || !type.StartsWith("local", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            int colon = type.IndexOf(':');
            if (colon >= 0 && colon < type.Length - 1)
            {
                return type.Substring(colon + 1);
            }
            // Mono's own default store.
            return "/var/lib/mono/eventlog";
        }

        private static string LogFolder(string logName)
        {
            string store = StoreFolder();
            if (store == null || string.IsNullOrEmpty(logName))
            {
                return null;
            }
            return Path.Combine(store, logName.Replace('\\', '/'));
        }

        private static int ParseIndex(string file)
        {
            int index;
            return int.TryParse(Path.GetFileNameWithoutExtension(file), NumberStyles.None, CultureInfo.InvariantCulture, out index) ? index : -1;
        }

        /// <summary>
        /// The XPath filter of a query: the text of the first Select of a QueryList, or the query
        /// itself.
        /// </summary>
        private static string Filter(string query)
        {
            if (string.IsNullOrEmpty(query) || query.Trim() == "*")
            {
                return null;
            }
            if (query.TrimStart().StartsWith("<", StringComparison.Ordinal))
            {
                XmlDocument queryList = new XmlDocument();
                try
                {
                    queryList.LoadXml(query);
                }
                catch (XmlException e)
                {
                    throw new EventLogException("The specified query is invalid: " + e.Message, e);
                }
                // Only the first Select counts. Further Select elements, Suppress elements and
                // each Select's Path attribute are ignored, unlike the real event log, which
                // applies them all.
                XmlNode select = queryList.SelectSingleNode("//Select");
                if (select == null)
                {
                    throw new EventLogException("The specified query is invalid.");
                }
                return select.InnerText.Trim();
            }
            return query.Trim();
        }

        private static XmlDocument ReadEntry(string file, int index, string logName)
        {
            string text = File.ReadAllText(file, Encoding.UTF8);
            Dictionary<string, string> header = new Dictionary<string, string>();
            int position = 0;
            while (position < text.Length && header.Count < 6)
            {
                int end = text.IndexOf('\n', position);
                if (end < 0)
                {
                    end = text.Length;
                }
                string line = text.Substring(position, end - position).TrimEnd('\r');
                position = end + 1;
                int colon = line.IndexOf(": ", StringComparison.Ordinal);
                if (colon > 0)
                {
                    header[line.Substring(0, colon)] = line.Substring(colon + 2);
                }
            }

            int count = int.Parse(Header(header, "ReplacementStrings", "0"), CultureInfo.InvariantCulture);
            List<string> strings = new List<string>();
            for (int i = 0; i < count && position <= text.Length; i++)
            {
                int end = text.IndexOf('\0', position);
                if (end < 0)
                {
                    end = text.Length;
                }
                strings.Add(text.Substring(position, end - position));
                position = end + 1;
            }
            string base64 = position < text.Length ? text.Substring(position).Trim() : "";
            byte[] data = base64.Length > 0 ? Convert.FromBase64String(base64) : new byte[0];

            DateTime generated = DateTime.ParseExact(Header(header, "TimeGenerated", ""), "yyyyMMddHHmmssfff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
            string systemTime = generated.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture);
            string eventId = Header(header, "InstanceID", "0");

            XmlDocument document = new XmlDocument();
            if (strings.Count > 0 && strings[0].TrimStart().StartsWith("<Event", StringComparison.Ordinal))
            {
                document.LoadXml(strings[0]);
                XmlElement system = document.DocumentElement["System"] ?? Append(document.DocumentElement, "System");
                if (system["EventID"] == null)
                {
                    Append(system, "EventID").InnerText = eventId;
                }
                if (system["TimeCreated"] == null)
                {
                    Append(system, "TimeCreated").SetAttribute("SystemTime", systemTime);
                }
                if (system["Channel"] == null)
                {
                    Append(system, "Channel").InnerText = logName;
                }
                return document;
            }

            document.AppendChild(document.CreateElement("Event", EventNamespace));
            XmlElement systemElement = Append(document.DocumentElement, "System");
            Append(systemElement, "Provider").SetAttribute("Name", Header(header, "Source", ""));
            Append(systemElement, "EventID").InnerText = eventId;
            Append(systemElement, "Level").InnerText = Level(Header(header, "EntryType", "4"));
            Append(systemElement, "Task").InnerText = Header(header, "Category", "0");
            Append(systemElement, "TimeCreated").SetAttribute("SystemTime", systemTime);
            Append(systemElement, "EventRecordID").InnerText = index.ToString(CultureInfo.InvariantCulture);
            Append(systemElement, "Channel").InnerText = logName;
            Append(systemElement, "Computer").InnerText = Environment.MachineName;
            XmlElement eventData = Append(document.DocumentElement, "EventData");
            foreach (string s in strings)
            {
                Append(eventData, "Data").InnerText = s;
            }
            if (data.Length > 0)
            {
                Append(eventData, "Binary").InnerText = BitConverter.ToString(data).Replace("-", "");
            }
            return document;
        }

        private static string Header(Dictionary<string, string> header, string name, string defaultValue)
        {
            string value;
            return header.TryGetValue(name, out value) ? value : defaultValue;
        }

        /// <summary>
        /// EventLogEntryType (number or name) to the event Level: Error 2, Warning 3, others 4.
        /// </summary>
        private static string Level(string entryType)
        {
            switch (entryType)
            {
                case "1":
                case "Error":
                    return "2";
                case "2":
                case "Warning":
                    return "3";
                default:
                    return "4";
            }
        }

        private static XmlElement Append(XmlElement parent, string name)
        {
            XmlElement child = parent.OwnerDocument.CreateElement(name, parent.NamespaceURI);
            parent.AppendChild(child);
            return child;
        }

        /// <summary>
        /// Evaluates the filter on a copy of the event without namespaces, whose TimeCreated carries
        /// the age in milliseconds as TimeDiff.
        /// </summary>
        private static bool Matches(XmlDocument document, XPathExpression expression, DateTime now)
        {
            XmlDocument plain = new XmlDocument();
            plain.AppendChild(Strip(plain, document.DocumentElement));
            XmlElement system = plain.DocumentElement["System"];
            XmlElement timeCreated = system == null ? null : system["TimeCreated"];
            if (timeCreated != null && timeCreated.HasAttribute("SystemTime"))
            {
                DateTime created = DateTime.Parse(timeCreated.GetAttribute("SystemTime"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                timeCreated.SetAttribute("TimeDiff", ((long)(now - created).TotalMilliseconds).ToString(CultureInfo.InvariantCulture));
            }
            object result = plain.CreateNavigator().Evaluate(expression);
            if (result is XPathNodeIterator)
            {
                return ((XPathNodeIterator)result).MoveNext();
            }
            return Convert.ToBoolean(result, CultureInfo.InvariantCulture);
        }

        private static XmlNode Strip(XmlDocument target, XmlNode node)
        {
            if (node is XmlElement)
            {
                XmlElement copy = target.CreateElement(node.LocalName);
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    if (attribute.Prefix != "xmlns" && attribute.Name != "xmlns")
                    {
                        copy.SetAttribute(attribute.LocalName, attribute.Value);
                    }
                }
                foreach (XmlNode child in node.ChildNodes)
                {
                    XmlNode stripped = Strip(target, child);
                    if (stripped != null)
                    {
                        copy.AppendChild(stripped);
                    }
                }
                return copy;
            }
            if (node is XmlText || node is XmlCDataSection || node is XmlWhitespace || node is XmlSignificantWhitespace)
            {
                return target.CreateTextNode(node.Value);
            }
            return null;
        }
    }
}
