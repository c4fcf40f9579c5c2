/*
 * Task enabled state and last and next run times, all as strings.
 */
using System;

namespace Entity
{
    public class TaskInfo
    {
        public String Enabled { get; set; }

        public String LastRunTime { get; set; }

        public String NextRunTime { get; set; }
    }
}
