/*
 * Event names for a diagnostic run: begin, progress and end, each at two levels, a single
 * diagnostic and a whole suite.
 */
namespace Entity
{
    public static class DiagEventType
    {
        public const string BeginDiagSuite = "BeginDiagSuite";
        public const string BeginDiag = "BeginDiag";
        public const string PrgDiag = "PrgDiag";
        public const string EndDiag = "EndDiag";
        public const string PrgDiagSuite = "PrgDiagSuite";
        public const string EndDiagSuite = "EndDiagSuite";
    }

}
