/*
 * A device under diagnosis, with its id, display name, token and its own list of tests.
 */
using System.Collections.Generic;

namespace Entity
{
    public class DiagnosticDevice
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Token { get; set; }
        public List<DiagnosticTest> diagnosticTests { get; set; }
    }
}
