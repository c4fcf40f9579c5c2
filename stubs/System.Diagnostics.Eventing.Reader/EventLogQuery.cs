// Stands in for System.Diagnostics.Eventing.Reader.EventLogQuery (System.Core on Windows; absent from Mono).
namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1,
        FilePath = 2
    }

    /// <summary>
    /// A log name and an optional query: an XPath filter (*[System/EventID=1003 and ...]) or a
    /// QueryList whose Select holds the filter. A null query reads every event of the log.
    /// </summary>
    public class EventLogQuery
    {
        public EventLogQuery(string path, PathType pathType)
            : this(path, pathType, null)
        {
        }

        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            ThePathType = pathType;
            Query = query;
        }

        internal string Path { get; private set; }

        internal PathType ThePathType { get; private set; }

        internal string Query { get; private set; }
    }
}
