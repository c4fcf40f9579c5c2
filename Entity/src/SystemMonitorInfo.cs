/*
 * Messages starts as an empty list rather than null; ReturnCode is a plain uint.
 */
using System.Collections.Generic;

namespace Entity
{
    public class SystemMonitorInfo
    {
        public List<SIOCodeInfo> Messages { get; set; } = new List<SIOCodeInfo>();
        public uint ReturnCode { get; set; }
        public Alert Alert { get; set; }
    }
}
