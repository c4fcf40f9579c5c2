// Stands in for System.Diagnostics.Eventing.Reader.EventRecord (System.Core on Windows; absent from Mono).
using System.Globalization;
using System.Xml;

namespace System.Diagnostics.Eventing.Reader
{
    /// <summary>
    /// One event as the Windows event XML (Event/System, Event/EventData or Event/UserData).
    /// </summary>
    public class EventRecord : IDisposable
    {
        private readonly string xml;

        internal EventRecord(XmlDocument document)
        {
            xml = document.DocumentElement.OuterXml;

            XmlElement system = document.DocumentElement["System"];
            XmlElement execution = system == null ? null : system["Execution"];
            int processId;
            if (execution != null && int.TryParse(execution.GetAttribute("ProcessID"), NumberStyles.Integer, CultureInfo.InvariantCulture, out processId))
            {
                ProcessId = processId;
            }

            XmlElement timeCreated = system == null ? null : system["TimeCreated"];
            if (timeCreated != null && timeCreated.HasAttribute("SystemTime"))
            {
                // Windows gives TimeCreated in local time.
                TimeCreated = DateTime.Parse(timeCreated.GetAttribute("SystemTime"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime();
            }
        }

        public int? ProcessId { get; private set; }

        public DateTime? TimeCreated { get; private set; }

        public string ToXml()
        {
            return xml;
        }

        /// <summary>
        /// Windows releases the event's handle here; this record holds none.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
