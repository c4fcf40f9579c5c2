/*
 * Holds one event log record; process id, thread id and creation time are nullable, so a missing
 * value stays distinct from zero.
 */
using System;
using System.Collections.Generic;

namespace Entity
{
    public class EventLogInfo
    {
        public int Id { get; set; }
        public int? ProcessId { get; set; }
        public int? ThreadId { get; set; }
        public DateTime? TimeCreated { get; set; }
        public List<string> Properties { get; set; }
        public string Publisher { get; set; }
        public string Descritption { get; set; }
    }
}
