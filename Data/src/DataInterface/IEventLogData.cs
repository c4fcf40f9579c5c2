/*
 * Declares reading a named log through a query, and writing an informational message under a
 * source.
 */
using System.Diagnostics.Eventing.Reader;

namespace DataInterface
{
    public interface IEventLogData
    {
        EventLogReader GetEventReader(string path, string query);
        void AddEventLog(string source, string logName, string message);
    }
}
