using Business;
using Entity;
using System.Collections.Generic;

namespace LSCController
{
    /// <summary>
    /// Hardware scan: the diagnostics CLI's modules, devices and tests, and the scan itself.
    /// </summary>
    public class DiagController
    {
        /// <summary>
        /// The request starts with the controller: the CLI listings time out from its start.
        /// </summary>
        public DiagController()
        {
            StaticFields.CurrentRequestInformation = new RequestInformation();
        }

        public List<DiagnosticModule> GetInformation()
        {
            return new DiagBusiness().GetInformation();
        }

        public HWScanInfo GetLastScanInfo()
        {
            return new DiagBusiness().GetLastScanInfo();
        }

        public List<DiagnosticModule> GetModules()
        {
            return new DiagBusiness().GetModules();
        }

        public List<DiagnosticDevice> GetDevices(string moduleToken)
        {
            return new DiagBusiness().GetDevices(moduleToken);
        }

        public List<DiagnosticTest> GetTests(string moduleToken)
        {
            return new DiagBusiness().GetTests(moduleToken);
        }

        public List<DiagnosticTest> GetAllTests()
        {
            return new DiagBusiness().GetAllTests();
        }

        public List<DiagnosticDevice> GetAllDevices()
        {
            return new DiagBusiness().GetAllDevices();
        }

        public void RunDiag(string parameters)
        {
            new DiagBusiness().RunDiag(parameters);
        }

        public void StopDiag()
        {
            new DiagBusiness().StopDiag();
        }
    }
}
