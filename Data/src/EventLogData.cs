using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using DataInterface;

namespace Data
{
    public class EventLogData : IEventLogData
    {
        /// <summary>
        /// The query is an XPath filter or a QueryList over the named log; the caller disposes the
        /// reader.
        /// </summary>
        public EventLogReader GetEventReader(string path, string query)
        {
            return new EventLogReader(new EventLogQuery(path, PathType.LogName, query));
        }

        /// <summary>
        /// Registers the source on the log first when it is not known yet.
        /// </summary>
        public void AddEventLog(string source, string logName, string message)
        {
            if (!EventLog.SourceExists(source))
            {
                EventLog.CreateEventSource(source, logName);
            }
            EventLog.WriteEntry(source, message, EventLogEntryType.Information);
        }
    }
}
