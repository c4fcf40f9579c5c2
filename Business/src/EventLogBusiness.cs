/*
 * Reads the Windows event log through an IEventLogData provider to find when a named alert fired
 * during the previous calendar day. GetEventViewerAlerts first runs the ID 1003 query for that
 * name and joins the process IDs from at most the first 21 matching records into an XPath "or"
 * condition. It then runs the ID 2031 query limited to those processes and to events created
 * between yesterday's and today's midnight. AddEventLog uses the same start events to write the
 * latest process ID to the Application log. All queries go through GetEventRecords, which streams
 * records lazily.
 */
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Text;
using DataInterface;
using System;
using System.Linq;

namespace Business
{
    public class EventLogBusiness
    {
        private const string EVENT_VIEWER_PATH = "Microsoft-Windows-Diagnosis-Pla/Operational";
        /// <summary>
        /// {0} receives the alert name verbatim inside single quotes.
        /// </summary>
        private const string ALERTS_STARTED_EVENT_SPEC = "*[System/EventID=1003 and UserData/DataCollectorSetStart/Name='{0}']";
        /// <summary>
        /// {0} is the log path, {1} the process condition from GetEventViewerProcessesId, and {2}
        /// and {3} the largest and smallest allowed event age in milliseconds; the comparison
        /// operators are entity-escaped because the query is XML.
        /// </summary>
        private const string ALERTS_OCCURED_EVENT_SPEC1 = "<QueryList>" +
                                                         "  <Query Id=\"0\" Path=\"{0}\">" +
                                                         "    <Select Path=\"{0}\">" +
                                                         "        *[System[ " +
                                                         "         TimeCreated[timediff(@SystemTime) &lt;= {2} and timediff(@SystemTime) &gt;= {3}] and EventID=2031 and Execution[{1}]]]" +
                                                         "    </Select>" +
                                                         "  </Query>" +
                                                         "</QueryList>";
        /// <summary>
        /// Same ID 1003 match as ALERTS_STARTED_EVENT_SPEC, wrapped in a QueryList, with {0} the
        /// log path and {1} the alert name.
        /// </summary>
        private const string ALERTS_ID_OCCURED_EVENT_SPEC1 = "<QueryList>" +
                                                         "  <Query Id=\"0\" Path=\"{0}\">" +
                                                         "    <Select Path=\"{0}\">" +
                                                         "        *[System[ " +
                                                         "         EventID=1003] and UserData/DataCollectorSetStart/Name='{1}']" +
                                                         "    </Select>" +
                                                         "  </Query>" +
                                                         "</QueryList>";
        private IEventLogData eventLogData;

        // Calc from 24hrs Time
        private long TimeFromLast24Hours
        {
            get
            {
                // Total miliseconds from 24h
                return 24 * 60 * 60 * 1000;
            }
        }

        // Calc from present day Time
        private long TimeFromPresentDay
        {
            get
            {
                // The local clock is read on every access, so properties evaluated one after
                // another can differ by the time between the calls.
                TimeSpan present = DateTime.Now.TimeOfDay;

                // Total miliseconds from present day
                return (long)present.TotalMilliseconds;
            }
        }

        // Calc from yesterday at 00h00
        private long TimeFromYesterday00h
        {
            get
            {
                // At 06:00 this is 86,400,000 + 21,600,000 = 108,000,000 ms, the age of
                // yesterday's midnight.
                return TimeFromLast24Hours + TimeFromPresentDay;
            }
        }

        // Calc from today at 00h00
        private long TimeFromToday00h
        {
            get
            {
                // The age of today's midnight: at 06:00 this gives 21,600,000 ms.
                return TimeFromPresentDay;
            }
        }

        public EventLogBusiness(IDataFactory dataFactory)
        {
            this.eventLogData = dataFactory.GetEventLogData();
        }

        /// <summary>
        /// The reader is opened only when enumeration starts and is disposed when it ends or the
        /// enumerator is disposed; records are handed out one at a time, and disposing them is left
        /// to the caller.
        /// </summary>
        public IEnumerable<EventRecord> GetEventRecords(string pathEvent, string queryString)
        {
            using (EventLogReader logReader = eventLogData.GetEventReader(pathEvent, queryString))
            {
                // Get Only one event
                EventRecord eventInstance = logReader.ReadEvent();

                // Read Events while has info
                while (eventInstance != null)
                {
                    yield return eventInstance;
                    eventInstance = logReader.ReadEvent();
                }
            }
        }

        /// <summary>
        /// Returns false after passing the exception to ErrorHandler, including when no start event
        /// matches, because Last throws on an empty sequence.
        /// </summary>
        public bool AddEventLog(string alertName)
        {
            bool status;
            try
            {
                string eventSpec1 = string.Format(ALERTS_STARTED_EVENT_SPEC, alertName);
                IEnumerable<EventRecord> eventRecords = GetEventRecords(EVENT_VIEWER_PATH, eventSpec1);
                // Last enumerates every matching record and keeps the final one read.
                string pid = eventRecords.Last().ProcessId.ToString();
                string txt = "AlertName=" + alertName + "\n";
                txt += "ProcessId=" + pid + "\n";
                txt += "DIV\n";
                eventLogData.AddEventLog("LSC", "Application", txt);
                status = true;
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
                status = false;
            }
            return status;
        }

        public string GetEventViewerProcessesId(string alertName)
        {
            string eventSpec1 = string.Format(ALERTS_ID_OCCURED_EVENT_SPEC1, EVENT_VIEWER_PATH, alertName);
            IEnumerable<EventRecord> eventRecords = GetEventRecords(EVENT_VIEWER_PATH, eventSpec1);
            int count = 0;
            StringBuilder sb = new StringBuilder();
            foreach (EventRecord record in eventRecords)
            {
                // Only records at positions 0 through 20 add a condition; later records are still
                // counted and disposed.
                if(count <= 20)
                {
                    if (record.ProcessId.HasValue)
                    {
                        sb.Append(" or @ProcessID=").Append(record.ProcessId.Value.ToString());
                    }
                }
                count++;
                record.Dispose();
            }

            if(sb.Length > 0)
            {
                // Drops the leading " or ", so " or @ProcessID=12 or @ProcessID=40" becomes
                // "@ProcessID=12 or @ProcessID=40".
                sb.Remove(0, 4);
                return sb.ToString();
            }

            // Without any process IDs, Execution still gets a well-formed term.
            return "@ProcessID=0";
        }

        public IEnumerable<string> GetEventViewerAlerts(string alertName)
        {

            string eventId = GetEventViewerProcessesId(alertName);

            // Because {2} is yesterday's midnight age and {3} today's, only events created
            // yesterday match.
            string alertsOccurredEvent = string.Format(ALERTS_OCCURED_EVENT_SPEC1,
                                                EVENT_VIEWER_PATH,
                                                eventId,
                                                TimeFromYesterday00h,
                                                TimeFromToday00h);
            IEnumerable<EventRecord> eventRecords = GetEventRecords(EVENT_VIEWER_PATH, alertsOccurredEvent);

            foreach (EventRecord record in eventRecords)
            {
                // Each record is disposed when the consumer asks for the next value or stops
                // enumerating.
                using (record)
                {
                    if (record.TimeCreated != null)
                    {
                        yield return record.TimeCreated.Value.ToString();
                    }
                }
            }
        }
    }
}
