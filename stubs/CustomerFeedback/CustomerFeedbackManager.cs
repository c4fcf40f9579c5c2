// Stands in for the maker's customer-feedback (telemetry) library: CustomerFeedbackManager appends each event to the file LSC_STUB_LOG instead of sending it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Lenovo.TVT.CustomerFeedback.Manager
{
    public static class CustomerFeedbackManager
    {
        public static string UserId
        {
            get { return Environment.UserName; }
        }

        public static string MachineId
        {
            get { return Environment.MachineName; }
        }

        /// <summary>
        /// Appends one line "CustomerFeedback &lt;provider&gt; {"key":"value",…}" to the file named by
        /// LSC_STUB_LOG; without it the event is dropped. Returns true.
        /// </summary>
        public static bool LogEvent(string providerName, Dictionary<string, string> info)
        {
            string log = Environment.GetEnvironmentVariable("LSC_STUB_LOG");
            if (!string.IsNullOrEmpty(log))
            {
                string json = "{" + string.Join(",", info.Select(p => Quote(p.Key) + ":" + Quote(p.Value))) + "}";
                File.AppendAllText(log, "CustomerFeedback " + providerName + " " + json + "\n");
            }
            return true;
        }

        private static string Quote(string text)
        {
            StringBuilder quoted = new StringBuilder("\"");
            foreach (char c in text ?? "")
            {
                if (c == '"' || c == '\\')
                {
                    quoted.Append('\\').Append(c);
                }
                else if (c < ' ')
                {
                    quoted.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    quoted.Append(c);
                }
            }
            return quoted.Append('"').ToString();
        }
    }
}
