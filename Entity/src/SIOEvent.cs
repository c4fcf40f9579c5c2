/*
 * Pairs a code string with a DateTime timestamp.
 */
using System;

namespace Entity
{
    public class SIOEvent
    {
        public string Code { get; set; }
        public DateTime Timestamp { get; set; }

    }
}
