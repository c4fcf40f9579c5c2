/*
 * Declares reading SuperIO events, indexing SIO codes by string and finding one, forcing a new
 * event read, and starting or stopping the monitor process.
 */
using System.Collections.Generic;
using Entity;

namespace DataInterface
{
    public interface ISystemMonitorData
    {
        void ForceNewEventsRetrieval();
        List<SIOEvent> ReadSuperIOEvents();
        Dictionary<string, SIOCodeInfo> IndexSIOCodes();
        SIOCodeInfo FindSIOCodeInfo(string code, Dictionary<string, SIOCodeInfo> codes);
        void StartStopSystemMonitorSWProcess(bool enabled);
        bool HasSuperIOEventLog();
    }
}
