// Stands in for the PlaLibrary interop of Performance Logs and Alerts (tlbimp of pla.dll): the interfaces and enums DataCollectorBusiness uses.
namespace PlaLibrary
{
    public enum DataCollectorType
    {
        plaPerformanceCounter = 0,
        plaTrace = 1,
        plaConfiguration = 2,
        plaAlert = 3,
        plaApiTrace = 4
    }

    /// <summary>
    /// Lacks the real enum's plaUpdateRunningInstance and plaFlushTrace.
    /// </summary>
    public enum CommitMode
    {
        plaCreateNew = 1,
        plaModify = 2,
        plaCreateOrModify = 3,
        plaValidateOnly = 4096
    }

    /// <summary>
    /// The real enum also has plaCompiling, plaPending and plaUndefined.
    /// </summary>
    public enum DataCollectorSetStatus
    {
        plaStopped = 0,
        plaRunning = 1
    }

    public interface IDataCollector
    {
        string name { get; set; }
    }

    public interface IAlertDataCollector : IDataCollector
    {
        bool EventLog { get; set; }
        System.Array AlertThresholds { get; set; }
        string TriggerDataCollectorSet { get; set; }
        uint SampleInterval { get; set; }
    }

    public interface IDataCollectorCollection
    {
        IDataCollector CreateDataCollector(DataCollectorType Type);
        void Add(object collector);
    }

    public interface IDataCollectorSet
    {
        IDataCollectorCollection DataCollectors { get; }
        string DisplayName { get; set; }
        string Description { get; set; }
        string SubdirectoryFormatPattern { get; set; }
        System.Array Keywords { get; set; }
        string Security { get; set; }
        DataCollectorSetStatus Status { get; }
        void Commit(string name, string Server, CommitMode mode);
        void Query(string name, string Server);
        void start(bool Synchronous);
        void Stop(bool Synchronous);
        void Delete();
    }
}
