using System;

namespace Entity
{
    /// <summary>
    /// Uses to log the request toward LibSysctrl.js.
    /// </summary>
    public class RequestInformation
    {
        /// <summary>
        /// Indicates what is the LSC Request Version. 
        /// </summary>
        public string LscRequestVersion { get; set; }

        /// <summary>
        /// Timeout in seconds
        /// </summary>
        public int RequestTimeout { get; set; }

        /// <summary>
        /// Indicates what is the Controller name.
        /// </summary>
        public string ControllerName { get; set; }

        /// <summary>
        /// Indicates what is the Method Name.
        /// </summary>
        public string MethodName { get; set; }

        /// <summary>
        /// Contains a reference to the arguments.
        /// </summary>
        public string[] Args { get; set; }

        /// <summary>
        /// Indicates what is the language of the request.
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Indicates what is the mode of the request.
        /// </summary>
        public string Mode { get; set; }

        /// <summary>
        /// Indicates what is the actual user role.
        /// </summary>
        public string UserSession { get; set; }

        /// <summary>
        /// Indicates when the request started.
        /// </summary>
        public DateTime StartTime { get; private set; }

        /// <summary>
        /// StartTime is set only here, to local time at construction, so build the object when the
        /// request actually begins. The private setter stops later changes.
        /// </summary>
        public RequestInformation()
        {
            StartTime = DateTime.Now;
        }
    }
}
