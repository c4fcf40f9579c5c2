/*
 * Id, label and status strings, set through the three-argument constructor or, after the empty
 * one, through the properties.
 */
using System;

namespace Entity
{
    public class StatusInfo
    {
        public StatusInfo() { }

        public StatusInfo(string id, string label, string status)
        {
            Id = id;
            Label = label;
            Status = status;
        }

        public String Status { get; set; }

        public String Id { get; set; }

        public String Label { get; set; }
    }
}
