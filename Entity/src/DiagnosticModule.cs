/*
 * A diagnostic module: a token, child devices, and tests that belong to the module itself.
 */
using System.Collections.Generic;

namespace Entity
{
    public class DiagnosticModule
    {
        public string Token { get; set; }
        public List<DiagnosticDevice> children { get; set; }
        public List<DiagnosticTest> diagnosticTests { get; set; }
    }
}
