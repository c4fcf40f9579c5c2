/*
 * String labels for alert severity: none, critical and non-critical.
 */
namespace Entity
{
    public static class AlertType
    {
        public const string NONE = "None";
        public const string CRITICAL = "Critical";
        public const string NON_CRITICAL = "NonCritical";        
    }
}
