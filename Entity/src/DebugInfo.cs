/*
 * Debug and diagnostic switches, with a constructor that sets every default explicitly.
 */
namespace Entity
{
    public class DebugInfo
    {
        public bool DebugMode { get; set; }
        public bool VerifyFiles { get; set; }
        public bool ShowHTTPErrorPopup { get; set; }
        public bool EnableFallBack { get; set; }
        public bool AccessibilityEnabled { get; set; }
        public string SerialNumber { get; set; }
        public string Product { get; set; }
        public string BarCode { get; set; }
        public bool PredictiveDebugMode { get; set; }
        public string BusinessMockPath { get; set; }
        public bool SystemMonitorDebugMode { get; set; }
        public bool SystemMonitorDummyEvents { get; set; }
        public int TaskServiceFailLevel { get; set; }

        /// <summary>
        /// Every debug mode starts off, while file verification and fallback start on.
        /// SerialNumber, Product and BarCode start null but BusinessMockPath starts empty, so a
        /// null check detects an unset identity override but not an unset mock path.
        /// </summary>
        public DebugInfo()
        {
            DebugMode = false;
            VerifyFiles = true;
            ShowHTTPErrorPopup = false;
            EnableFallBack = true;
            AccessibilityEnabled = false;
            SerialNumber = null;
            Product = null;
            BarCode = null;
            PredictiveDebugMode = false;
            BusinessMockPath = "";
            SystemMonitorDebugMode = false;
            SystemMonitorDummyEvents = false;
            TaskServiceFailLevel = 0;
        }
    }
}
